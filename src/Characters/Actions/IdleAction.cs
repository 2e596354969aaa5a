/*
 * Holds the character in its idle animation until it is disposed. If a timer is given, it also
 * finishes once that many seconds of ticks have passed. With no timer it never finishes on its
 * own, which lets a selected visitor stand still until Deselect removes it.
 */
using System;
using ExEvent;
using Characters;
using Characters.Actions;

namespace Characters.Actions
{
    public class IdleAction : IAction, IDisposable
    {
        private BaseCharacter _character;
        private float? _timer;

        public IdleAction(BaseCharacter character, float? timer = null)
        {
            _character = character;
            _timer = timer;
        }

        public bool IsStarted { get; private set; }

        public bool IsFinished { get; private set; }

        public void Start()
        {
            if (IsStarted)
                return;

            IsStarted = true;

            _character.SwitchAnimationToIdle();
        }

        public void Tick(float deltaTime)
        {
            if (IsFinished)
                return;

            // A null timer means no time limit. For example, a timer of 3 with ticks of 0.5
            // finishes on the seventh tick, the first time it drops below zero.
            if (_timer != null)
            {
                _timer -= deltaTime;
                if( _timer < 0 )
                {
                    Dispose();
                }
            }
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
