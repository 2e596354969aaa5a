/*
 * Shows one quest: its translated name and description, a progress counter and the reward, and a
 * button that either collects the reward or just closes. Show fills the text through Translate and
 * Setup from the stored quest data before opening, and a null quest closes the window instead.
 * Collection goes through the quests manager, and the first reward item is sent as a
 * currency-gained visual starting at the button's position.
 */
using LastHero;
using LastHero.Network.Data;
using TMPro;
using UI.Valuables;
using UnityEngine;
using UnityEngine.UI;
using Utility;


public class QuestWindow : BaseWindow
{
    public static QuestWindow Instance;
    [SerializeField] TextMeshProUGUI _questName;
    [SerializeField] TextMeshProUGUI _questDesc;
    [SerializeField] TextMeshProUGUI _questCounter;
    [SerializeField] BasicButtonBehaviour _button;

    [SerializeField] GameObject _goldObj;
    [SerializeField] GameObject _cryObj;

    [SerializeField] TextMeshProUGUI _goldText;
    [SerializeField] TextMeshProUGUI _cryText;

    Network.Data.QuestData _data;

    protected override void Awake()
    {
        base.Awake();
        Instance = this;
        _button.onClick.AddListener(ButtonClick);
    }

    public void Close()
    {
        CloseWindow();
    }
    public void Show(Network.Data.QuestData data)
    {
        if (data == null)
        {
            CloseWindow();
            return;
        }

        _data = data;
        Translate();
        Setup();
        ShowWindow();

    }

    void ButtonClick()
    {

        // The same check picks the button label in Translate: collect when the reward can be
        // claimed, otherwise okay, which only closes the window.
        if (_data.CanCollectReward())
        {
            GameManager.QuestsManager.CollectReward((CurrencyAmount[] reward) =>
            {
                // An empty reward array skips the visual effect but still closes the window.
                if (reward.Length > 0)
                {
                    ExEvent.ValuablesEvents.VisCurrency.Call(new CurrencyGained(_button.transform.position, reward[0], SourceCamtype.UI));
                }
                Close();
            });
        }
        else
        {
            Close();
        }
    }

    void Setup()
    {
        _questCounter.text = _data.progress + "/" + _data.targetAmount;
        // Only the first reward entry is displayed: gold uses the gold block and any other
        // currency uses the _cryObj block. The reward array must hold at least one entry.
        bool isGold = _data.reward[0].name == Currency.GOLD;
        if (isGold)
        {
            _goldObj.SetActive(true);
            _cryObj.SetActive(false);
            _goldText.text = _data.reward[0].amount.ToString();
        }
        else
        {
            _goldObj.SetActive(false);
            _cryObj.SetActive(true);
            _cryText.text = _data.reward[0].amount.ToString();
        }

    }

    void Translate()
    {
        // Keys are built from the lower-cased enum name; e.g. CraftResource gives
        // "quest.craftresource.name" and "quest.craftresource.desc".
        string questName = TranslationManager.GetTranslation("quest." + _data.questType.ToString().ToLower() + ".name");
        string desc = TranslationManager.GetTranslation("quest." + _data.questType.ToString().ToLower() + ".desc");

        // For these quest types subType identifies an item, and that item's translated name fills
        // the {0} placeholder in the description; other types keep the description unchanged.
        switch (_data.questType)
        {
            case QuestType.CraftResource:
            case QuestType.SellToVisitorResource:
                ResourceItem res = UniformItemDatabase.GetResource(_data.subType);
                string resName = TranslationManager.GetTranslation(res.TranslationKey);
                desc = string.Format(desc, resName);
                break;
            case QuestType.TrainWarrior:
                HeroItem hero = UniformItemDatabase.GetHero(_data.subType);
                string heroName = TranslationManager.GetTranslation(hero.TranslationKey);
                desc = string.Format(desc, heroName);
                break;
            case QuestType.BuyDecorationId:
                BaseRoomItem room = UniformItemDatabase.GetRoomItem(_data.subType);
                string roomName = TranslationManager.GetTranslation(room.TranslationKey);
                desc = string.Format(desc, roomName);
                break;
            case QuestType.CompleteMissionEnemy:
                EnemyItem enemy = UniformItemDatabase.GetEnemy(_data.subType);
                string enemyName = TranslationManager.GetTranslation(enemy.TranslationKey);
                desc = string.Format(desc, enemyName);
                break;
        }

        _questName.text = questName;
        _questDesc.text = desc;

        _button.SetText(TranslationManager.GetTranslation(_data.CanCollectReward() ? "questwindow.collect" : "questwindow.okay"));
    }

    protected override void OnAnimationShowComplete()
    {
        base.OnAnimationShowComplete();
    }
}
