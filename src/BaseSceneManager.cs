using UnityEngine;

/// <summary>
/// Base-класс для менеджера сцены.
/// Также здесь происходит запуск инициализации сцены, если она была загружена сразу из редактора Unity
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class BaseSceneManager : ExEvent.EventBehaviour {
    private AudioSource AudioSrc;
    private bool _initialized;

    #region Lifecycle

    protected override void Awake() {
        base.Awake();
        AudioSrc = GetComponent<AudioSource>();
    }

    private void Start() {
        StartCoroutine(CheckLoadedByEditor());
    }

    /// <summary>
    /// Gives a scene loader two frames to call Initialize. If it has not by then, the scene was
    /// opened directly in the editor, so it initializes itself and logs a warning.
    /// </summary>
    private System.Collections.IEnumerator CheckLoadedByEditor() {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        if (!_initialized) {
            Debug.LogWarning("Editor scene initialization");
            Initialize();
        }
    }

    /// <summary>
    /// Основной метод сцены, где производится инициализация. Все методы-наследники в первую очередь должны вызвать base.Initialize()
    /// </summary>
    public virtual void Initialize() {
        // Set here so the editor check does not initialize again. An override that skips
        // base.Initialize() gets Initialize called a second time after two frames.
        _initialized = true;
    }

    /// <summary>
    /// Метод в процессе уничтожения сцены. Все методы-наследники в последнюю очередь должны вызвать base.Destroy()
    /// </summary>
    public virtual void Destroy() {
    }

    #endregion Lifecycle
}
