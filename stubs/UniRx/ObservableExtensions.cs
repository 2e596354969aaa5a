// Replacement for UniRx: Subscribe with an action.
using System;
using UniRx.Operators;

namespace UniRx
{
    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
        {
            return Dispatch.Subscribe(source, new SubscribeObserver<T>(onNext));
        }
    }
}
