/*
 * Drives a workbench placed in a room. Each frame it counts down a one-second production tick and
 * a thirty-second reward tick, but only while the workbench data exists and is repaired.
 * Production ticks recompute the seconds left on the first unfinished queue slot, notify listeners
 * and spawn a resource box when goods are ready. Reward ticks spawn a gold bag and request a buyer
 * once enough unvisualized gold has built up. Collecting a bag or box calls the server, with flags
 * that block repeat requests, while a worker, Spine animations, audio and particles follow the
 * queue starting and stopping.
 */
using UI;
using UI.Valuables;
using UI.Windows;
using LastHero.Network.Data;
using LastHero.Network;
using UnityEngine;
using UnityEngine.EventSystems;
using ExEvent;
using Random = UnityEngine.Random;
using Spine.Unity;
using Room;

public class WorkbenchBehaviour : RoomDecoration, IPointerClickHandler {

  /// <summary>
  /// Handler for workbench events carrying one int: seconds left for production ticks, or a slot
  /// index for lock and unlock.
  /// </summary>
  public delegate void SimpleIntEvent(int i);
  public event SimpleIntEvent OnTickProduction;
  public event SimpleIntEvent OnLockSlot;
  public event SimpleIntEvent OnUnlockSlot;

  /// <summary>
  /// Looping Spine animation played once the queue is complete or empty.
  /// </summary>
  public string AnimationIdleName;
  [Header("Animation: Workbench | Worker | IsRepeatable)")]
  public WorkbenchAnimationStruct[] Animations;
  public SkeletonAnimation Spine;
  /// <summary>
  /// Emitters started either when a named animation starts or when a named Spine event fires.
  /// </summary>
  public EmitterEntry[] ParticleEmitters;

  /// <summary>
  /// Horizontal offsets from the workbench for the switch, work and buyer points; when a room is
  /// set, each point takes its y from a random floor point.
  /// </summary>
  [Range(-2, 2)] public float PointSwitch;
  [Range(-2, 2)] public float PointWork;
  [Range(-2, 2)] public float PointBuyers;

  /// <summary>
  /// Set once the bound worker raises OnStartWorking; cleared on release and whenever a room is
  /// moved.
  /// </summary>
  private bool workerAtWorkbench;
  /// <summary>
  /// Set by SetPosition and cleared at the end of each CheckAnimation, so a move is acted on only
  /// once.
  /// </summary>
  private bool positionChanged;

  private AudioSource _audio;
  private CurrencyResourceBag _goldBag;
  private CurrencyResourceBag _resourceBox;

  /// <summary>
  /// True while a collect request is pending; the matching bag cannot spawn again until the reply
  /// or error clears the flag.
  /// </summary>
  private bool _requestingCollectResources;
  private bool _requestingCollectGold;
  private bool _requestingVisualizeGold;

  /// <summary>
  /// Index into Animations of the last pair played, or -1 before the first one.
  /// </summary>
  private int _lastAnimationIndex = -1;
  /// <summary>
  /// Working state the visuals last switched to; CheckAnimation compares it with IsWorking to
  /// detect a change.
  /// </summary>
  private bool isAnimationWorking;

  /// <summary>
  /// Countdowns in seconds; both start at 1, so the first ticks come about a second after the data
  /// is ready.
  /// </summary>
  private float _productionTimer = 1f;
  private float _rewardTimer = 1f;
  /// <summary>
  /// Queue index of the slot last seen as the first unfinished one, or -1 when none is tracked.
  /// </summary>
  private int _lastProductionSlot = -1;

  private const float REWARD_TICK_DELAY = 30f;
  /// <summary>
  /// Unvisualized gold needed before a buyer is requested, unless the workbench's GoldCapacity is
  /// lower.
  /// </summary>
  private const long REWARD_MINIMUM_AMOUNT = 20;

  public CurrencyResourceBag GoldBag => _goldBag;
  public CurrencyResourceBag ResBox => _resourceBox;
  /// <summary>
  /// Both read from WorkbenchesStorage on every access; callers in this class treat a null result
  /// as no data.
  /// </summary>
  public override AbstractRoomItemData Data => WorkbenchesStorage.Get(Id);
  public WorkbenchData WbData => WorkbenchesStorage.Get(Id);
  /// <summary>
  /// Whole seconds until the first unfinished slot completes, clamped at 0; only RefreshSecondsLeft
  /// sets it.
  /// </summary>
  public int FirstSlotSecondsLeft { get; private set; }
  public bool IsWorking {
    get {
      WorkbenchData data = (WorkbenchData)Data;
      return data != null && !data.IsQueueComplete;
    }
  }
  public bool HaveWorker => worker != null;

