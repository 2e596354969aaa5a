/*
 * Marks the moment a worker reaches its station. On start it switches to idle and raises the
 * character's OnStartWorking callback once. Tick does nothing, so the action stays at the head of
 * the queue until it is disposed.
 */
using System;
using ExEvent;
using Characters;
using Characters.Actions;

namespace Characters.Actions
{
    public class WorkingAction : IAction, IDisposable
    {
        private VisitorBehaviour _character;

        public WorkingAction(VisitorBehaviour character)
        {
            _character = character;
        }

        public bool IsStarted { get; private set; }

        public bool IsFinished { get; private set; }

        public void Start()
        {
            if (IsStarted)
                return;

            IsStarted = true;

            _character.SwitchAnimationToIdle();

            // The null check lets the action run on characters that have no listener.
            if (_character.OnStartWorking != null)
            {
                _character.OnStartWorking.Invoke();
            }
        }

        public void Tick( float deltaTime )
        {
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
