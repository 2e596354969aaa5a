/*
 * Base for per-character behaviour, built on a queue of actions. Only the head action runs each
 * tick. When the head finishes, it is disposed and removed. While it runs, it may push an inner
 * action ahead of itself, and that action then runs first. Whenever the queue is empty after a
 * tick, the subclass's ThinkAboutNextAction refills it. Dispose runs the base disposal, disposes
 * every queued action and drops the character.
 */
using System.Collections.Generic;
using UnityEngine;
using ExEvent;
using Characters;
using Characters.Actions;

namespace Characters.ActionMachines
{
    public abstract class IActionMachine : OnDemandEventSubscriber
    {
        /// <summary>
        /// These values reach the path nodes through the Speed property, which MoveAction reads
        /// each tick.
        /// </summary>
        public const float RUN_SPEED = 0.8f;
        public const float WALK_SPEED = 0.35f;

        protected BaseCharacter _character;
        protected List<IAction> _actionQueue = new List<IAction>();
        protected IAction _lastCompletedAction;

        protected IActionMachine(BaseCharacter character)
        {
            _character = character;
            SubscribeToEvents();
        }

        public abstract float Speed { get; }

        public abstract bool CanSelect();
        public abstract void Click();
        public abstract void Select(bool cleanActionQueue = false);
        public abstract void Deselect();
        public abstract void Tick(float deltaTime);
        protected abstract void Reset();
        protected abstract void ThinkAboutNextAction();

        /// <summary>
        /// Example: the queue is [Move] and Move reports an inner emotion, so the queue becomes
        /// [Emotion, Move]. When the emotion finishes, it is removed and Move resumes from its
        /// current node. Because the empty check follows the removal, finishing the last action and
        /// planning the next one happen in the same tick.
        /// </summary>
        protected void InternalInfiniteTick(float deltaTime)
        {
            if (_actionQueue.Count != 0)
            {
                IAction currentAction = _actionQueue[0];

                if (!currentAction.IsStarted)
                {
                    currentAction.Start();
                }

                currentAction.Tick(Time.deltaTime);

                if (currentAction.IsFinished)
                {
                    _lastCompletedAction = currentAction;
                    RemoveHeadAction();
                }
                else if (currentAction.HaveInnerAction())
                {
                    // The inner action becomes the head, so on the next tick it starts and runs
                    // while the outer action waits unticked.
                    _actionQueue.Insert(0, currentAction.InnerAction());
                }
            }

            if (_actionQueue.Count == 0)
            {
                ThinkAboutNextAction();
            }
        }

        protected void RemoveHeadAction()
        {
            if (_actionQueue.Count < 1)
                return;

            // Disposing before removal lets an action release what it holds. For example,
            // EmotionAction unsubscribes from the animation callback.
            _actionQueue[0].Dispose();
            _actionQueue.RemoveAt(0);
        }

        protected void ClearQueue()
        {
            foreach (var it in _actionQueue)
            {
                it.Dispose();
            }
            _actionQueue.Clear();
        }

        public override void Dispose()
        {
            base.Dispose();
            ClearQueue();
            _character = null;
        }

        [ExEvent.ExEventHandler(typeof(PalaceEditorEvents.RoomMoved))]
        protected void OnPalaceLayoutBroken(BaseEvent e)
        {
            // Hides the character and empties the queue. Reset then lets the subclass restore its
            // start-up state, so the next think starts from scratch.
            _character.Hide();
            _actionQueue.Clear();
            _lastCompletedAction = null;
            Reset();
        }
    }
}
