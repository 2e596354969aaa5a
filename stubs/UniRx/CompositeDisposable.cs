// Replacement for UniRx handing on to System.Reactive: CompositeDisposable and AddTo.
using System;
using UniRx.Triggers;
using UnityEngine;

namespace UniRx
{
    public class CompositeDisposable
    {
        private readonly System.Reactive.Disposables.CompositeDisposable _disposables =
            new System.Reactive.Disposables.CompositeDisposable();

        internal void Add(IDisposable item)
        {
            _disposables.Add(item);
        }

        // Disposes every item and forgets them; the container stays usable.
        public void Clear()
        {
            _disposables.Clear();
        }
    }

    public static class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, CompositeDisposable container) where T : IDisposable
        {
            container.Add(disposable);
            return disposable;
        }

        // Disposes when the component's object is destroyed (at once if it already is).
        public static T AddTo<T>(this T disposable, Component gameObjectComponent) where T : IDisposable
        {
            if (gameObjectComponent == null)
            {
                disposable.Dispose();
                return disposable;
            }

            ObservableDestroyTrigger.Of(gameObjectComponent.gameObject).AddDisposableOnDestroy(disposable);
            return disposable;
        }
    }
}
