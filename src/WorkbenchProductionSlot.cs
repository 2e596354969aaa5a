/*
 * Draws one slot of a workbench production queue: the product icon, the completion state, the
 * timer and the speed-up price. The player can select a slot to reveal its delete button. Setup
 * fills the slot from WorkbenchSlotData, SetEmpty clears it, and SetTimer is called from outside
 * to update the countdown and price. The item being produced is drawn at full size with a timer
 * and a speed-up button, while queued items rest at 0.8 scale; selecting a slot tweens it to 1.
 * Owners subscribe to the two Action fields to react to delete and speed-up clicks.
 */
using System;
using DG.Tweening;
using LastHero.Network.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WorkbenchProductionSlot : MonoBehaviour
{
	public Action OnDeleteButtonClick;
	public Action OnSpeedupButtonClick;

	public Image           SlotBg;
	public Image           ProductIcon;
	public Image           CompleteIcon;
	public Sprite          SlotComplete;
	public Sprite          SlotNormal;
	public GameObject      TimerObject;
	public BasicButtonBehaviour SpeedupButton;
	public Button          DeleteButton;

    [SerializeField] 
    private TextMeshProUGUI _timerText;

	public bool IsSelected
	{
		get { return selected; }
	}

	public bool IsLocked { get; private set; }

	private bool selected;
	private WorkbenchSlotData slotData;
	private bool productionSlot;

	public void Awake()
	{
		SpeedupButton.onClick.AddListener(() =>
		{
			if (!ReferenceEquals(OnSpeedupButtonClick, null))
				OnSpeedupButtonClick();
		});
	}

	public void Setup(bool productionInProgress, WorkbenchSlotData slotData)
	{
		// Kills any running Select or Deselect tween so it cannot overwrite the scale set below. A
		// killed Deselect tween does not run OnDeselected.
		transform.DOKill();

		selected = false;

		productionSlot = productionInProgress;

		var data      = UniformItemDatabase.GetResource(slotData.resourceId);
		ProductIcon.sprite = data.Icon;
		ProductIcon.gameObject.SetActive(true);

		this.slotData = slotData;

		CompleteIcon.gameObject.SetActive(slotData.IsComplete);
		SlotBg.sprite = slotData.IsComplete ? SlotComplete : SlotNormal;

		TimerObject.SetActive(productionSlot);
		SpeedupButton.gameObject.SetActive(productionSlot);
		// The delete button stays hidden until the slot is selected.
		DeleteButton.gameObject.SetActive(false);

		transform.localScale           = productionSlot ? Vector3.one : Vector3.one * 0.8f;
		// Unfinished products are drawn at 40% opacity.
		ProductIcon.color = slotData.IsComplete ? Color.white : new Color(1f, 1f, 1f, 0.4f);

		// Because selected was reset above, the Deselect inside LockInteractions returns at once
		// and the scale set here stands.
		if (slotData.isLocked)
			LockInteractions();
		else
			UnlockInteractions();
	}

	public void DeleteButtonClick()
	{
		DeleteButton.gameObject.SetActive(false);
		if (!ReferenceEquals(OnDeleteButtonClick, null))
			OnDeleteButtonClick();
	}

	public void Select()
	{
		// Empty and locked slots cannot be selected.
		if (IsLocked || slotData == null)
			return;

		selected = true;

		if (slotData != null)
			DeleteButton.gameObject.SetActive(true);

		transform.DOKill();
		transform.DOScale(1f, 0.2f).SetEase(Ease.OutBack);
	}

	public void Deselect()
	{
		if (!selected)
			return;

		selected = false;

		transform.DOKill();
		// Returns to the resting size for the slot's state. The delete button is hidden only when
		// the tween completes.
		transform.DOScale(productionSlot ? 1.0f : 0.8f, 0.1f).OnComplete(OnDeselected);
	}

	private void OnDeselected()
	{
		if (slotData != null)
			DeleteButton.gameObject.SetActive(false);
	}

	public void SetEmpty()
	{
		transform.DOKill();
		slotData  = null;
		selected  = false;

		productionSlot = false;

		CompleteIcon.gameObject.SetActive(false);

		transform.localScale = Vector3.one * 0.8f;

		SlotBg.sprite              = SlotNormal;
		TimerObject.SetActive(false);
		ProductIcon.gameObject.SetActive(false);
		SpeedupButton.gameObject.SetActive(false);
		DeleteButton.gameObject.SetActive(false);
	}

	public void SetTimer(int secondsLeft, CurrencyAmount cost)
	{
		_timerText.text = TimeUtils.SecondsToString(secondsLeft);

		// At palace level 2 or below, the speed-up is priced at zero, and the affordability check
		// below also uses zero.
		if (Palace.GetPalace().level <= 2)
			cost.amount = 0L;

		SpeedupButton.SetPrice(cost);
		SpeedupButton.interactable = Wallet.Enough(cost);
	}

	public void LockInteractions()
	{
		IsLocked = true;
		SlotBg.color           = Color.red;
		DeleteButton.gameObject.SetActive(false);

		// Locking a slot also drops its selection and shrinks it back to its resting size.
		Deselect();
	}

	public void UnlockInteractions()
	{
		IsLocked = false;
		SlotBg.color           = Color.white;
	}
}
