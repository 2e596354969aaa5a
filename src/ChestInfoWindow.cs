/*
 * Window that describes a chest. Show fills in its icon, background, translated name, gold and
 * crystal ranges, and a row of reward slots. Close works only after the show animation has
 * finished, because isClosed is cleared only in OnAnimationShowComplete.
 */
using LastHero.Network.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChestInfoWindow : BaseWindow
{
    public static ChestInfoWindow Instance;

    public Image ChestIcon;
    public Image ChestBG;

    public TextMeshProUGUI ChestName;
    public Text GoldText;
    public Text CryText;

    public Image[] Slots;
    public Image[] SlotsIcons;

    public Color ColorUnnecessary;

    [SerializeField] private Sprite _unknownRes;

    private bool isClosed = true;

    protected override void Awake()
    {
        base.Awake();

        Instance = this;
    }

    public void Close()
    {
        // A Close request made before the show animation completes, while isClosed is still true,
        // is ignored.
        if (isClosed)
            return;

        isClosed = true;
        CloseWindow();
    }

    public void Show(ChestItem resource)
    {
        ShowWindow();

        ChestBG.sprite = resource.InfoBackground;
        ChestIcon.sprite = resource.Icon;
        ChestName.text = TranslationManager.GetTranslation(resource.TranslationKey);
        // The ranges are shown as plain text, for example "100 - 250".
        GoldText.text = resource.MinGold + " - " + resource.MaxGold;
        CryText.text = resource.MinCry + " - " + resource.MaxCry;

        // Slots and SlotsIcons are indexed together, so SlotsIcons needs at least as many entries;
        // slots beyond the reward count are greyed out with ColorUnnecessary.
        for (int i = 0; i < Slots.Length; i++)
        {
            if (i >= resource.RewardResources.Count)
            {
                SlotsIcons[i].gameObject.SetActive(false);
                Slots[i].color = ColorUnnecessary;
            }
            else
            {
                ResourceReward reward = resource.RewardResources[i];
                SlotsIcons[i].gameObject.SetActive(true);
                // Only rewards with a chance of 99 or more show their real icon; for example, a
                // reward with a chance of 50 shows the _unknownRes sprite.
                SlotsIcons[i].sprite = reward.chance >= 99 ? reward.resource.Icon : _unknownRes;
                Slots[i].color = Color.white;
            }
        }
    }

    protected override void OnAnimationShowComplete()
    {
        base.OnAnimationShowComplete();

        isClosed = false;
    }
}
