/*
 * Shows a chest and hands out its rewards one per tap. Show fills a queue from the reward data,
 * with currencies first and then resources. It spawns the chest prefab and opens the window, and
 * the chest pops up once the show animation ends. Each tap dequeues a reward and taps the chest,
 * and the chest's emit callback runs ExtractNextItem, which flies the item card along a path and
 * counts its amount up. A tap on an empty queue closes the window, while ShowBonus plays out the
 * remaining rewards automatically and then swaps in a new chest built from the bonus data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Managers;
using LastHero.Network.Data;
using Network.Data.Map;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Sequence = DG.Tweening.Sequence;

public class ChestOpenWindow : BaseWindow
{
	/// <summary>
	/// Set in Awake; the static Show and ShowBonus go through it, so the window must have awoken
	/// before either is called.
	/// </summary>
	public static ChestOpenWindow Instance { get; private set; }

	[SerializeField] private RectTransform _chestNameText;
	[SerializeField] private RectTransform _chestPlace;

	[SerializeField] private Image _itemBgShine;
	[SerializeField] private Image _itemFgShine;
	[SerializeField] private RectTransform _itemRect;

	[SerializeField] private TextMeshProUGUI _itemNameText;
	[SerializeField] private TextMeshProUGUI _itemCount;

	[SerializeField] private Image _itemIcon;
	/// <summary>
	/// World positions the item card travels through; index 0 is the start point where the card is
	/// reset before each reveal.
	/// </summary>
	[SerializeField] private Transform[] _itemPath;
	/// <summary>
	/// Searched by reward type in GetStyleByType, where the first matching entry wins.
	/// </summary>
	[SerializeField] private RewardStyleEntry[] _rewardStyles;

	[SerializeField] private GameObject _stickerObject;
	[SerializeField] private TextMeshProUGUI _stickerText;

	/// <summary>
	/// Rewards not yet revealed; refilled by SetupNewChestAndRewards and drained by taps or by
	/// RefreshChest.
	/// </summary>
	private Queue<RewardEntry> _rewardQueue = new Queue<RewardEntry>();
	private ChestRewardData _data;
	private RewardEntry _nextReward;
	/// <summary>
	/// Prefix written before the amount in the count label, taken from the current reward's style.
	/// </summary>
	private string _nextRewardIconText;
	/// <summary>
	/// Last amount written to the label, so SetItemAmount can skip rewriting it when the tweened
	/// value has not changed.
	/// </summary>
	private long _lastAmount;

	private Vector2 _chestNameTextAnchoredPosition;

	private ChestItem _chestResource;
	private UIChest _chest;
	/// <summary>
	/// Set from a tap until the extract sequence completes; a tap while it is set completes the
	/// running sequence first.
	/// </summary>
	private bool _extractingItem;
	/// <summary>
	/// Blocks OnChestTap while RefreshChest is swapping chests.
	/// </summary>
	private bool _refreshingChest;
	private Sequence _extractSequence;
	private ChestBonusVideoButton _videoButton;
	private MissionData _missionData;

	protected override void Awake()
	{
		base.Awake();
		Instance = this;

		// Design position of the chest name; InternalShow drops it to y = 0 and ExtractNextItem
		// tweens it back here.
		_chestNameTextAnchoredPosition = _chestNameText.anchoredPosition;
		// Inactive objects are included, so the button is found even when it starts hidden.
		_videoButton = GetComponentInChildren<ChestBonusVideoButton>(true);
	}

	public static void ShowBonus(ChestItem chest, ChestRewardData data)
	{
		Instance.InternalShowBonus(chest, data);
	}

	public static void Show(ChestItem chest, ChestRewardData data, MissionData missionData = null)
	{
		Instance.InternalShow(chest, data, missionData);
	}

	private void InternalShowBonus(ChestItem chest, ChestRewardData data)
	{
		_videoButton.Hide();
		_refreshingChest = true;
		StartCoroutine(RefreshChest(data));
	}

	/// <summary>
	/// Each pass finishes the current extraction, dequeues a reward and taps the chest, and the 0.6
	/// s wait gives the chest's prize event time to run ExtractNextItem for it. Afterwards the new
	/// chest is instantiated, and a one-frame wait lets its Start run (which hides the skeleton)
	/// before Popup shows it.
	/// </summary>
	private IEnumerator RefreshChest(ChestRewardData data)
	{
		while (_rewardQueue.Count > 0)
		{
			_extractSequence.Complete(true);
			_extractingItem = true;
			_nextReward = _rewardQueue.Dequeue();
			_chest.Tap();
			yield return new WaitForSeconds(0.6f);
		}

		// The 0.35 s wait below outlasts this 0.3 s tween, so _chest still refers to the old chest
		// when this callback reads it.
		_chest.transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InBack)
			.OnComplete(() =>
		{
			Destroy(_chest.gameObject);
		});

		_stickerObject.EaseInHide();
		yield return new WaitForSeconds(0.35f);
		SetupNewChestAndRewards(_chestResource, data);
		yield return null;
		_chest.Popup();
		_stickerObject.EaseOutShow();
		_extractingItem = false;
		_refreshingChest = false;
		_videoButton.SetupTaken();
	}

	private void InternalShow(ChestItem chest, ChestRewardData data, MissionData missionData)
	{
		_data = data;
		_missionData = missionData;
		_videoButton.Hide();
		SetupNewChestAndRewards(chest, data);
		// The name starts at y = 0 and slides back to its design position on the first extraction.
		_chestNameText.anchoredPosition = new Vector2(_chestNameTextAnchoredPosition.x, 0f);
		_chestNameText.GetComponent<TextMeshProUGUI>().text = TranslationManager.GetTranslation(_chestResource.TranslationKey);
		// The item card and sticker start at scale zero, so nothing is visible until the first
		// reward is extracted.
		_itemRect.transform.position = _itemPath[0].position;
		_itemRect.transform.localScale = Vector3.zero;
		_stickerObject.transform.localScale = Vector3.zero;
		ShowWindow();
	}

	/// <summary>
	/// Gold is matched by name and every other currency is treated as Crystal. For example, one
	/// gold entry plus two resources makes a queue of 3, and the sticker reads "3".
	/// </summary>
	private void SetupNewChestAndRewards(ChestItem chest, ChestRewardData data)
	{
		_chestResource = chest;
		_rewardQueue.Clear();

		foreach (CurrencyAmount currency in data.currencyReward)
		{
			RewardType type = currency.name == Currency.GOLD ? RewardType.Gold : RewardType.Crystal;
			_rewardQueue.Enqueue(new RewardEntry { Type = type, Amount = currency.amount });
		}

		foreach (ItemData item in data.resourceReward)
		{
			_rewardQueue.Enqueue(new RewardEntry
			{
				Type = RewardType.Resource,
				Amount = item.amount,
				ResourceId = item.resourceId
			});
		}

		_chest = Instantiate(chest.UIPrefab, _chestPlace).GetComponent<UIChest>();
		// The chest calls this when its animation raises its prize event.
		_chest.OnEmitItem = ExtractNextItem;
		_stickerText.text = _rewardQueue.Count.ToString();
	}

	protected override void OnAnimationShowComplete()
	{
		base.OnAnimationShowComplete();
		_extractingItem = false;
		_chest.Popup();
		_stickerObject.EaseOutShow();

		// The bonus video button is offered only for missions with a bonus chest and only when a
		// video is already loaded.
		if (_missionData != null && _missionData.haveBonusChest && ADSManager.IsVideoLoaded())
		{
			_videoButton.Setup(_missionData.groupId, _chestResource);
		}
	}

	protected override void OnAnimationCloseComplete()
	{
		base.OnAnimationCloseComplete();

		if (_chest != null)
		{
			Destroy(_chest.gameObject);
		}
	}

	/// <summary>
	/// Taps are ignored while the chest is being refreshed, while it animates or when the window is
	/// closed. Completing the sequence with callbacks applies the pending style and final amount,
	/// so a fast tap skips ahead without losing the previous reward's display.
	/// </summary>
	public void OnChestTap()
	{
		if (_refreshingChest || _chest.IsAnimating || Stage == ShowStage.Closed)
		{
			return;
		}
		if (_extractingItem)
		{
			_extractSequence.Complete(true);
		}

		_extractingItem = true;

		if (_rewardQueue.Count == 0)
		{
			CloseWindow();
			return;
		}

		_nextReward = _rewardQueue.Dequeue();
		_chest.Tap();
	}

	/// <summary>
	/// The sticker shows the count left after the dequeue. A 0.1 s shrink resets the card and
	/// applies the new style, then a 0.3 s grow, spin and path move run together, then a shake and
	/// count-up. For example, 500 gold takes 0.1 + 0.3 + 1.25 = 1.65 s.
	/// </summary>
	private void ExtractNextItem()
	{
		_stickerText.text = _rewardQueue.Count.ToString();
		Vector3[] path = new Vector3[_itemPath.Length];
		for (int i = 0; i < _itemPath.Length; i++)
		{
			path[i] = _itemPath[i].transform.position;
		}
		_chestNameText.DOAnchorPos(_chestNameTextAnchoredPosition, 0.2f).SetEase(Ease.OutBack);
		float inTime = 0.3f;
		float amountTime = GetDurationByAmount();

		_extractSequence = DOTween.Sequence();
		_extractSequence.Append(_itemRect.DOScale(0f, 0.1f).SetEase(Ease.InBack).OnComplete(() =>
		{
			_itemRect.transform.position = path[0];
			_itemRect.transform.localRotation = Quaternion.identity;
			SetupItemStyle();
		}));

		// At this point the duration is the 0.1 s shrink, so the three tweens below start together
		// right after it.
		float startTime = _extractSequence.Duration();
		_extractSequence.Insert(startTime, _itemRect.DOScale(1f, inTime).SetEase(Ease.OutBack));
		_extractSequence.Insert(startTime, _itemRect.DOLocalRotate(new Vector3(0f, 0f, 360f), inTime, RotateMode.FastBeyond360));
		_extractSequence.Insert(startTime, _itemRect.DOPath(path, inTime, PathType.CatmullRom));

		startTime = _extractSequence.Duration();
		_extractSequence.Insert(startTime, _itemRect.DOShakeScale(amountTime, 0.1f, 30));
		// The getter always returns 0, so the label counts from 0 up to the reward amount.
		_extractSequence.Insert(startTime, DOTween.To(() => 0L,
			a => SetItemAmount(a), _nextReward.Amount, amountTime));
		_extractSequence.OnComplete(() => _extractingItem = false);
	}

	/// <summary>
	/// Returns null if no style has the type.
	/// </summary>
	private RewardStyleEntry GetStyleByType(RewardType type)
	{
		for (int i = 0; i < _rewardStyles.Length; i++)
		{
			if (_rewardStyles[i].Type == type)
			{
				return _rewardStyles[i];
			}
		}
		return null;
	}

	private void SetupItemStyle()
	{
		var style = GetStyleByType(_nextReward.Type);
		_itemBgShine.color = style.GlowColor;
		_itemFgShine.color = style.GlowColor;
		_itemCount.color = style.TextColor;
		_nextRewardIconText = style.ValuableText;

		// Gold and crystal take their icon and name from the style, resources take them from the
		// item database by id, and any other type throws.
		switch (_nextReward.Type)
		{
		case RewardType.Gold: 
		case RewardType.Crystal:
			_itemIcon.sprite = style.Icon;
			_itemNameText.text = TranslationManager.GetTranslation(style.ItemTranslationKey);
			SharedAudio.Gold();
			break;

		case RewardType.Resource:
			ResourceItem resource = UniformItemDatabase.GetResource(_nextReward.ResourceId);
			_itemIcon.sprite = resource.Icon;
			_itemNameText.text = TranslationManager.GetTranslation(resource.TranslationKey);
			SharedAudio.Resource();
			break;

		default:
			throw new ArgumentOutOfRangeException();
		}
		
		// Forced so the label resets to the prefix plus 0 even when the last amount was already 0.
		SetItemAmount(0, true);
	}

	/// <summary>
	/// Interpolates from 0.5 s to 2 s by the amount's share of a per-type cap: 1000 gold, 10
	/// crystals or 5 resources. For example, 3 crystals gives 0.3, so 0.5 + 0.3 × 1.5 = 0.95 s, and
	/// amounts at or above the cap get 2 s.
	/// </summary>
	private float GetDurationByAmount()
	{
		switch (_nextReward.Type)
		{
		case RewardType.Gold: 
			return Mathf.Lerp(0.5f, 2f, Mathf.Clamp01(_nextReward.Amount / 1000f));
		case RewardType.Crystal:
			return Mathf.Lerp(0.5f, 2f, Mathf.Clamp01(_nextReward.Amount / 10f));
		case RewardType.Resource:
			return Mathf.Lerp(0.5f, 2f, Mathf.Clamp01(_nextReward.Amount / 5f));
		default:
			throw new ArgumentOutOfRangeException();
		}
	}

	/// <summary>
	/// Called on every tween update; the early return avoids reformatting the text for repeated
	/// values.
	/// </summary>
	private void SetItemAmount(long amount, bool force = false)
	{
		if (!force && _lastAmount == amount)
		{
			return;
		}
		_lastAmount = amount;
		_itemCount.text = $"+{_nextRewardIconText}{amount}";
	}
}

/// <summary>
/// One queued reward; ResourceId is read only for the Resource type.
/// </summary>
public class RewardEntry
{
	public RewardType Type;
	public long Amount;
	public string ResourceId;
}

[Serializable]
public class RewardStyleEntry
{
	public RewardType Type;
	public Color GlowColor;
	public Color TextColor;
	public string ItemTranslationKey;
	public Sprite Icon;
	/// <summary>
	/// Empty by default, so the amount label has no prefix.
	/// </summary>
	public string ValuableText = string.Empty;
}
