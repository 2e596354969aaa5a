/*
 * Button-like component for world-space sprites that mirrors UI Button's onClick and interactable.
 * A pointer click plays the sound and invokes _onClick only while interactable. Setting
 * interactable calls SetActive on a change only, swapping the front sprite and the TextMeshPro
 * color.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class WorldButtonBehaviour : MonoBehaviour, IPointerClickHandler
{
    public SpriteRenderer Front;
    public Sprite FrontActive;
    public Sprite FrontInactive;
    public Color ActiveTextColor;
    public Color InactiveTextColor;
    [SerializeField] private AudioClip _overrideClickSound;
    [SerializeField] private TextMeshPro _buttonTextTMP;

    [SerializeField] private bool _playClickSound = true;

    /// <summary>
    /// Uses the same event type as UI Button, so listener code can treat both buttons alike.
    /// </summary>
    private readonly Button.ButtonClickedEvent _onClick = new Button.ButtonClickedEvent();

    private bool _interactable;

    public Button.ButtonClickedEvent onClick
    {
        get { return _onClick; }
    }

    /// <summary>
    /// Awake sets the flag to true without calling SetActive, so the starting visuals are whatever
    /// the object already has.
    /// </summary>
    public bool interactable
    {
        get { return _interactable; }
        set
        {
            // Assigning the current value does nothing.
            if (_interactable == value) return;
            _interactable = value;
            SetActive(_interactable);
        }
    }

    private void Awake()
    {
        _interactable = true;
    }

    public void SetActive(bool active)
    {
        if (active)
        {
            if(Front != null)
                Front.sprite = FrontActive;
            if (_buttonTextTMP != null)
                _buttonTextTMP.color = ActiveTextColor;
        }
        else
        {
            if(Front != null)
                Front.sprite = FrontInactive;
            if (_buttonTextTMP != null)
                _buttonTextTMP.color = InactiveTextColor;
        }
    }
    /// <summary>
    /// Unlike SetActive, this does no null check, so _buttonTextTMP must be assigned.
    /// </summary>
    public void SetText(string text)
    {
        _buttonTextTMP.text = text;
    }
    public void SetPrice(CurrencyAmount price)
    {
        _buttonTextTMP.SetPrice(price);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Clicks on a non-interactable button are ignored silently, with no sound.
        if (!_interactable)
            return;

        if (_playClickSound)
            SharedAudio.Click(_overrideClickSound);

        _onClick.Invoke();
    }
}