  Characters.VisitorBehaviour worker;

  /// <summary>
  /// Falls back to a child SkeletonAnimation when none is assigned. It then subscribes to Spine
  /// completion, which chains the working animations, and to Spine events, which fire emitters.
  /// </summary>
  private void Start() {

    Spine = Spine ?? GetComponentInChildren<SkeletonAnimation>();
    _audio = GetComponentInChildren<AudioSource>();

    if (Spine != null) {
      Spine.state.Complete += AnimationComplete;
      Spine.state.Event += AnimationEvent;
    }
  }

  private void Update() {

    _productionTimer -= Time.deltaTime;
    _rewardTimer -= Time.deltaTime;

    // While data is missing or not repaired, both timers are held at 1 second, so ticks resume one
    // second after repair instead of firing at once.
    if (Data == null || !((WorkbenchData)Data).isRepaired) {
      _productionTimer = 1f;
      _rewardTimer = 1f;
      return;
    }

    // For example, at a deltaTime of 0.016 it takes 63 frames for the timer to drop from 1 to
    // below 0.
    if (_productionTimer <= 0) {
      _productionTimer = 1f;
      TickProduction();
    }

    if (_rewardTimer <= 0) {
      // After the first reward tick, reward ticks repeat every 30 seconds.
      _rewardTimer = REWARD_TICK_DELAY;
      TickReward();
    }
  }

  /// <summary>
  /// Binds the behaviour to its room, id, item and cell size, then listens for changes to this
  /// workbench's stored data; it returns itself so calls can be chained.
  /// </summary>
  public WorkbenchBehaviour Setup(RoomBehaviour roomBehaviour, string id, WorkbenchItem resource, float cellSize) {

    this.id = id;
    room = roomBehaviour;
    this.cellSize = cellSize;
    this.resource = resource;

    // On every data change, slot tracking and the production timer are reset so that the next
    // Update runs a production tick at once; seconds left and visuals are then refreshed.
    WorkbenchesStorage.ObserveWorkbench(id).AddListener(this, data => {

      _lastProductionSlot = -1;
      _productionTimer = 0;
      CheckProduction();
      CheckAnimation();

      // A bought workbench is tinted grey until repaired and white after.
      if (IsBought)
        Spine.Skeleton.SetColor(data.isRepaired ? Color.white : Color.grey);

    }, true, false);

    return this;
  }

  /// <summary>
  /// Its z is forced to 0, while the work and buyer points keep the workbench's z.
  /// </summary>
  public Vector3 GetPointSwitch() {
    Vector3 p = transform.position + 
                new Vector3(PointSwitch, 0, 0);
    if (room != null) p.y = room.GetRandomPointOnFloor().y;
    p.z = 0;
    return p;
  }

  public Vector3 GetPointWork() {
    Vector3 p = transform.position + 
                new Vector3(PointWork, 0, 0);
    if (room != null) p.y = room.GetRandomPointOnFloor().y;
    return p;
  }

  /// <summary>
  /// The visitor id is not used; every buyer gets the same PointBuyers offset with a random floor
  /// y.
  /// </summary>
  public Vector3 GetPointBuy(int characterVisitorId) {
    Vector3 p = transform.position + 
                new Vector3(PointBuyers, 0, 0);
    if (room != null) p.y = room.GetRandomPointOnFloor().y;
    return p;
  }

  /// <summary>
  /// Releases any current worker first, then binds the new one; working animations wait for its
  /// OnStartWorking.
  /// </summary>
  public void SetWorker(Characters.VisitorBehaviour character) {

    if (worker != null)
      ReleaseWorker();

    worker = character;
    worker.OnStartWorking += WorkerAtWorkbench;
  }

  private void CheckAnimation() {
    
    bool working = IsWorking;

    // Start and stop handling runs only when IsWorking differs from the last applied state.
    if (isAnimationWorking != working) {

      if (working) {
        // With 3 seconds or fewer left, no worker is requested and nothing plays, yet
        // isAnimationWorking still becomes true below, so the bench stays idle until the state
        // flips back.
        if (FirstSlotSecondsLeft > 3) {

          if (worker == null)
            WorkbenchEvents.WorkerRequired.Call(this);
          else
            PlayRandomWorkingAnimationS();
        }
      } else {

        if (_audio != null) _audio.Stop();

        if (Spine != null) {
          Spine.loop = true;
          Spine.AnimationName = AnimationIdleName;
        }

        if (worker != null)
          ReleaseWorker();

        // Every emitter is stopped, whatever its type.
        foreach (EmitterEntry e in ParticleEmitters) 
          e.Emitter.Stop();
      }

      isAnimationWorking = working;
    }

    // After a move, a worker already at the bench is released and a new one is requested.
    if (working && workerAtWorkbench && positionChanged) {
      ReleaseWorker();
      WorkbenchEvents.WorkerRequired.Call(this);
    }

    positionChanged = false;
  }

