/*
 * Common base for characters drawn with a Spine skeleton. Each frame, Update ticks the current
 * action machine, which moves the character and changes animation through the abstract
 * SwitchAnimation methods. A character is hidden either by deactivating the skeleton object or by
 * giving it a negative sorting order. Spine completion events are passed on as animation names
 * through OnAnimationFinished, which actions subscribe to. Editor start and finish events switch
 * the whole object off and on again.
 */
using System;
using UnityEngine;
using Spine.Unity;
using ExEvent;
using Characters;
using Characters.ActionMachines;

namespace Characters
{ 
    public abstract class BaseCharacter : EventBehaviour
    {
        public CharacterAnimationState AnimationState;
        /// <summary>
        /// Starts with an empty handler, so it can be invoked without a null check when nobody has
        /// subscribed.
        /// </summary>
        public Action<string> OnAnimationFinished = (string a) => { };

        private SkeletonAnimation _skeleton;

        protected IActionMachine _actionMachine;
        protected AudioSource _audio;

        private  bool subscribed;
        private bool disappearAtNextFrame;

        public SkeletonAnimation Skeleton
        {
            get
            {
                if (_skeleton == null)
                {
                    // The skeleton is found among the children the first time it is needed and
                    // then cached.
                    _skeleton = GetComponentInChildren<SkeletonAnimation>();
                }
                return _skeleton;
            }
        }

        public bool IsHidden
        {
            get
            {
                // Either condition counts as hidden, so Hide's default order of -100 also marks
                // the character hidden even if the skeleton is reactivated elsewhere.
                return !Skeleton.gameObject.activeSelf|| CharacterDrawOrder < 0;
            }
        }

        public int CharacterDrawOrder
        {
            get
            {
                return  Skeleton.GetComponent<MeshRenderer>().sortingOrder;
            }
        }

        public abstract bool IsUnique { get; }

        public abstract bool IsBuyer { get; }

        protected override void Awake()
        {
            base.Awake();

            _audio = GetComponent<AudioSource>();
        }

        protected virtual void Start()
        {
            SubscribeSpineDelegates();
        }

        protected virtual void Update()
        {
            if (_actionMachine != null)
            {
                _actionMachine.Tick(Time.deltaTime);
            }
            if (disappearAtNextFrame)
            {
                disappearAtNextFrame = false;
                // The deferred request is handled after this frame's tick, so the replacement
                // machine is installed between ticks.
                Disappear();
            }
        }

        public virtual void Hide(int drawOrder = -100)
        {
            Skeleton.gameObject.SetActive(false);
            SetDrawOrder(drawOrder);
        }

        public virtual void Unhide(int drawOrder)
        {
            Skeleton.gameObject.SetActive(true);
            SetDrawOrder(drawOrder);
        }

        public void ResetSpine()
        {
            Skeleton.Initialize(true);
            // Reinitializing can replace the skeleton's animation state. The flag is cleared so
            // the completion handler is subscribed again.
            subscribed = false;
            SubscribeSpineDelegates();
        }

        public void DestroyCharacter()
        {
            Destroy(gameObject);
        }

        public virtual void SetDrawOrder(int order)
        {
            Skeleton.GetComponent<MeshRenderer>().sortingOrder = order;
        }

        public void DisappearAtNextFrame()
        {
            disappearAtNextFrame = true;
        }

        public virtual void Disappear()
        {
            // SetActionMachine disposes the current machine before the new one takes over.
            SetActionMachine(new DisappearActionMachine(this));
        }

        protected void SubscribeSpineDelegates()
        {
            // The flag keeps Start and ResetSpine from adding the completion handler twice.
            if (!subscribed)
            {
                Skeleton.state.Complete += AnimationComplete;
                subscribed = true;
            }
        }

        protected void SetActionMachine(IActionMachine am)
        {
            // The old machine is disposed before it is replaced, which releases its event
            // subscriptions and queued actions.
            if (_actionMachine != null)
            {
                _actionMachine.Dispose();
            }

            _actionMachine = am;
        }

        protected virtual void AnimationComplete(Spine.TrackEntry trackentry)
        {
            // Subscribers receive the completed animation's name. For example, EmotionAction
            // compares it with the emotion it started.
            OnAnimationFinished(trackentry.animation.name);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (_actionMachine != null)
            {
                _actionMachine.Dispose();
            }
        }

        [ExEvent.ExEventHandler(typeof(RoomEditorEvents.StartEdit))]
        [ExEvent.ExEventHandler(typeof(PalaceEditorEvents.StartEdit))]
        protected void OnEditorActive(BaseEvent e)
        {
            // Deactivating the object also stops Update, so the machine does not tick while an
            // editor is open.
            gameObject.SetActive(false);
        }

        [ExEvent.ExEventHandler(typeof(RoomEditorEvents.FinishEdit))]
        [ExEvent.ExEventHandler(typeof(PalaceEditorEvents.FinishEdit))]
        protected void OnEditorInactive(BaseEvent e)
        {
            gameObject.SetActive(true);
        }

        public abstract void SwitchAnimationToRun();
        public abstract void SwitchAnimationToIdle();
        public abstract void SwitchAnimationToWalk();
        public abstract string SwitchAnimationToEmotion();
    }
}
