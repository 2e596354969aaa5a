// Replacement for UniRx.Triggers: hidden components that tell when their object is disabled or destroyed.
using System;
using UnityEngine;

namespace UniRx.Triggers
{
    internal sealed class ObservableEnableTrigger : MonoBehaviour
    {
        [NonSerialized] private System.Reactive.Subjects.Subject<Unit> _onDisable;

        public static ObservableEnableTrigger Of(GameObject gameObject)
        {
            var trigger = gameObject.GetComponent<ObservableEnableTrigger>();
            return trigger != null ? trigger : gameObject.AddComponent<ObservableEnableTrigger>();
        }

        public IObservable<Unit> OnDisableAsObservable()
        {
            if (_onDisable == null)
            {
                _onDisable = new System.Reactive.Subjects.Subject<Unit>();
            }

            return _onDisable;
        }

        private void OnDisable()
        {
            if (_onDisable != null)
            {
                Operators.Dispatch.Push(_onDisable, Unit.Default);
            }
        }
    }

    internal sealed class ObservableDestroyTrigger : MonoBehaviour
    {
        [NonSerialized] private bool _destroyed;
        [NonSerialized] private System.Reactive.Disposables.CompositeDisposable _disposables;
        [NonSerialized] private System.Reactive.Subjects.Subject<Unit> _onDestroy;

        public static ObservableDestroyTrigger Of(GameObject gameObject)
        {
            var trigger = gameObject.GetComponent<ObservableDestroyTrigger>();
            return trigger != null ? trigger : gameObject.AddComponent<ObservableDestroyTrigger>();
        }

        public void AddDisposableOnDestroy(IDisposable disposable)
        {
            if (_destroyed)
            {
                disposable.Dispose();
                return;
            }

            if (_disposables == null)
            {
                _disposables = new System.Reactive.Disposables.CompositeDisposable();
            }

            _disposables.Add(disposable);
        }

        /// <summary>
        /// Asked for after the object is destroyed, this gives a stream that never fires; UniRx
        /// returns one that fires at once.
        /// </summary>
        public IObservable<Unit> OnDestroyAsObservable()
        {
            if (_onDestroy == null)
            {
                _onDestroy = new System.Reactive.Subjects.Subject<Unit>();
            }

            return _onDestroy;
        }

        private void OnDestroy()
        {
            _destroyed = true;
            if (_disposables != null)
            {
                _disposables.Dispose();
            }

            if (_onDestroy != null)
            {
                // Only OnNext is sent; UniRx also completes the stream on destruction.
                Operators.Dispatch.Push(_onDestroy, Unit.Default);
            }
        }
    }
}
