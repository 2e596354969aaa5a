/*
 * Presents a mission: the enemy it fights, its chest reward, and the heroes and resources it
 * requires, and lets the player start it over the network. Awake collects the requirement slots
 * under RequiredHeroesRoot once, in child order, and wires the start button. Show then fills those
 * slots for a given mission variant and enables the button only when every requirement is met. The
 * enemy's UI graphic is created on each Show and destroyed either on the next Show or when the
 * close animation finishes.
 */
using System.Collections.Generic;
using System.Linq;
using LastHero.Network;
using LastHero.Network.Data;
using Network.Data.Map;
using TMPro;
using UI.Valuables;
using UnityEngine;
using UnityEngine.UI;
using Utility;

public class MissionWindow : BaseWindow
{
    /// <summary>
    /// Static handle assigned in Awake so other windows can reach this one; if several instances
    /// awaken, the last one is kept.
    /// </summary>
    public static MissionWindow Instance;
    public GameObject RequiredHeroesRoot;
    public BasicButtonBehaviour CollectButton;

    [SerializeField] AudioClip _startBattleClip;
    [SerializeField] Transform _enemyUIPlace;
    [SerializeField] Image _chestIcon;
    [SerializeField] TextMeshProUGUI _enemyName;
    [SerializeField] TextMeshProUGUI _enemyDesc;
    [SerializeField] GameObject _enemyTitle;
    [SerializeField] GameObject _stoneTitle;

    MissionData _missionData;
    ChestItem _chest;
    MissionGroupItem _resource;

    MissionWindowRequirement[] slotsOrdered;

    float ticks;
    bool _requesting;

    GameObject _enemyGraphicsInstance;
    AudioClip _enemySound;

    protected override void Awake()
    {
        base.Awake();
        Instance = this;

        // Children without a MissionWindowRequirement are skipped, so the array holds only real
        // slots, in hierarchy order.
        LinkedList<MissionWindowRequirement> list = new LinkedList<MissionWindowRequirement>();
        for(int i=0; i< RequiredHeroesRoot.transform.childCount; i++)
        {
            Transform child = RequiredHeroesRoot.transform.GetChild(i);
            var slot = child.GetComponent<MissionWindowRequirement>();
            if (slot != null)
            {
                list.AddLast(slot);
                slot.OnClickHero = item => HeroInfoWindow.Instance.Show(item);
                slot.OnClickResource = item => RecipeInfoWindow.Instance.Show(item);
            }
        }
        slotsOrdered = list.ToArray();

        // The button is disabled before the request is sent, so further taps do nothing while it
        // is pending; the window closes only from the success callback.
        CollectButton.onClick.AddListener(() =>
        {
            _requesting = true;
            CollectButton.interactable = false;
            NetworkManager.Api.StartMission(_missionData.groupId, quest =>
            {
                SharedAudio.Play(_startBattleClip);
                Close();
            });
        });
    }

    public void Show(MissionGroupItem groupResource, MissionData missionData)
    {
        _missionData = missionData;
        _resource = groupResource;
        _requesting = false;

        _chest = UniformItemDatabase.GetChest(missionData.chestId);
        _chestIcon.sprite = _chest.Icon;

        _enemyTitle.SetActive(!groupResource.IsStone);
        _stoneTitle.SetActive(groupResource.IsStone);

        // clears all ui
        for (int s = 0; s < slotsOrdered.Length; s++)
        {
            // BindTo re-activates only the slots it uses, so slots left over from a previous
            // mission stay hidden.
            slotsOrdered[s].gameObject.SetActive(false);
        }

        MissionGroupEntry resource = _resource.GetVariant(_missionData.variantId);

        if (_enemyGraphicsInstance != null)
            Object.Destroy(_enemyGraphicsInstance);
        _enemyGraphicsInstance = Object.Instantiate(resource.Enemy.UIPrefab, _enemyUIPlace);
        _enemyGraphicsInstance.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
        _enemyGraphicsInstance.transform.localScale = Vector3.one;

        _enemySound = resource.Enemy.GetRandomSound();

        _enemyName.text = TranslationManager.GetTranslation(resource.Enemy.TranslationKey);
        _enemyDesc.text = TranslationManager.GetTranslation(resource.Enemy.TranslationKeyDesc);

        // Heroes fill slots first and resources continue from the same index i; e.g. 2 required
        // heroes and 1 resource use slots 0, 1 and 2. There must be at least as many slots as
        // required entries combined. BindTo sits before the && so every slot is still bound after
        // one reports a shortage.
        bool enoughResources = true;
        int i = 0;
        for (int h = 0; h < resource.Enemy.RequiredArmy.Count; h++, i++)
        {
            enoughResources = slotsOrdered[i].BindTo(resource.Enemy.RequiredArmy[h]) && enoughResources;
        }
        for (int r = 0; r < resource.Enemy.RequiredResources.Count; r++, i++)
        {
            enoughResources = slotsOrdered[i].BindTo(resource.Enemy.RequiredResources[r]) && enoughResources;
        }

        CollectButton.interactable = enoughResources && !_requesting;

        ShowWindow();
    }

    public void Close()
    {
        CloseWindow();
    }

    public void ChestClick()
    {
        ChestInfoWindow.Instance.Show(_chest);
    }

    protected override void OnAnimationCloseComplete()
    {
        // Destroying the graphic here rather than in Close keeps it visible while the window
        // animates closed.
        base.OnAnimationCloseComplete();
        if(_enemyGraphicsInstance != null)
            Object.Destroy(_enemyGraphicsInstance);
    }

    public void PlayEnemySound()
    {
        if(_enemySound != null)
        {
            SharedAudio.Play(_enemySound);
        }
    }
}
