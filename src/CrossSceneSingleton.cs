using UnityEngine;

/// <summary>
/// Object of scene Begin that lives through every scene load.
/// When Begin is loaded again, the copy it brings destroys itself and the first one stays.
/// </summary>
public abstract class CrossSceneSingleton<T> : ExEvent.EventBehaviour where T : CrossSceneSingleton<T>
{
    protected static T _instance;

    public static T Instance
    {
        get { return _instance; }
    }

    protected override void Awake()
    {
        if (_instance != null && _instance != this)
        {
            gameObject.SetActive(false); // no Start/Update for the copy
            Destroy(gameObject);
            return;
        }

        _instance = (T) this;
        DontDestroyOnLoad(gameObject);
        base.Awake();
    }

    protected override void OnDestroy()
    {
        if (_instance != this)
        {
            return;
        }

        _instance = null;
        base.OnDestroy();
    }
}
