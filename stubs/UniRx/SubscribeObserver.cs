// Replacement for UniRx: the observer behind Subscribe(Action<T>); a handler's exception reaches the pusher and the subscription stays, as in UniRx.
using System;
using System.Runtime.ExceptionServices;

namespace UniRx.Operators
{
    internal sealed class SubscribeObserver<T> : IObserver<T>
    {
        private readonly Action<T> _onNext;

        public SubscribeObserver(Action<T> onNext)
        {
            _onNext = onNext;
        }

        public void OnNext(T value)
        {
            try
            {
                _onNext(value);
            }
            catch (Exception e)
            {
                Dispatch.Keep(e);
            }
        }

        public void OnError(Exception error)
        {
            Dispatch.Keep(error);
        }

        public void OnCompleted()
        {
        }
    }

    // Every push from a UniRx source runs inside Dispatch: a handler's exception is kept while the push goes on
    // through System.Reactive, and thrown again here, to the pusher, once the push returns.
    internal static class Dispatch
    {
        [ThreadStatic] private static int _depth;
        [ThreadStatic] private static Exception _caught;

        public static void Keep(Exception e)
        {
            if (_depth == 0)
            {
                ExceptionDispatchInfo.Capture(e).Throw();
            }

            if (_caught == null)
            {
                _caught = e;
            }
        }

        public static void Push<T>(IObserver<T> observer, T value)
        {
            var outer = Enter();
            try
            {
                observer.OnNext(value);
            }
            finally
            {
                Exit(outer);
            }
        }

        public static IDisposable Subscribe<T>(IObservable<T> source, IObserver<T> observer)
        {
            var outer = Enter();
            try
            {
                return source.Subscribe(observer);
            }
            finally
            {
                Exit(outer);
            }
        }

        private static Exception Enter()
        {
            var outer = _caught;
            _caught = null;
            _depth++;
            return outer;
        }

        private static void Exit(Exception outer)
        {
            var caught = _caught;
            _caught = outer;
            _depth--;
            if (caught != null)
            {
                ExceptionDispatchInfo.Capture(caught).Throw();
            }
        }
    }
}
