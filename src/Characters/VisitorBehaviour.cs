/*
 * A clickable visitor or worker character: it stores an index into the Visitors data, where -1
 * means no data, and reads buyer, dropper, wallet and inventory state from that entry on every
 * access. Start subscribes to visitor inactive and update events, and each matching update runs
 * RefreshData, which toggles the request balloon and re-arms the currency drop check. Update runs
 * CheckDrop, which spawns at most one currency bag at a time near a room's centre and sends the
 * collect request once the bag's callback fires. Setting a visitor, a free worker or a workbench
 * worker swaps in a new action machine, and the worker setups also turn off click colliders.
 */
using System;
using System.Collections.Generic;
using Characters.ActionMachines;
using DG.Tweening;
using ExEvent;
using LastHero.Network;
using Network.Data;
using Spine;
using Spine.Unity;
using UI.Valuables;
using UnityEngine;
using UnityEngine.EventSystems;
using JetBrains.Annotations;

namespace Characters
{
    /// <summary>
    /// The outfit applier is fetched in Awake and used whenever the character is set up as a
    /// visitor or a worker.
    /// </summary>
    [RequireComponent(typeof(CharacterOutfitApplier))]
    public class VisitorBehaviour : BaseCharacter, IPointerClickHandler
    {
        public String AnimationWalk;
        public String AnimationRun;
        /// <summary>
        /// One of these is picked at random each time the character enters the idle state.
        /// </summary>
        public String[] AnimationsIdle;
        /// <summary>
        /// One of these is picked at random on every emotion switch.
        /// </summary>
        public String[] AnimationsEmotion;
        
        [SerializeField]
        private SpriteRenderer _requestBalloon;

        [SerializeField] 
        private SpriteRenderer _chatBalloon;
        
        [SerializeField] 
        private SpriteRenderer _chatBalloonIcon;
        
        public SpriteRenderer SelectionGlow;
        /// <summary>
        /// Set while the request balloon is shown or easing in, so repeated show calls do not
        /// restart its ease.
        /// </summary>
        private bool _baloonActive;

        protected CharacterOutfitApplier _outfit;
        
        public System.Action OnStartWorking = () => { };

        private bool isSelected;
       
        /// <summary>
        /// A character with no visitor index counts as unique.
        /// </summary>
        public override bool IsUnique {
            get { return visitorId == -1; }
        }

        public int VisitorId {
            get { return visitorId; }
        }
        
        public bool IsSelected {
            get { return isSelected; }
        }
 
        /// <summary>
        /// Index into Visitors, or -1 when no visitor data is bound; every data property checks for
        /// -1 before lookup.
        /// </summary>
        private int bindedToTrainSlot = -1;
        private int visitorId = -1;
        
        /// <summary>
        /// The currency bag currently on screen; while it is set, CheckDrop spawns no other bag.
        /// </summary>
        private CurrencyResourceBag _goldBag;

        public override bool IsBuyer {
            // A buyer is a bound visitor whose data names a requested resource.
            get { return visitorId != -1 && Visitors.Get(visitorId).resourceId != null; }
        }

        public bool IsRunning {
            get { return AnimationState == CharacterAnimationState.AnimationRun; }
        }

        public Network.Data.VisitorData Data {
            get { return visitorId == -1 ? null : Visitors.Get(visitorId); }
        }
        
        public List<string> Inventory {
            get { return visitorId == -1 ? null : Visitors.Get(visitorId).resourceList; }
        }

        public bool IsDropper {
            // A dropper is a bound visitor with at least one currency in its wallet.
            get { return visitorId != -1 && Visitors.Get(visitorId).wallet.Count > 0;}
        }
        
        public List<CurrencyAmount> Wallet {
            // Returns a fresh empty list rather than null when unbound, so callers can read Count
            // directly.
            get { return visitorId == -1 ? new List<CurrencyAmount>() : Visitors.Get(visitorId).wallet; }
        }

