/*
 * Behaviour for a wandering visitor. A just-spawned visitor is placed at a free room point and
 * walks an appear path. After that, walks alternate between a stroll through adjacent rooms and a
 * route to a random room, with a one-in-three chance of an extra stroll. Clicking a walking
 * visitor plays an emotion, and selecting pushes an idle pose. A workbench buy request can replace
 * the walk with a trip to the workbench, a purchase and an emotion.
 */
using System.Collections.Generic;
using UnityEngine;
using Network.Data;
using LastHero.Network;
using ExEvent;
using Characters;
using Characters.Actions;

namespace Characters.ActionMachines
{
    public class VisitorActionMachine : IActionMachine
    {
        /// <summary>
        /// Set after an appear path or a route to another room. It forces the next walk to be a
        /// stroll through adjacent rooms.
        /// </summary>
        private bool _lastPathWasDoor;
        private bool _justSpawned;
        private VisitorBehaviour _visitor;

        public VisitorActionMachine(VisitorBehaviour character, bool justSpawned = false) : base(character)
        {
            _visitor = character;
            _justSpawned = justSpawned;
        }

        public override float Speed
        {
            get
            {
                return WALK_SPEED;
            }
        }

        public override void Tick(float deltaTime)
        {
            InternalInfiniteTick(deltaTime);
        }

        public override bool CanSelect()
        {
            // Only a visible, non-unique buyer can be selected.
            if (_visitor.IsHidden
                || _visitor.IsUnique
                || _visitor.IsBuyer == false)
            {
                return false;
            }
            return true;
        }

        public override void Click()
        {
            // IsWalker requires exactly one queued MoveAction. A visitor that is already emoting,
            // idling or heading to a workbench ignores clicks.
            if (_character.IsHidden || !IsWalker())
                return;

            // Inserting at the head pauses the walk. The emotion runs first, and the walk
            // continues when it finishes.
            _actionQueue.Insert(0, new EmotionAction(_character));
            var audio = _character.GetComponent<AudioSource>();
            if (audio != null)
            {
                audio.Play();
            }
        }

        public override void Select(bool cleanActionQueue = false)
        {
            if (cleanActionQueue)
            {
                // Also drops _justSpawned. Once the idle is removed, the empty queue then leads to
                // FindNextPath rather than a respawn.
                _actionQueue.Clear();
                _justSpawned = false;
            }

            // The idle has no timer, so it stays at the head until Deselect removes it.
            _actionQueue.Insert(0, new IdleAction(_character));
        }

        public override void Deselect()
        {
            // Only an idle at the head is removed. Any other head action is left in place.
            if (_actionQueue.Count > 0 && _actionQueue[0] is IdleAction)
            {
                RemoveHeadAction();
            }
        }

        protected override void ThinkAboutNextAction()
        {
            if (!PathFinder.IsReady)
            {
                return;
            }
            if (_justSpawned)
            {
                FindAppearPath();
            }
            else
            {
                FindNextPath();
            }
        }

        private void FindAppearPath()
        {
            _justSpawned = false;
            _character.transform.position = PathFinder.Instance.FindFreeRoomPoint();
            // The appear walk starts from the free point just set, and _lastPathWasDoor makes the
            // following walk a stroll.
            Queue<PathNode> pathToApear = PathFinder.Instance.GetAppearPath(_character);
            _actionQueue.Add(new MoveAction(this, _character, pathToApear));
            _lastPathWasDoor = true;
        }

        private void FindNextPath()
        {
            // Range(0, 3) yields 0, 1 or 2, so findRandomPath is true one time in three.
            var findRandomPath = Random.Range(0, 3) == 0;
            if (_lastPathWasDoor || findRandomPath)
            {
                _lastPathWasDoor = false;
                Queue<PathNode> pathToRoom = PathFinder.Instance.GetPathInAdjacentRooms(_character);
                // Strolls pass true for produceEmotions, so they sometimes pause for an emotion.
                // Routes to other rooms do not.
                _actionQueue.Add(new MoveAction(this, _character, pathToRoom, true));
            }
            else
            {
                Queue<PathNode> pathToRandom = PathFinder.Instance.GetPathToRandomRoom(_character);
                // If there is no route to another room, the visitor respawns through
                // FindAppearPath at a free room point.
                if (pathToRandom == null || pathToRandom.Count == 0)
                {
                    FindAppearPath();
                    return;
                }
                _actionQueue.Add(new MoveAction(this, _character, pathToRandom));
                _lastPathWasDoor = true;
            }
        }

        private bool IsWalker()
        {
            return _actionQueue.Count == 1 && _actionQueue[0] is MoveAction;
        }

        [ExEvent.ExEventHandler(typeof(WorkbenchEvents.RequestBuy))]
        private void OnWorkbenchNeedBuy(WorkbenchEvents.RequestBuy e)
        {
            if (_character == null)
            {
                return;
            }
            VisitorBehaviour visitor = _character as VisitorBehaviour;
            // IsProcessed means another visitor has already claimed this request. The first
            // eligible visitor that handles the event claims it with SetProcessed.
            if (visitor == null || _character.IsUnique || e.IsProcessed || _character.IsHidden || !IsWalker())
                return;

            VisitorData data = Visitors.Get(visitor.VisitorId);
            if (data == null)
                return;

            // Visitors with under 20 seconds left before timeEnd are skipped. For example, a
            // timeEnd 15 seconds past server time leaves the visitor walking.
            int timeLeft = (data.timeEnd - NetworkManager.ServerTime).TotalSecondsInt();
            if (timeLeft < 20)
                return;

            // The current walk is disposed before the new plan is queued. If the workbench path is
            // empty, the queue stays empty, the next tick plans a normal walk, and the request is
            // left unclaimed.
            ClearQueue();
            var pathToWorkbench = PathFinder.Instance.GetPathToWorkbench(visitor, e.Workbench);
            if (pathToWorkbench.Count == 0)
            {
                Debug.LogWarning("Error while setup buyer");
                return;
            }
            _actionQueue.Add(new MoveAction(this, _character, pathToWorkbench));
            // The three actions run in order: walk to the bench, fire the buy event once, then
            // show an emotion.
            _actionQueue.Add(new BuyFromWorkbenchAction(_character, e.Workbench.Id, e.Amount));
            _actionQueue.Add(new EmotionAction(_character));

            e.SetProcessed();
        }

        protected override void Reset()
        {
            // After a layout change, this makes the next think respawn the visitor through
            // FindAppearPath.
            _justSpawned = true;
        }
    }
}
