/*
 * Plays one emotion animation. It finishes when the character reports that animation complete, or
 * after six seconds of ticks, whichever comes first. Start subscribes to the character's
 * animation-finished callback and Dispose unsubscribes. Since the machine disposes actions on
 * removal, no handler stays on the character.
 */
using System;
using ExEvent;
using Characters;
using Characters.Actions;

namespace Characters.Actions
{
    public class EmotionAction : IAction, IDisposable
    {
        private BaseCharacter _character;

        private string _emotionAnimationName;
        /// <summary>
        /// Ends the action if a completion with the matching name never arrives, for example when
        /// another animation replaces the emotion.
        /// </summary>
        private float _safetyTimer = 6f;

        public EmotionAction(BaseCharacter character)
        {
            _character = character;
        }

        public bool IsStarted { get; private set; }

        public bool IsFinished { get; private set; }

        public void Start()
        {
            // The guard keeps a second Start from switching the animation again and adding a
            // second handler.
            if (IsStarted)
            {
                return;
            }
            IsStarted = true;
            _emotionAnimationName = _character.SwitchAnimationToEmotion();
            this._character.OnAnimationFinished += OnAnimationFinished;
        }

        public void Tick(float deltaTime)
        {
            _safetyTimer -= deltaTime;
            if ( _safetyTimer < 0 )
            {
                Dispose();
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
            _character.OnAnimationFinished -= OnAnimationFinished;
            this.IsFinished = true;
        }

        private void OnAnimationFinished(string animName)
        {
            // Other animations completing, such as a looping walk, are ignored. Only the name
            // returned by SwitchAnimationToEmotion counts.
            if (_emotionAnimationName == animName)
            {
                _character.OnAnimationFinished -= OnAnimationFinished;
                Dispose();
            }
        }
    }
}