        public bool IsWorker {
            get {
                return _actionMachine != null &&
                       (_actionMachine is WorkerActionMachine || _actionMachine is FreeWorkerActionMachine);
            }
        }
        
        
        /// <summary>
        /// Armed by RefreshData when the visitor is a dropper and cleared after a drop or on an
        /// empty wallet, so each refresh allows at most one drop.
        /// </summary>
        private bool dropCheckEnabled;
        private float timeToDropCheck;

        /// <summary>
        /// Both the balloon and the glow start hidden, and a default visitor action machine is
        /// created only if none was set before Awake.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            
            if (_requestBalloon != null)
                _requestBalloon.gameObject.SetActive(false);
            if (SelectionGlow != null) SelectionGlow.gameObject.SetActive(false);
            if (_actionMachine == null) SetActionMachine(new VisitorActionMachine(this, true));
            _outfit = GetComponent<CharacterOutfitApplier>();
        }

        protected override void Start()
        {
            base.Start();
            SubscribeSpineDelegates();
            Visitors.OnVisitorBecomeInactive.AddListener(this, OnBecomeInactive, false, false);
            // Update events are broadcast for all visitors, so only the one whose index matches
            // this character's data refreshes it.
            Visitors.OnVisitorUpdated.AddListener(this, (v) => { if (IsMyData(v)) RefreshData(v.index); }, false, false);
        }

        protected override void Update() {
            base.Update();
            CheckDrop();
        }

        /// <summary>
        /// Refreshes the data first so the balloon and drop flag match the new entry, then hides
        /// the character and gives it a fresh visitor action machine and outfit.
        /// </summary>
        public void SetVisitor(VisitorData data) {
            RefreshData(data.index);
            Hide(-100);
            SetActionMachine(new VisitorActionMachine(this, true));
            _outfit.SetupVisitor(Skeleton);
        }
        
        /// <summary>
        /// Colliders go off before the new action machine starts, so the worker cannot be clicked
        /// as a visitor.
        /// </summary>
        public void SetFreeWorker(WorkersRoomBehaviour room) {
            DisableInteractions();
            SetActionMachine(new FreeWorkerActionMachine(this, room, true));
            _outfit.SetupWorker(Skeleton);
        }

        public void BindWorkerToWorkbench(WorkbenchBehaviour workbench) {
            DisableInteractions();
            SetActionMachine(new WorkerActionMachine(this, workbench));
        }
        
        public void ReleaseWorker(WorkersRoomBehaviour room) {
            DisableInteractions();
            SetActionMachine(new FreeWorkerActionMachine(this, room, false));
        }
        
        /// <summary>
        /// Removes any currency bag on screen, turns off clicks, hides the balloon and clears
        /// selection along with the base disappearance.
        /// </summary>
        public override void Disappear() {
            base.Disappear();
            DestroyGoldBag();
            DisableInteractions();
            HideRequestBaloon();
            Deselect();
        }
        
        public override void SwitchAnimationToWalk()
        {
            // Returns early so a looping walk animation already playing is not restarted from its
            // first frame.
            if (AnimationState == CharacterAnimationState.AnimationWalk)
                return;

            AnimationState = CharacterAnimationState.AnimationWalk;
            Skeleton.state.SetAnimation(0, AnimationWalk, true);
        }

        public override void SwitchAnimationToRun()
        {
            if (AnimationState == CharacterAnimationState.AnimationRun)
                return;

            AnimationState = CharacterAnimationState.AnimationRun;
            Skeleton.state.SetAnimation(0, AnimationRun, true);
        }
        
        /// <summary>
        /// Unlike the other switches, this always restarts: it plays a random emotion once, not
        /// looping, and returns its name so the caller can match it later.
        /// </summary>
        public override string SwitchAnimationToEmotion()
        {
            var animation = AnimationsEmotion[UnityEngine.Random.Range(0, AnimationsEmotion.Length)];
            Skeleton.state.SetAnimation(0, animation, false);
            AnimationState = CharacterAnimationState.AnimationEmotion;
            return animation;
        }

