// Replacement for UniRx handing on to System.Reactive: ReactiveProperty, a value that tells subscribers the current value, then each different new one.
using System;
using System.Collections.Generic;
using UniRx.Operators;
using UnityEngine;

namespace UniRx
{
    [Serializable]
    public class ReactiveProperty<T> : IObservable<T>
    {
        [SerializeField] private T value;
        [NonSerialized] private bool _noValue;
        [NonSerialized] private System.Reactive.Subjects.Subject<T> _changes;

        public ReactiveProperty(T initialValue)
        {
            value = initialValue;
        }

        // The property of ToReactiveProperty(): it has no value until the source gives one.
        internal static ReactiveProperty<T> WithoutValue()
        {
            return new ReactiveProperty<T>(default(T)) { _noValue = true };
        }

        public T Value
        {
            get { return value; }
            set
            {
                if (!_noValue && EqualityComparer<T>.Default.Equals(this.value, value))
                {
                    return;
                }

                _noValue = false;
                this.value = value;
                Dispatch.Push(Changes, value);
            }
        }

        private System.Reactive.Subjects.Subject<T> Changes
        {
            get
            {
                if (_changes == null)
                {
                    _changes = new System.Reactive.Subjects.Subject<T>();
                }

                return _changes;
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (!_noValue)
            {
                observer.OnNext(value);
            }

            return Changes.Subscribe(observer);
        }
    }

    [Serializable]
    public class BoolReactiveProperty : ReactiveProperty<bool>
    {
        public BoolReactiveProperty() : base(false)
        {
        }

        public BoolReactiveProperty(bool initialValue) : base(initialValue)
        {
        }
    }

    [Serializable]
    public class LongReactiveProperty : ReactiveProperty<long>
    {
        public LongReactiveProperty() : base(0L)
        {
        }
    }

    public static class ReactivePropertyExtensions
    {
        public static ReactiveProperty<T> ToReactiveProperty<T>(this IObservable<T> source)
        {
            var property = ReactiveProperty<T>.WithoutValue();
            // The returned subscription is dropped, so the property follows the source for as long
            // as the source pushes. UniRx instead keeps that subscription inside the property and
            // ends it when the property is disposed, which this stub cannot be.
            source.Subscribe(x => property.Value = x);
            return property;
        }
    }
}