  private void PlayRandomWorkingAnimationS() {

    // A bound worker that has not arrived yet blocks the animation; with no worker bound at all,
    // the bench animates alone.
    if (worker != null && !workerAtWorkbench)
      return;

    if (_audio != null && !_audio.isPlaying)
      _audio.Play();

    if (Spine != null) {

      Spine.loop = true;

      // Draws again while the draw equals the last index, unless there is only one pair or the
      // last pair is repeatable. For example, with 3 pairs and a non-repeatable last index of 1,
      // draws of 1 are rejected until 0 or 2 comes up.
      int x = 0;
      bool repeatable = _lastAnimationIndex >= 0 && Animations[_lastAnimationIndex].Repeatable;
      do {
        x = Random.Range(0, Animations.Length);
      } while (Animations.Length > 1 && !repeatable && _lastAnimationIndex == x);

      _lastAnimationIndex = x;
      WorkbenchAnimationStruct a = Animations[x];

      // Played on track 0 without looping, so its completion fires AnimationComplete, which picks
      // the next pair while the bench is still working.
      Spine.state.SetAnimation(0, a.WorkbenchAnim, false);

      if (worker != null)
        worker.Skeleton.state.SetAnimation(0, a.WorkerAnim, false);

      // Starts the AnimationStart emitters whose name matches Spine.AnimationName.
      foreach (EmitterEntry e in ParticleEmitters) {

        if (e.Type != EmitterEntryType.AnimationStart)
          continue;

        if (e.AnimationName == Spine.AnimationName)
          e.Emitter.Play();
      }
    }
  }

  /// <summary>
  /// Every enable drops all OnTickProduction subscribers, so listeners must subscribe again
  /// afterwards.
  /// </summary>
  private void OnEnable() {
    StopAllCoroutines();
    OnTickProduction = null;
  }

  void AnimationComplete(Spine.TrackEntry trackentry) {
    if (IsWorking)
      PlayRandomWorkingAnimationS();
  }


  private void TickProduction() {

    WorkbenchData data = (WorkbenchData)Data;
    if (data == null)
      return;

    // A finished product with no box on screen gets a box.
    if (data.HaveProduced() && _resourceBox == null)
      SpawnResourceBag();

    // Seconds left are refreshed and reported while a countdown runs or the queue still has work.
    if (FirstSlotSecondsLeft > 0 || !data.IsQueueComplete) {
      RefreshSecondsLeft();

      if (OnTickProduction != null)
        OnTickProduction(FirstSlotSecondsLeft);
    }

    // When the countdown hits 0 for a tracked slot that is complete (or the queue has emptied),
    // tracking stops, ProductionFinished fires, the visuals update, and a box spawns if the queue
    // still has slots.
    if (FirstSlotSecondsLeft == 0 && _lastProductionSlot != -1) {

      if (data.queue.Count == 0 || data.queue[_lastProductionSlot].IsComplete) {
        _lastProductionSlot = -1;
        WorkbenchEvents.ProductionFinished.Call(this);
        CheckAnimation();

        if (data.queue.Count != 0)
          SpawnResourceBag();
      }
    }
  }

  void TickReward() {

    // Nothing happens until PathFinder reports it is ready.
    if(!PathFinder.IsReady) return;

    WorkbenchData data = (WorkbenchData)Data;
    if (data == null) return;

    CurrencyAmount reward = data.GetNotVisualizedReward();

    // A gold bag appears whenever some reward is already visualized and no bag is shown.
    if (data.visualizedReward.amount > 0 && _goldBag == null)
      SpawnGoldBag();

    // For example, with a GoldCapacity of 15 the threshold is 15, so 16 pending gold requests a
    // buyer for 16.
    if (reward.amount >= Mathf.Min(REWARD_MINIMUM_AMOUNT, ((WorkbenchItem)resource).GoldCapacity))
      WorkbenchEvents.RequestBuy.Call(this, reward.amount);
  }

