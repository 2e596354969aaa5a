/*
 * Drives the production window for the workbench in the room the player enters. Entering a worker
 * room picks its first workbench, subscribes to its tick and lock events, fills the slots from
 * stored data and shows the window unless editing or already shown. Show also observes the stored
 * workbench and re-renders on each change, and Close drops every subscription. The animator bool
 * "ShowSlots" controls a second part with the slots. Workbench clicks, empty touches and the
 * visitor window toggle that part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExEvent;
using LastHero.Network;
using LastHero.Network.Data;
using TMPro;
using UnityEngine;
using Vectrosity;

public class WorkbenchWindow : BaseWindow {
    /// <summary>
    /// Assigned in Awake.
    /// </summary>
    public static WorkbenchWindow Instance;

    public GameObject SlotsRoot;
    public TextMeshProUGUI Title;
    [SerializeField] private TextMeshProUGUI _repairWorkbenchButtonText;
    [SerializeField] private BasicButtonBehaviour _repairWorkbenchButton;

    /// <summary>
    /// Slot components in child order under SlotsRoot; array index equals queue index.
    /// </summary>
    private WorkbenchProductionSlot[] _slotsOrdered;
    /// <summary>
    /// The slot showing the timer; null when the queue has no incomplete entry.
    /// </summary>
    private WorkbenchProductionSlot _slotInProgress;

    private WorkbenchBehaviour _currentWorkbench;
    private bool _isEditing;
    /// <summary>
    /// Last value received by OnTickProduction, used to price a speedup.
    /// </summary>
    private int _secondsLeft;
    public string WorkbenchId =>
        _currentWorkbench == null ? // Just in case
            null :
            _currentWorkbench.Id;


    /// <summary>
    /// Holds the current workbench data; null while no workbench is selected.
    /// </summary>
    public readonly Utility.ValueDelegate<WorkbenchData> WorkbenchDataObservable =
        new Utility.ValueDelegate<WorkbenchData>(null, true);

    protected override void Awake() {
        base.Awake();
        Instance = this;

        LinkedList<WorkbenchProductionSlot> foundSlots = new LinkedList<WorkbenchProductionSlot>();
        for (var i = 0; i < SlotsRoot.transform.childCount; i++) {
            var slotTransform = SlotsRoot.transform.GetChild(i);
            var slot = slotTransform.GetComponent<WorkbenchProductionSlot>();
            if(slot == null)
                continue;
            foundSlots.AddLast(slot);

            // Counts only children that carry a slot, so other children don't shift queue indices;
            // children [slot, label, slot] give indices 0 and 1. The local copy gives each lambda
            // its own index.
            int index = foundSlots.Count - 1;
            slot.OnSpeedupButtonClick += () => { SpeedupProductionButtonClick(index); };
            slot.OnDeleteButtonClick += () => { DeleteFromQueueButtonClick(index); };
        }

        _slotsOrdered = foundSlots.ToArray();
    }

    private void SetupSlots(WorkbenchData wbdata) {
        WorkbenchDataObservable.Value = wbdata;

        bool setFirstInProgress = true;
        _slotInProgress = null;
        for (int i = 0; i < _slotsOrdered.Length; i++) {
            WorkbenchProductionSlot curSlot = _slotsOrdered[i];

            // Example: a queue of 2 with 4 slots sets up slots 0 and 1 and empties slots 2 and 3.
            if ((i + 1) > wbdata.queue.Count) {
                curSlot.SetEmpty();
                continue;
            }

            WorkbenchSlotData curResource = wbdata.queue[i];
            // Only the first incomplete entry is marked in progress; later incomplete entries are
            // set up as waiting.
            curSlot.Setup(!curResource.IsComplete && setFirstInProgress, curResource);

            if (!curResource.IsComplete && setFirstInProgress) {
                setFirstInProgress = false;
                _slotInProgress = curSlot;
            }
        }
    }

    public void Close() {
        // Runs before _currentWorkbench is cleared, because unsubscribing needs its Id.
        UnsubscribeFromWorkbench();
        _isShown = false;
        _currentWorkbench = null;
        WorkbenchDataObservable.Value = null;
        CloseWindow();
    }

    private bool _isShown;

    /// <summary>
    /// Requires _currentWorkbench to be set.
    /// </summary>
    private void Show() {
        _isShown = true;
        ShowWindow();
        _windowAnimator.SetBool("IsBought", true);
        WorkbenchesStorage.ObserveWorkbench(_currentWorkbench.Id).AddListener(this, data => {
            if (_windowAnimator == null)
                return;
            SetupSlots(data);
            // SetupSlots may pick a new in-progress slot, so the timer is pushed again.
            OnTickProduction(_currentWorkbench.FirstSlotSecondsLeft);
        }, true);
    }

    protected override void OnAnimationShowComplete() {
        base.OnAnimationShowComplete();
        _windowAnimator.SetBool("ShowSlots", true);
    }

    /// <summary>
    /// False while the visitor window is open.
    /// </summary>
    bool _canShowSecondPart = true;

    private void ShowSecondPart() {
        _windowAnimator.SetBool("ShowSlots", true);
        WindowsEvents.WindowIsOpening.Call(WindowType.WorkbenchSecondPart);
    }

    private void HideSecondPart() {
        _windowAnimator.SetBool("ShowSlots", false);
        WindowsEvents.WindowIsClosed.Call(WindowType.WorkbenchSecondPart);
    }

    public void SpeedupProductionButtonClick(int slotId) {
        GameFormula speedupFormula = UniformItemDatabase.GetPalace().SpeedupTimeFormula;
        int palaceLvl = Palace.GetPalace().level;
        // Priced from the last ticked seconds; at palace level 2 or lower the amount is zeroed.
        // The cost is withdrawn in the response callback.
        CurrencyAmount cost = speedupFormula.CalcForCurrencyOutput(_secondsLeft);
        if (palaceLvl <= 2) // Enable this feature on lvl 3
            cost.amount = 0;

        NetworkManager.Api.SpeedupProduction(_currentWorkbench.Id, slotId,
            newWorkBench => {
                if (newWorkBench.queue.Count >= slotId + 1) {
                    string resId = newWorkBench.queue[slotId].resourceId;
                    ResourceItem resource = UniformItemDatabase.GetResource(resId); 
                }

                Wallet.Withdraw(cost);
            });
    }

    public void DeleteFromQueueButtonClick(int index) {
        NetworkManager.Api.DeleteProduction(_currentWorkbench.Id, index, null);
    }

    private void OnTickProduction(int secondsLeft) {
        // With no in-progress slot the tick is ignored and _secondsLeft keeps its old value.
        if (_slotInProgress == null)
            return;

        _secondsLeft = secondsLeft;

        GameFormula speedupFormula = UniformItemDatabase.GetPalace().SpeedupTimeFormula;
        CurrencyAmount speedUpPrice = speedupFormula.CalcForCurrencyOutput(secondsLeft);

        _slotInProgress.SetTimer(secondsLeft, speedUpPrice);
    }
    private void OnLockSlot(int slotId) {
        // slotId indexes _slotsOrdered directly.
        _slotsOrdered[slotId].LockInteractions();
    }
    private void OnUnlockSlot(int slotId) {
        _slotsOrdered[slotId].UnlockInteractions();
    }

    private void UnsubscribeFromWorkbench() {
        if (_currentWorkbench != null) {
            WorkbenchesStorage.ObserveWorkbench(_currentWorkbench.Id).RemoveAllListeners(this);
            _currentWorkbench.OnTickProduction -= OnTickProduction;
            _currentWorkbench.OnLockSlot -= OnLockSlot;
            _currentWorkbench.OnUnlockSlot -= OnUnlockSlot;
        }
    }

    #region Events

    #region ResourceStock

    [ExEvent.ExEventHandler(typeof(WorkbenchEvents.ProductionFinished), OnlyIfEnabled = true)]
    void OnProductionFinished(WorkbenchEvents.ProductionFinished e) {
        if (_currentWorkbench == null)
            return;
        // Reloads the slots from storage for the current workbench.
        SetupSlots(WorkbenchesStorage.Get(_currentWorkbench.Id));
    }

    #endregion

    #region Navigation

    [ExEvent.ExEventHandler(typeof(NavigationEvents.ExitRoom))]
    void OnExitRoom(NavigationEvents.ExitRoom e) {
        // Closes only when the window is shown.
        if (_currentWorkbench == null || !_isShown)
            return;
        Close();
    }

    [ExEvent.ExEventHandler(typeof(NavigationEvents.EnterRoom))]
    void OnEnterRoom(NavigationEvents.EnterRoom e) {
        if (!e.Room.IsWorkerRoom)
            return;

        // Drops the previous workbench's subscriptions before switching. First throws if the room
        // has no workbench.
        UnsubscribeFromWorkbench();
        _currentWorkbench = e.Room.GetAllWorkbenches().First();
        WorkbenchDataObservable.Value = _currentWorkbench.WbData;
        _currentWorkbench.OnTickProduction += OnTickProduction;
        _currentWorkbench.OnLockSlot += OnLockSlot;
        _currentWorkbench.OnUnlockSlot += OnUnlockSlot;
        SetupSlots(WorkbenchesStorage.Get(_currentWorkbench.Id));
        OnTickProduction(_currentWorkbench.FirstSlotSecondsLeft);
        Title.text = TranslationManager.GetTranslation(_currentWorkbench.GetResource.TranslationKey);
        // When editing blocks Show here, OnEditorStopped shows the window later.
        if (!_isEditing && !_isShown)
            Show();
    }

    #region Editor

    [ExEvent.ExEventHandler(typeof(PalaceEditorEvents.StartEdit))]
    [ExEvent.ExEventHandler(typeof(RoomEditorEvents.StartEdit))]
    void OnEditorStarted(BaseEvent e) {
        // Close clears _currentWorkbench, so after editing the window reopens only if it was
        // hidden when editing began or a room is entered again.
        _isEditing = true;
        if (_isShown)
            Close();
    }

    [ExEvent.ExEventHandler(typeof(PalaceEditorEvents.FinishEdit))]
    [ExEvent.ExEventHandler(typeof(RoomEditorEvents.FinishEdit))]
    void OnEditorStopped(BaseEvent e) {
        _isEditing = false;
        if (_currentWorkbench != null)
            Show();
    }

    #endregion

    #endregion

    #region Other

    [ExEvent.ExEventHandler(typeof(WindowsEvents.WindowIsOpening))]
    void OnWindowOpening(WindowsEvents.WindowIsOpening e) {
        if (e.Type == WindowType.VisitorWindow) {
            // Blocks the slot part until the visitor window closes, and hides it if it is showing.
            _canShowSecondPart = false;

            if (_isShown && _windowAnimator.GetBool("ShowSlots"))
                HideSecondPart();
        }
    }


    [ExEvent.ExEventHandler(typeof(WindowsEvents.WindowIsClosed))]
    void OnWindowClosed(WindowsEvents.WindowIsClosed e) {
        if (e.Type == WindowType.VisitorWindow) {
            _canShowSecondPart = true;
        }
    }

    const float MinDist = 0.4f;

    [ExEvent.ExEventHandler(typeof(GameEvents.WorkbenchClicked), OnlyIfEnabled = true)]
    void OnWorkbenchClicked(GameEvents.WorkbenchClicked e) {
        var isShown = _windowAnimator.GetBool("ShowSlots");

        // Shows the slot part when it is hidden and allowed, and hides it when it is showing.
        if (_canShowSecondPart && !isShown) {
            ShowSecondPart();
        }
        else if (isShown) {
            HideSecondPart();
        }
    }

    [ExEvent.ExEventHandler(typeof(WorldTouchEvents.ClickBypassCollidersDetected), OnlyIfEnabled = true)]
    void OnEmptyTouch(WorldTouchEvents.ClickBypassCollidersDetected e) {
        bool isShown = _windowAnimator.GetBool("ShowSlots");

        // A touch that hits no collider hides the slot part.
        if (isShown) {
            HideSecondPart();
        }
    }

    #endregion

    #endregion
}
