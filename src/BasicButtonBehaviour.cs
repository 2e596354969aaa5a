/*
 * A UI Button subclass that plays a click sound through SharedAudio and restyles itself when its
 * inherited interactable flag changes. Awake hooks the sound onto onClick. Update compares
 * interactable with a cached copy every frame and calls SetActive only on a change, which swaps
 * the front sprite and tints both text labels. SetText and SetPrice write into the TextMeshPro
 * label.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BasicButtonBehaviour : Button
{
    public Image Front;
    public Sprite FrontActive;
    public Sprite FrontInactive;
    public Text ButtonText;
    public Color ActiveTextColor;
    public Color InactiveTextColor;
    [SerializeField] private AudioClip _overrideClickSound;
    [SerializeField] private TextMeshProUGUI _buttonTextTMP;

    [SerializeField] private bool _playClickSound = true;

    /// <summary>
    /// Cached copy of interactable. It starts true in Awake, so a button that begins interactable
    /// gets no SetActive call until the flag first turns false.
    /// </summary>
    private bool _interactable;

    protected override void Awake()
    {
        base.Awake();

        onClick.AddListener(OnClickSound);

        _interactable = true;
    }
    private void Update()
    {
        if (_interactable != interactable)
        {
            _interactable = interactable;

            SetActive(_interactable);
        }
    }
    private void OnClickSound()
    {
        if (_playClickSound)
            SharedAudio.Click(_overrideClickSound);
    }

    /// <summary>
    /// Every visual is null-checked, so any of the front image and the two labels may be left
    /// unassigned.
    /// </summary>
    public void SetActive(bool active)
    {
        if (active)
        {
            if(Front != null)
                Front.sprite = FrontActive;
            if (ButtonText != null)
                ButtonText.color = ActiveTextColor;
            if (_buttonTextTMP != null)
                _buttonTextTMP.color = ActiveTextColor;
        }
        else
        {
            if(Front != null)
                Front.sprite = FrontInactive;
            if (ButtonText != null)
                ButtonText.color = InactiveTextColor;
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
}
