/*
 * Drives a worker who has no workbench job. On the first think after the pathfinder is ready, a
 * newly created worker appears at a random floor point of the workers' room. An existing worker
 * instead runs to the nearest door and is teleported into that room. After that, each empty queue
 * gets a walk inside the current room. A palace layout change runs Reset, so the next think
 * repeats the appearing step.
 */
using System.Collections.Generic;
using DG.Tweening;
using ExEvent;
using Characters;
using Characters.Actions;

namespace Characters.ActionMachines
{
    public class FreeWorkerActionMachine : IActionMachine
    {
        private bool _isNewlyCreated;
        private bool _isFirstActionNeeded;
		private WorkersRoomBehaviour _room;
        private bool _isRunningBackToWorkerRoom;

		/// <summary>
		/// A newly created worker starts hidden and becomes visible only in Appear.
		/// </summary>
		public FreeWorkerActionMachine(VisitorBehaviour character, WorkersRoomBehaviour room, bool isNewlyCreated = true) : base(character)
        {
			_room = room;
            _isNewlyCreated = isNewlyCreated;
            _isFirstActionNeeded = true;
            if (isNewlyCreated)
            {
                character.Hide();
            }
        }

        public override float Speed
        {
            get
            {
                // MoveAction reads this property on every node tick, so the speed switches as soon
                // as the flag changes.
                return _isRunningBackToWorkerRoom ? RUN_SPEED : WALK_SPEED;
            }
        }

        public override void Tick(float deltaTime)
        {
            InternalInfiniteTick(deltaTime);
        }

        public override bool CanSelect()
        {
            return false;
        }

        public override void Click()
        {
        }

        public override void Select(bool cleanActionQueue)
        {
        }

        public override void Deselect()
        {
        }

        protected override void ThinkAboutNextAction()
        {
            if (!PathFinder.IsReady)
            {
                return;
            }
            if (_isFirstActionNeeded) // activates only once at first action
            {
                _isFirstActionNeeded = false;
                // An existing worker is taken back by path rather than placed. This time it skips
                // the room walk, and the next empty queue falls through to FindRoomPath.
                if (!_isNewlyCreated)
                {
                    FindPathToWorkerRoom();
                    return;
                }
                if (_isNewlyCreated)
                {
                    Appear();
                }
            }
            FindRoomPath();
        }

        private void FindPathToWorkerRoom()
        {
            _isRunningBackToWorkerRoom = true;
            Queue<PathNode> pathToWorkerRoom = PathFinder.Instance.GetNearestDoorPath(_character);
            // The door path ends with a teleport node, so the worker leaves through the door and
            // reappears on the room floor.
            pathToWorkerRoom.Enqueue(new PathNodeTeleport(_room.GetRandomPointOnFloor()));
            _actionQueue.Add(new RunAction(this, _character, pathToWorkerRoom));
        }

        private void Appear()
        {
            _isRunningBackToWorkerRoom = false;
            _character.transform.position = _room.GetRandomPointOnFloor();
            _character.Unhide((int)DRAW_ORDER.WORKER_IN_HALL);
            _character.gameObject.EaseOutShow();
            // Clearing this flag means a later think never places the worker again, until Reset
            // sets it back.
            _isNewlyCreated = false;
        }

        private void FindRoomPath()
        {
            // Clearing the flag drops Speed back to walking pace for the in-room wander.
            _isRunningBackToWorkerRoom = false;
			Queue<PathNode> roomPath = PathFinder.Instance.GetPathInCurrentRoom(_character);
            _actionQueue.Add(new MoveAction(this, _character, roomPath));
        }

        protected override void Reset()
        {
            _isNewlyCreated = true;
            _isFirstActionNeeded = true;
        }
    }
}