        public override void SwitchAnimationToIdle()
        {
            // Only a switch into idle picks a new random animation; staying idle keeps the current
            // one looping.
            if (AnimationState == CharacterAnimationState.AnimationIdle)
                return;

            AnimationState = CharacterAnimationState.AnimationIdle;

            var animation = AnimationsIdle[UnityEngine.Random.Range(0, AnimationsIdle.Length)];
            Skeleton.state.SetAnimation(0, animation, true);
        }
        
        private void DisableInteractions()
        {
            // Disables every BoxCollider2D in children, which stops pointer clicks from reaching
            // this character.
            foreach (var collider in GetComponentsInChildren<BoxCollider2D>()) {
                collider.enabled = false;
            }
        }

        /// <summary>
        /// Layers the extras around the body: for order 10 the glow draws at 8, the balloon
        /// background at 9 and its child sprites at 10, above the background.
        /// </summary>
        public override void SetDrawOrder(int order)
        {
            base.SetDrawOrder(order);
            if (_requestBalloon != null)
            {
                _requestBalloon.sortingOrder = order - 1;
                foreach (var renderer in _requestBalloon.GetComponentsInChildren<SpriteRenderer>(true))
                {
                    if (renderer != _requestBalloon)
                    {
                        renderer.sortingOrder = order;
                    }
                }
            }

            if (SelectionGlow != null)
            {
                SelectionGlow.sortingOrder = order - 2;
            }

            // A negative order hides the balloon; otherwise it is shown again only for buyers.
            if (order < 0)
            {
                HideRequestBaloon();
            }
            else if (IsBuyer)
            {
                ShowRequestBaloon();
            }

        }
        
        /// <summary>
        /// Safe to call with no bag present; the bag is hidden and the reference cleared so
        /// CheckDrop can spawn again.
        /// </summary>
        private void DestroyGoldBag() {
            if (_goldBag == null) return;
            _goldBag.Hide();
            _goldBag = null;
        }
        
        /// <summary>
        /// Skipped while disabled, hidden or while a bag is already out, so the timer only counts
        /// down when a drop is possible.
        /// </summary>
        private void CheckDrop() {
            if (!dropCheckEnabled || IsHidden || _goldBag != null) return;
            
            timeToDropCheck -= Time.deltaTime;
            if (timeToDropCheck > 0) return;
            // The next check is scheduled 2 to 6 seconds later, so drops do not happen on a fixed
            // beat.
            timeToDropCheck = UnityEngine.Random.Range(2f, 6f);
            
            var room = PalaceBehaviour.Instance.FindRoomByWorldCoordinates(transform.position);
            if (room == null) {
                return;
            }

            // Drops only near the room's centre: with a room width of 8 the buffer is 2, so a room
            // at x = 10 accepts positions from 8 to 12.
            var buffer = UniformItemDatabase.GetPalace().RoomSize.x * 0.25f;
            if (room.transform.position.x - buffer > transform.position.x) return;
            if (room.transform.position.x + buffer < transform.position.x) return;

            // An empty wallet turns checks off until the next data refresh re-arms them.
            if (Wallet.Count == 0) {
                dropCheckEnabled = false;
                return;
            }

            // Only the first wallet entry is dropped per spawn.
            var currency = Wallet[0];

            _actionMachine.Click();
            // The callback copies the bag position before clearing the reference, because the
            // popup and event need it after the collect response arrives.
            _goldBag = CurrencyResourceBag.SpawnCurrency(transform.position, currency.name, () => {
                var bagPosition = _goldBag.transform.position;
                _goldBag = null;
                NetworkManager.Api.CollectVisitor(visitorId, (collectData) => {
                    CurrencyPopup.Spawn(currency, bagPosition);
                    ValuablesEvents.VisCurrency.Call(
                        new CurrencyGained(bagPosition, currency, SourceCamtype.World));
                });
            }, room.transform);

            // Disarms further drops; a later RefreshData sets the flag again if the wallet still
            // holds currency.
            dropCheckEnabled = false;
        }
        
