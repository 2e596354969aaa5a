/*
 * Base class for UI windows that move through four stages. It drives an Animator's "Show" and
 * "Close" triggers and announces each transition twice: on static UniRx subjects that carry the
 * window itself, and through ExEvent window events that carry its type and camera-blocking flag. A
 * transition either completes at once, when asked to or when there is no Animator, or starts an
 * animation. In that case animator state behaviours report the animation's end by calling
 * OnAnimationShowComplete or OnAnimationCloseComplete. Subclasses call ShowWindow and CloseWindow
 * and may override these completion hooks.
 */
using static ExEvent.WindowsEvents;
using UniRx;
using UnityEngine;

public abstract class BaseWindow : ExEvent.EventBehaviour
{
    public WindowType WindowType;

    public bool IsActiveAfterStart;
    public bool IsActiveAfterClose;
    public bool IsBlockingWorkdCamera;
    [SerializeField] private bool _isLowpassAudio;

    public enum ShowStage
    {
        Closing,
        Closed,
        Opening,
        Opened
    }

    public ShowStage Stage { get; private set; }
    protected Animator _windowAnimator;

    /// <summary>
    /// These subjects are static and shared by every window, so a subscriber hears about all
    /// windows and tells them apart by the instance passed.
    /// </summary>
    public static Subject<BaseWindow> WindowIsOpening = new Subject<BaseWindow>();
    public static Subject<BaseWindow> WindowStartClosing = new Subject<BaseWindow>();
    public static Subject<BaseWindow> WindowClosed = new Subject<BaseWindow>();

    [SerializeField] private bool _playOpenSounds;
    [SerializeField] private AudioClip _windowOpenOverride;
    [SerializeField] private AudioClip _windowCloseOverride;

    protected override void Awake()
    {
        base.Awake();

        // The Animator is optional; when it is null, every show and close completes instantly.
        _windowAnimator = GetComponent<Animator>();

        (transform as RectTransform).anchoredPosition = Vector2.zero;

        // A window that should start hidden is closed instantly, which raises the closing and
        // closed notifications and deactivates it unless IsActiveAfterClose is set.
        if (!IsActiveAfterStart)
        {
            CloseWindow(true);
        }
    }

    protected virtual void CloseWindow(bool now = false)
    {
        // This subject fires before any stage check, so it is raised even for a window that is
        // already closed.
        WindowStartClosing.OnNext(this);

        if (now || _windowAnimator == null)
        {
            // Stage is set to Closing first so that the guard in OnAnimationCloseComplete accepts
            // the call even when the window was Opened or Opening.
            Stage = ShowStage.Closing;
            OnAnimationCloseComplete();
            Stage = ShowStage.Closed;
        }
        else
        {
            if(_playOpenSounds)
                SharedAudio.CloseWindow(_windowCloseOverride);
            _windowAnimator.SetTrigger("Close");
            Stage = ShowStage.Closing;
            
            // The ExEvent closing event is raised only on the animated path; an instant close
            // raises only WindowIsClosed.
            ExEvent.WindowsEvents.WindowStartClosing.Call(WindowType, IsBlockingWorkdCamera);
        }
    }

    protected virtual void OnAnimationCloseComplete() // called from animator state behaviour
    {
        // A close-complete callback that arrives after the window was reopened is ignored, so a
        // late callback cannot hide a freshly shown window.
        if (Stage != ShowStage.Closing && Stage != ShowStage.Closed) return;

        WindowClosed.OnNext(this);

        if (!IsActiveAfterClose)
        {
            gameObject.SetActive(false);
        }

        Stage = ShowStage.Closed;
        ExEvent.WindowsEvents.WindowIsClosed.Call(WindowType, IsBlockingWorkdCamera);
    }

    protected virtual void ShowWindow(bool now = false)
    {
        // Moving the window to the last sibling makes it draw above the other children of the same
        // parent.
        transform.SetAsLastSibling();
        gameObject.SetActive(true);

        if (now || _windowAnimator == null)
        {
            // On this path WindowIsOpened, raised by the hook, fires before the WindowIsOpening
            // events at the end of this method.
            OnAnimationShowComplete();
            Stage = ShowStage.Opened;
        }
        else
        {
            if(_playOpenSounds)
                SharedAudio.OpenWindow(_windowOpenOverride);
            // Clearing any pending Close trigger stops a close requested just before from being
            // consumed after Show.
            _windowAnimator.ResetTrigger("Close");
            _windowAnimator.SetTrigger("Show");
            // Stepping the animator by one frame makes the Show trigger take effect now rather
            // than on the next animator update.
            _windowAnimator.Update(Time.deltaTime);
            Stage = ShowStage.Opening;
        }

        WindowIsOpening.OnNext(this);
        ExEvent.WindowsEvents.WindowIsOpening.Call(WindowType, IsBlockingWorkdCamera, _isLowpassAudio);
    }

    protected virtual void OnAnimationShowComplete() // called from animator state behaviour
    {
        Stage = ShowStage.Opened;
        ExEvent.WindowsEvents.WindowIsOpened.Call(WindowType);
    }
}