  private void SpawnGoldBag() {

    // No new bag is made while a collect is pending, and an existing bag is bumped rather than
    // duplicated.
    if(_requestingCollectGold)
      return;

    if (_goldBag != null) {
      _goldBag.Bump();
      return;
    }
    
    // In the callback given to the bag, the reference is cleared first so that a later tick can
    // spawn a new bag; the server is then asked to collect the visualized reward.
    _goldBag = CurrencyResourceBag.SpawnCurrency(transform.position, Currency.GOLD, () => {

      Vector3 bagPosition = _goldBag.transform.position;
      _goldBag = null;

      if (WbData == null)
        return;

      CurrencyAmount reward = WbData.visualizedReward;

      if (reward.amount <= 0)
        return;

      // The amount is captured before the request, so the popup and the visual gain show what was
      // collected even if the data changes meanwhile.
      CurrencyAmount collected = WbData.visualizedReward;
      _requestingCollectGold = true;

      // The pending flag is cleared on success and by the last callback; the popup and currency
      // visual appear only on success.
      NetworkManager.Api.CollectWorkbenchReward(Id, wbData => {

        _requestingCollectGold = false;

        CurrencyPopup.Spawn(collected, transform.position);
        ValuablesEvents.VisCurrency.Call(new CurrencyGained(bagPosition, collected, SourceCamtype.World));

      }, null, () => _requestingCollectGold = false);
    }, transform);
  }

  private void SpawnResourceBag() {

    if (_requestingCollectResources)
      return;

    if (_resourceBox != null) {
      _resourceBox.Bump();
      return;
    }

    _resourceBox = CurrencyResourceBag.SpawnResource(transform.position, () => {
      
      Vector3 boxPosition = _resourceBox.transform.position;
      _resourceBox = null;

      // Free storage is palace storage minus the wallet item count; for example, storage 50 with
      // 48 items leaves 2, so 3 produced items show the storage limit message and no request is
      // sent.
      var producedItems = ((WorkbenchData)Data).ProducedResourceItems();
      var freeStorageCount = Palace.Data.Value.storage - Wallet.ItemsCount.Value;
      if (freeStorageCount < producedItems.Count) {
          MessageWindow.Show(TranslationManager.GetTranslation("message.storagelimit"));
          return;
      }

      _requestingCollectResources = true;

      NetworkManager.Api.CollectWorkbenchResources(Id, wbData => {

        _requestingCollectResources = false;

        ValuablesEvents.VisRes.Call(boxPosition, SourceCamtype.World, producedItems);
      },
          // в случае ошибок при запросе ресурсов возвращаем иконку с них 
          (errCode, errMessage) => {
              // Clearing the box reference lets the next production tick spawn a box again while
              // produced items remain.
              _requestingCollectResources = false;
              _resourceBox = null;
              Wallet.FakeTriggerItemCount();
              MessageWindow.Show(TranslationManager.GetTranslation("message.storagelimit"));
          }, null);
    }, transform);
  }

  /// <summary>
  /// Refreshes the seconds left and reports them to listeners, even when nothing is running.
  /// </summary>
  void CheckProduction() {
    RefreshSecondsLeft();

    if (OnTickProduction != null)
      OnTickProduction(FirstSlotSecondsLeft);
  }

  void RefreshSecondsLeft() {

    WorkbenchData data = WorkbenchesStorage.Get(Id);

    if (data == null)
      return;

    if (data.queue.Count == 0) {
      FirstSlotSecondsLeft = 0;
      return;
    }

    // The first slot that is not complete is the one being counted down.
    WorkbenchSlotData slot = data.FirstNonComplete();

    if (slot == null) {
      FirstSlotSecondsLeft = 0;
      return;
    }

    // Any change of the tracked slot, including from -1 after a reset, counts as a production
    // step: ProductionFinished fires and the visuals are rechecked.
    int old = _lastProductionSlot;
    _lastProductionSlot = data.queue.IndexOf(slot);

    int secondsLeft = (slot.completeAt - NetworkManager.Instance.GetServerTime()).TotalSecondsInt();
    // Slots that are already past their completion time are clamped to 0.
    FirstSlotSecondsLeft = secondsLeft < 0 ? 0 : secondsLeft;

    if (old != _lastProductionSlot) {
      WorkbenchEvents.ProductionFinished.Call(this);
      CheckAnimation();
    }
  }

  /// <summary>
  /// Changes the slot only locally and notifies listeners; slotId must be a valid queue index, and
  /// workbench data must exist.
  /// </summary>
  public void LockSlot(int slotId) {

    WorkbenchData data = WorkbenchesStorage.Get(Id);
    WorkbenchSlotData slot = data.queue[slotId];
    slot.isLocked = true;

    if (OnLockSlot != null)
      OnLockSlot(slotId);
  }

