/*
 * Draws one recipe button in the workbench window. Its sibling index picks which product of the
 * current workbench it offers. The slot listens to the parent window's workbench data and to the
 * wallet, and turns its background red when ingredients are short. A click checks, in order, for a
 * free queue slot, enough resources and a worker, then starts production. The static
 * _sharedCanExecute disables every recipe slot while any one request is pending.
 */
using LastHero.Network;
using UnityEngine;
using UnityEngine.UI;
using UI.Windows;
using Utility;

public class WorkbenchRecipeSlot : MonoBehaviour
{
	public GameObject RecipeNormal;
	public GameObject RecipeLocked;

	public Image ResourceIcon;
	public Image SlotBG;
	public Image InfoIcon;

	public Sprite IconBlue;
	public Sprite IconRed;
	public Sprite SlotBGNormal;
	public Sprite SlotBGRed;

	[SerializeField] private AudioClip _itemQueuedSound;

	/// <summary>
	/// Static, so all recipe slots share it: one production request can run at a time across the
	/// whole list.
	/// </summary>
	private static ValueDelegate<bool> _sharedCanExecute = new ValueDelegate<bool>(true);

	private ResourceItem _resourceData;

	private bool _enoughResources = true;

	private WorkbenchWindow _parentWindow;
	private LastHero.Network.Data.WorkbenchData _wbData;

	protected void Awake()
	{
		// Each new slot resets the flag to true, which re-enables every slot.
		_sharedCanExecute.Value = true;
		_parentWindow = GetComponentInParent<WorkbenchWindow>();
		// Requires a WorkbenchWindow among the ancestors.
		_parentWindow.WorkbenchDataObservable.AddListener(this, OnDataChanged, fireNow: true);

		Wallet.ItemsCount.AddListener(this, _ => CheckResources());
	}

	private void Start()
	{
		var button = GetComponent<BasicButtonBehaviour>();
		button.onClick.AddListener(OnSlotClick);
		_sharedCanExecute.AddListener(this, canExecute =>
			                                    {
				                                    button.interactable = canExecute;
			                                    });
	}

	private void OnDataChanged(LastHero.Network.Data.WorkbenchData wbData)
	{
		_wbData = wbData;

		if (wbData == null)
			return;

		var workbenchData = UniformItemDatabase.GetWorkbench(wbData.resourceId);
		var siblingIndex = transform.GetSiblingIndex();

		// With a workbench that has 3 products, the slots at sibling indexes 0 to 2 get products
		// and slot 3 is shown as locked.
		_resourceData = workbenchData.Production.Count > siblingIndex ? workbenchData.Production[siblingIndex] : null;

		var isLocked = _resourceData == null;

		RecipeLocked.SetActive(isLocked);
		RecipeNormal.SetActive(!isLocked);

		if (_resourceData != null)
			ResourceIcon.sprite = _resourceData.Icon;

		CheckResources();
	}

	private void OnSlotClick()
	{
		if (_wbData == null || !_sharedCanExecute.Value || _resourceData == null)
			return;

		// A full queue is reported before missing resources, so the player sees that message
		// first.
		if (!_wbData.HaveFreeSlot())
		{
			MessageWindow.Show(TranslationManager.GetTranslation("message.wbqueuefull"));
			return;
		}

		if (!_enoughResources)
		{
			MessageWindow.Show(TranslationManager.GetTranslation("message.wbnoresources"));
			return;
		}

		// A free worker is needed only when the workbench is idle. BuyWorkerWindow receives
		// OnSlotClick as its callback, which reruns all of these checks if it is invoked.
		if (!_wbData.IsWorking && WorkbenchesStorage.FreeWorkersCountStream.Value == 0)
		{
			BuyWorkerWindow.Show(OnSlotClick);
			return;
		}

		// Through the listeners added in Start, this disables the buttons of every recipe slot.
		_sharedCanExecute.Value = false;
		NetworkManager.Api.StartProduction(_parentWindow.WorkbenchId, _resourceData.ResourceId,
										   data =>
										   {
											   var resourceData = UniformItemDatabase.GetResource(_resourceData.ResourceId);
											   SharedAudio.Play(_itemQueuedSound);
										   },
										   (int code, LastHero.Network.Data.ErrorMessage message) =>
										   {
											   // Every error code shows the same no-resources
											   // message.
											   MessageWindow.Show(TranslationManager.GetTranslation("message.wbnoresources"));
										   }, () =>
											  {
												  // The last handler re-enables all slots whether the
												  // request succeeded or failed.
												  _sharedCanExecute.Value = true;
											  });
	}

	private void CheckResources()
	{
		// Locked slots have no recipe to check and keep their current background.
		if (_resourceData == null)
			return;

		_enoughResources = true;
		// Stops at the first shortfall. An empty ingredient list counts as enough.
		foreach (var resource in _resourceData.ResourceRecipe.resources)
		{
			if (!Wallet.EnoughResources(resource.resource.ResourceId, resource.amount))
			{
				_enoughResources = false;
				break;
			}
		}

		SlotBG.sprite = _enoughResources ? SlotBGNormal : SlotBGRed;
	}

	public void OnInfoButtonClick()
	{
		if (_resourceData == null)
			return;

		RecipeInfoWindow.Instance.Show(_resourceData);
	}
}
