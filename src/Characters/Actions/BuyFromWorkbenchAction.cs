/*
 * A one-shot action that fires the workbench purchase event on its first tick and finishes at
 * once. Dispose only marks it finished, so an action disposed before any tick never fires the
 * event.
 */
using System;
using ExEvent;
using Characters;
using Characters.Actions;

namespace Characters.Actions
{
    public class BuyFromWorkbenchAction : IAction, IDisposable
    {
        private string _workbenchId;
        private long _amount;
        private BaseCharacter _character;

        public BuyFromWorkbenchAction(BaseCharacter character, string workbenchId, long amount)
        {
            IsStarted = false;
            IsFinished = false;

            _character = character;
            _workbenchId = workbenchId;
            _amount = amount;
        }

        public bool IsStarted { get; private set; }
        public bool IsFinished { get; private set; }

        public void Start()
        {
            IsStarted = true;
        }

        public void Tick(float deltaTime)
        {
            // The finished check stops the purchase from firing twice if the action is ticked
            // again.
            if (IsFinished)
                return;
            VisitorsEvents.BuyFromWorkbench.Call(_workbenchId, _amount);
            IsFinished = true;
        }

        public bool HaveInnerAction()
        {
            return false;
        }

        public IAction InnerAction()
        {
            return null;
        }

        public void Dispose()
        {
            this.IsFinished = true;
        }
    }
}
