using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Full screen shutter of scene Begin that covers scene switches and lives through scene loads.
/// ShowShutter fades it in and then runs the action that loads the next scene;
/// the next scene's manager calls HideShutter when its data is loaded.
/// </summary>
public class ShutterInterstitial : MonoBehaviour
{
    public static event Action OnBeginShow;
    public static event Action OnBeginHide;

    private static ShutterInterstitial _instance;

    [SerializeField] private Image _shutter;
    [SerializeField] private float _fadeDuration = 0.3f;

    private Tween _tween;
    private bool _isShown;

    private void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }

        _instance = this;
        _isShown = _shutter.gameObject.activeSelf;
        DontDestroyOnLoad(gameObject);
    }

    private void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    public static void ShowShutter(Action onShown)
    {
        if (OnBeginShow != null)
        {
            OnBeginShow();
        }

        if (_instance == null)
        {
            onShown();
            return;
        }

        _instance.Show(onShown);
    }

    public static void HideShutter()
    {
        if (_instance == null || !_instance._isShown)
        {
            return;
        }

        if (OnBeginHide != null)
        {
            OnBeginHide();
        }

        _instance.Hide();
    }

    private void Show(Action onShown)
    {
        _isShown = true;
        KillTween();
        _shutter.gameObject.SetActive(true);
        _tween = _shutter.DOFade(1f, _fadeDuration).OnComplete(() => onShown());
    }

    private void Hide()
    {
        _isShown = false;
        KillTween();
        _tween = _shutter.DOFade(0f, _fadeDuration).OnComplete(() => _shutter.gameObject.SetActive(false));
    }

    private void KillTween()
    {
        if (_tween == null)
        {
            return;
        }

        var tween = _tween;
        _tween = null;
        tween.Kill(true);
    }
}
