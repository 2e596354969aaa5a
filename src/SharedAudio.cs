/*
 * Static methods play through _instance, set in Init, and play nothing before Init has run or
 * after the object is destroyed. Each named method plays the caller's clip when one is given and
 * its serialized default otherwise; Gold, Resource and Exp always play their default. A null clip,
 * such as an unset default, is silent.
 */
using UnityEngine;

/// <summary>
/// Interface sounds played from anywhere, through the AudioSource of the object GameManager holds.
/// A method given no clip (or null) plays its default one.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class SharedAudio : MonoBehaviour
{
    private static SharedAudio _instance;

    [SerializeField] private AudioClip _click;
    [SerializeField] private AudioClip _openWindow;
    [SerializeField] private AudioClip _closeWindow;
    [SerializeField] private AudioClip _view;
    [SerializeField] private AudioClip _gold;
    [SerializeField] private AudioClip _resource;
    [SerializeField] private AudioClip _exp;

    private AudioSource _source;

    /// <summary>
    /// Awake does not set the instance, so Init must be called before any sound; the last object to
    /// call Init is the one used.
    /// </summary>
    public void Init()
    {
        _instance = this;
        _source = GetComponent<AudioSource>();
    }

    public static void Click(AudioClip clip = null)
    {
        PlayOr(clip, _instance == null ? null : _instance._click);
    }

    public static void OpenWindow(AudioClip clip)
    {
        PlayOr(clip, _instance == null ? null : _instance._openWindow);
    }

    public static void CloseWindow(AudioClip clip)
    {
        PlayOr(clip, _instance == null ? null : _instance._closeWindow);
    }

    public static void View(AudioClip clip = null)
    {
        PlayOr(clip, _instance == null ? null : _instance._view);
    }

    public static void Gold()
    {
        PlayOr(null, _instance == null ? null : _instance._gold);
    }

    public static void Resource()
    {
        PlayOr(null, _instance == null ? null : _instance._resource);
    }

    public static void Exp()
    {
        PlayOr(null, _instance == null ? null : _instance._exp);
    }

    public static void Play(AudioClip clip, float volume = 1f)
    {
        if (_instance == null || clip == null)
        {
            return;
        }

        // PlayOneShot lets sounds overlap on the one source instead of cutting each other off;
        // only Play takes a volume, the named methods play at 1.
        _instance._source.PlayOneShot(clip, volume);
    }

    private static void PlayOr(AudioClip clip, AudioClip defaultClip)
    {
        Play(clip != null ? clip : defaultClip);
    }
}
