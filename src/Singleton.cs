using UnityEngine;

/// <summary>
/// Object of a scene that exists once: reached with Instance while its scene is loaded.
/// Subclasses overriding Awake/OnDestroy call the base ones.
/// </summary>
public abstract class Singleton<T> : ExEvent.EventBehaviour where T : Singleton<T>
{
    private static T _instance;

    public static T Instance
    {
        get { return _instance ?? (_instance = FindObjectOfType<T>()); }
    }

    protected override void Awake()
    {
        _instance = (T) this;
        base.Awake();
    }

    protected override void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
        base.OnDestroy();
    }
}