  public void UnlockSlot(int slotId) {

    WorkbenchData data = WorkbenchesStorage.Get(Id);
    WorkbenchSlotData slot = data.queue[slotId];
    slot.isLocked = false;

    if (OnUnlockSlot != null)
      OnUnlockSlot(slotId);
  }

  /// <summary>
  /// Marks the move so that the next CheckAnimation can reassign the worker.
  /// </summary>
  public override void SetPosition(IVector2 cell, Vector3 gridToLocal) {
    base.SetPosition(cell, gridToLocal);
    positionChanged = true;
  }

  protected override bool IsEventBeahiour() {
    return true;
  }

  public void OnPointerClick(PointerEventData eventData)
    {
        WorkbenchData data = WorkbenchesStorage.Get(Id);

    if (data == null)
      return;

    // Scans from the front of the queue: it stops at the first unfinished slot, skips locked
    // finished ones, and takes the first unlocked finished slot. For example, [done and locked,
    // done, running] yields index 1.
    WorkbenchSlotData slot = null;
    int index = -1;
    foreach (WorkbenchSlotData s in data.queue) {
      index++;

      if (!s.IsComplete)
        break;

      if (s.isLocked)
        continue;

      slot = s;
      break;
    }

    // With no such slot, the click is reported with no resource and an index of -1.
    if (slot == null) {
      ExEvent.GameEvents.WorkbenchClicked.CallAsync(this, null, -1);
      return;
    }

    ResourceItem resource = UniformItemDatabase.GetResource(slot.resourceId);
    ExEvent.GameEvents.WorkbenchClicked.CallAsync(this, resource, index);
  }

  /// <summary>
  /// Returns any shown bags to their pool and frees the worker before the base cleanup.
  /// </summary>
  protected override void OnDestroy() {

    if (_goldBag != null)
      _goldBag.ReturnToPool();

    if (_resourceBox != null)
      _resourceBox.ReturnToPool();

    if (worker != null)
      ReleaseWorker();

    _goldBag = null;
    _resourceBox = null;

    base.OnDestroy();
  }

  /// <summary>
  /// Callers must make sure a worker is bound; this unsubscribes from it and announces that it is
  /// free.
  /// </summary>
  private void ReleaseWorker() {

    workerAtWorkbench = false;
    worker.OnStartWorking -= WorkerAtWorkbench;
    WorkbenchEvents.WorkerReleased.Call(worker);
    worker = null;
  }

  /// <summary>
  /// Handler for the worker's OnStartWorking: it marks the worker as present and starts the first
  /// working animation.
  /// </summary>
  private void WorkerAtWorkbench() {
    workerAtWorkbench = true;
    PlayRandomWorkingAnimationS();
  }

  /// <summary>
  /// Starts every Event emitter whose EventName equals the name of the fired Spine event.
  /// </summary>
  void AnimationEvent(Spine.TrackEntry track, Spine.Event e) {
    foreach (EmitterEntry entry in ParticleEmitters) {

      if (entry.Type != EmitterEntryType.Event)
        continue;

      if (entry.EventName == e.Data.Name)
        entry.Emitter.Play();
    }
  }

  /// <summary>
  /// Handles buys for this workbench only. When the pending reward covers the amount, the server is
  /// asked to raise the visualized total by that amount, and the gold bag is then shown or bumped;
  /// for example, 40 visualized plus a buy of 20 sends 60.
  /// </summary>
  [ExEventHandler(typeof(VisitorsEvents.BuyFromWorkbench), OnlyIfEnabled = true)]
  private void OnVisitorBuy(VisitorsEvents.BuyFromWorkbench e) {

    if (e.WorkbenchId != Id)
      return;

    WorkbenchData data = (WorkbenchData)Data;

    if (data == null)
      return;

    CurrencyAmount reward = data.GetNotVisualizedReward();
    long amount = e.Amount;

    // A buy larger than the pending reward is ignored.
    if (reward.amount < amount)
      return;

    NetworkManager.Api.VisualizeWorkbenchReward(Id, data.visualizedReward.amount + amount, wbData => { SpawnGoldBag(); });
  }

  

  /// <summary>
  /// Any room move in the palace editor marks the worker as away, so working animations are skipped
  /// while that worker stays bound.
  /// </summary>
  [ExEventHandler(typeof(PalaceEditorEvents.RoomMoved))]
  void OnPalaceLayoutBroken(BaseEvent e) {
    workerAtWorkbench = false;
  }
}
