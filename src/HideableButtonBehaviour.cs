/*
 * A Button whose interactable flag doubles as its visibility state. Hide sets interactable false
 * and stores a callback. OnHideAnimationComplete then restores interactable, deactivates the
 * object and runs the callback. Show either activates the object, which reaches Activate through
 * OnEnable, or calls Activate directly. Activate zeroes the scale and makes the button
 * interactable again.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Animator))]
public class HideableButtonBehaviour : Button
{
    private Animator anim;
    [SerializeField] private AudioClip _overrideClickSound;

    private UnityEngine.Events.UnityAction onHide = () => { };
    [SerializeField] private bool _playClickSound = true;

#region MonoBehaviour

    protected override void Awake()
    {
        base.Awake();

        anim = GetComponent<Animator>();
        onClick.AddListener(OnClickSound);
    }
    protected override void OnEnable()
    {
        // In edit mode both base.OnEnable and Activate are skipped.
        if (!Application.isPlaying)
            return;

        base.OnEnable();
        Activate();
    }

#endregion

    public void Show()
    {
        if (!gameObject.activeSelf)
            gameObject.SetActive(true);
        else
            Activate();
    }
    
    public void OnHideAnimationComplete()
    {
        // This returns while interactable, so it only completes after a Hide call.
        if (interactable)
            return;

        interactable = true;
        gameObject.SetActive(false);

        // Hide without an argument stores null over the default empty action, so this check is
        // needed.
        if (onHide != null) onHide();
    }

    public void Hide(UnityEngine.Events.UnityAction onHide = null)
    {
        // A second Hide before completion is ignored and keeps the first callback.
        if (!interactable)
            return;

        this.onHide = onHide;
        interactable = false;
    }

    private void Activate()
    {
        if (anim != null)
        {
            gameObject.transform.localScale = Vector3.zero;
            interactable = true;
        }
    }

    private void OnClickSound()
    {
        if (_playClickSound)
            SharedAudio.Click(_overrideClickSound);
    }
}
