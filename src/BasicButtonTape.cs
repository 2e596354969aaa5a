/*
 * Toggles an Animator-driven panel from a button, with isShown as the single state flag. Show and
 * Hide fire the "Show" or "Hide" trigger together with "Swap". OnAnimationSwap, when invoked,
 * picks the shown or hidden sprite from isShown.
 */
using ExEvent;
using UnityEngine;
using UnityEngine.UI;

public class BasicButtonTape : EventBehaviour
{
    public Button BasicButton;
    public Image AnimatedButtonImage;
	public Sprite HiddenSprite;
	public Sprite ShownSprite;

    protected bool isShown = false;

    private Animator anim;

    protected override void Awake()
    {
        base.Awake();

        anim = GetComponent<Animator>();
        BasicButton.onClick.AddListener(OnBasicButtonClick);

        if(AnimatedButtonImage != null && HiddenSprite != null)
            AnimatedButtonImage.sprite = HiddenSprite;
    }

    /// <summary>
    /// Re-enabling always resets to hidden. If the panel was shown, only "Hide" fires here, without
    /// "Swap", so the sprite is not switched.
    /// </summary>
    private void OnEnable()
    {
        if(isShown)
        {
            anim.SetTrigger("Hide");
        }

        isShown = false;
    }

	protected virtual void OnBasicButtonClick()
    {
        if(isShown)
        {
            Hide();
        }
        else
        {
            Show();
        }
    }

    public virtual void Show()
    {
        isShown = true;
        anim.SetTrigger ("Show");
        anim.SetTrigger("Swap");
    }

    /// <summary>
    /// Calling Hide while already hidden fires no triggers and only keeps the flag false.
    /// </summary>
    public virtual void Hide()
    {
        if(isShown)
        {
            anim.SetTrigger("Hide");
            anim.SetTrigger("Swap");
        }

        isShown = false;
    }

	protected virtual void OnAnimationSwap()
	{
        if(AnimatedButtonImage != null)
        {
		    AnimatedButtonImage.sprite = isShown ? ShownSprite : HiddenSprite;
        }
	}

}