        private void ShowSelection() {
            if (SelectionGlow == null) 
                return;

            // Scale is set to zero before activation so the ease starts from nothing instead of
            // flashing at full size.
            SelectionGlow.transform.localScale = Vector3.zero;
            SelectionGlow.gameObject.SetActive(true);
            SelectionGlow.gameObject.EaseOutShow(0.2f);
        }

        private void HideSelection()
        {
            if (SelectionGlow == null) 
                return;

            SelectionGlow.gameObject.EaseInHide(0.2f, () => {
                SelectionGlow.gameObject.SetActive(false);
            });
        }

        private void ShowRequestBaloon() {
            // Needs both a balloon and a requested resource on the current data.
            if (_requestBalloon == null || Data.resourceId == null) return;
            if (_baloonActive) return;
            
            _baloonActive = true;
            _requestBalloon.transform.localScale = Vector3.zero;
            _requestBalloon.gameObject.SetActive(true);
            _requestBalloon.gameObject.EaseOutShow(0.2f);
        }
        
        
        private void HideRequestBaloon() {
            // Skips when the balloon is missing, already inactive or not flagged active, so a hide
            // ease never runs twice.
            if (_requestBalloon == null || !_requestBalloon.gameObject.activeSelf  || !_baloonActive) return;

            _baloonActive = false;
            
            _requestBalloon.gameObject.EaseInHide(0.2f, () => {
                _requestBalloon.gameObject.SetActive(false);
            });
        }

        public static class Layer
        {
            /// <summary>
            /// Same value that Select passes to SetDrawOrder.
            /// </summary>
            public const int Tutorial = 130;
        }

        /// <summary>
        /// Raises the character to draw order 130, shows the glow and, for buyers, the request
        /// balloon.
        /// </summary>
        public void Select(bool cleanActionQueue = false) {
            isSelected = true;
            _actionMachine.Select(cleanActionQueue);
            SetDrawOrder(130);
            ShowSelection();
            ShowRequestBaloon();
        }

        /// <summary>
        /// Does nothing when not selected, so repeated calls, such as from Disappear, do not reset
        /// draw order or replay the hide ease.
        /// </summary>
        public void Deselect() {
            if (!isSelected) return;
            _actionMachine.Deselect();
            isSelected = false;
            SetDrawOrder((int)DRAW_ORDER.WORKER_IN_HALL);
            HideSelection();
        }

        /// <summary>
        /// An active, selectable buyer raises CharacterClicked asynchronously and skips the action
        /// machine; any other click goes to the action machine.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) {
            if (_actionMachine == null) return;
            if (IsBuyer && _actionMachine.CanSelect() && Data.IsActive) {
                GameEvents.CharacterClicked.CallAsync(this);
                return;
            }
            _actionMachine.Click();
        }

        /// <summary>
        /// Stores the index first because IsDropper and Data read it; passing -1 unbinds the data
        /// and hides the balloon.
        /// </summary>
        private void RefreshData(int visitorId) {
            this.visitorId = visitorId;
            dropCheckEnabled = IsDropper;
            if (visitorId != -1 && Data.resourceId != null && !IsHidden) {
                ShowRequestBaloon();
            }
            else {
                HideRequestBaloon();
            }
        }

        /// <summary>
        /// Ignores events for other visitors. Order matters: Deselect runs while data is still
        /// bound, then RefreshData(-1) unbinds it and hides the balloon before Disappear.
        /// </summary>
        private void OnBecomeInactive(VisitorData v) {
            if (!IsMyData(v)) return;

            if (_audio != null)
            {
                _audio.Play();
            }
            
            DisableInteractions();
            Deselect();
            RefreshData(-1);
            Disappear();
        }

        /// <summary>
        /// Removes any bag still on screen so it does not outlive this character.
        /// </summary>
        protected override void OnDestroy() {
            base.OnDestroy();
            DestroyGoldBag();
        }

        /// <summary>
        /// Returns false when unbound, so events never match a character with no data.
        /// </summary>
        private bool IsMyData(VisitorData v) {
            return Data != null && Data.index == v.index;
        }
    }
}
