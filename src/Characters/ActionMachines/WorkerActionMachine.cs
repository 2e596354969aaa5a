/*
 * Sends a worker to its workbench and keeps it working there. Once the pathfinder is ready, the
 * empty queue gets a run to the workbench followed by a WorkingAction. The working action never
 * finishes on its own, so no new path is planned until the queue is emptied from outside.
 * Selection and clicks are ignored.
 */
using System.Collections.Generic;
using ExEvent;
using Characters;
using Characters.Actions;

namespace Characters.ActionMachines
{
    public class WorkerActionMachine : IActionMachine
    {
        private WorkbenchBehaviour _workbench;

        public WorkerActionMachine(VisitorBehaviour character, WorkbenchBehaviour workbench) : base(character)
        {
            _workbench = workbench;
        }

        public override float Speed
        {
            get
            {
                return RUN_SPEED;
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
			FindPathToWorkbench();
		}

		private void FindPathToWorkbench()
		{
			// The cast succeeds because the constructor only accepts a VisitorBehaviour.
			Queue<PathNode> pathToWorkbench = PathFinder.Instance.GetPathToWorkbench(_character as VisitorBehaviour, _workbench);
			_actionQueue.Add(new RunAction(this, _character, pathToWorkbench));
            _actionQueue.Add(new WorkingAction(_character as VisitorBehaviour));
        }

        protected override void Reset()
        {
        }
    }
}
