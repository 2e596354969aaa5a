// Replacement for UniRx handing on to System.Reactive: the stream operators the game uses.
using System;
using UniRx.Triggers;
using UnityEngine;
using RxObservable = System.Reactive.Linq.Observable;

namespace UniRx
{
    public delegate TR CombineLatestFunc<T1, T2, T3, TR>(T1 arg1, T2 arg2, T3 arg3);

    public static class Observable
    {
        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate)
        {
            return RxObservable.Where(source, predicate);
        }

        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector)
        {
            return RxObservable.Select(source, selector);
        }

        public static IObservable<TResult> CombineLatest<TLeft, TRight, TResult>(this IObservable<TLeft> left,
            IObservable<TRight> right, Func<TLeft, TRight, TResult> selector)
        {
            return RxObservable.CombineLatest(left, right, selector);
        }

        public static IObservable<TR> CombineLatest<T1, T2, T3, TR>(this IObservable<T1> source1,
            IObservable<T2> source2, IObservable<T3> source3, CombineLatestFunc<T1, T2, T3, TR> resultSelector)
        {
            return RxObservable.CombineLatest(source1, source2, source3, (a, b, c) => resultSelector(a, b, c));
        }

        // Ends the stream when the component's object is disabled (or destroyed, which disables it first).
        public static IObservable<T> TakeUntilDisable<T>(this IObservable<T> source, Component target)
        {
            if (target == null)
            {
                return RxObservable.Empty<T>();
            }

            return RxObservable.TakeUntil(source, ObservableEnableTrigger.Of(target.gameObject).OnDisableAsObservable());
        }

        // Ends the stream when the component's object is destroyed.
        public static IObservable<T> TakeUntilDestroy<T>(this IObservable<T> source, Component target)
        {
            if (target == null)
            {
                return RxObservable.Empty<T>();
            }

            return RxObservable.TakeUntil(source, ObservableDestroyTrigger.Of(target.gameObject).OnDestroyAsObservable());
        }
    }
}
