/*
 * Defines the lifecycle of one tutorial stage. StartStage marks the stage started, stores the two
 * callbacks, subscribes to events and locks tutorial interactions. Subclasses report intermediate
 * steps through ActionComplete and finish with Complete or Fail. Complete and Fail both return at
 * once if the stage has already finished, so only the first of them takes effect: it disposes the
 * stage and passes true or false to the completion callback.
 */
using System;
using UnityEngine;

namespace Tutorial.Stages {
    /// <summary>
    /// Базовый класс для стадии
    /// </summary>
    public abstract class BaseStage : ExEvent.OnDemandEventSubscriber {
        #region Base Props

        public bool IsStarted { get; private set; }
        public bool IsFinished { get; private set; }
        public string StringId { get; set; }
        public int NumericId { get; set; }

        private Action<int, string> _onActionComplete;
        private Action<bool> _onComplete;

        public abstract GameState Scene { get; }

        #endregion Base Props

        /// <summary>
        /// StartStage must run before Complete or Fail, because those invoke the callbacks stored
        /// here.
        /// </summary>
        public virtual void StartStage(Action<int, string> onActionComplete, Action<bool> onComplete) {
            IsStarted = true;
            IsFinished = false;
            _onActionComplete = onActionComplete;
            _onComplete = onComplete;
            SubscribeToEvents();
            Tutorial.Instance.LockInteractions();
        }

        protected virtual void Complete() {
            if (IsFinished) return;
            IsFinished = true;
            // Errors thrown by Dispose are logged along with StringId and not rethrown, so the
            // completion callback still runs.
            try {
                Dispose();
            }
            catch (Exception e) {
                Debug.LogError("Exception while disposing tutorial stage: " + StringId);
                Debug.LogException(e);
            }
            
            _onComplete(true);
        }

        protected void Fail() {
            if (IsFinished) return;
            IsFinished = true;
            try {
                Dispose();
            }
            catch (Exception e) {
                Debug.LogError("Exception while disposing tutorial stage: " + StringId);
                Debug.LogException(e);
            }
            
            _onComplete(false);
        }

        protected Action<int, string> ActionComplete {
            get { return _onActionComplete; }
        }

        public abstract void ConditionsChecks();
    }
}
