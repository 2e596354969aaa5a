// Replacement for UniRx handing on to System.Reactive: Subject and BehaviorSubject.
using System;
using UniRx.Operators;

namespace UniRx
{
    /// <summary>
    /// Only OnNext can be pushed here; UniRx's Subject also takes OnError and OnCompleted.
    /// </summary>
    public class Subject<T> : IObservable<T>
    {
        private readonly System.Reactive.Subjects.Subject<T> _subject = new System.Reactive.Subjects.Subject<T>();

        public void OnNext(T value)
        {
            Dispatch.Push(_subject, value);
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            return _subject.Subscribe(observer);
        }
    }

    public class BehaviorSubject<T> : IObservable<T>
    {
        private readonly System.Reactive.Subjects.BehaviorSubject<T> _subject;

        public BehaviorSubject(T defaultValue)
        {
            _subject = new System.Reactive.Subjects.BehaviorSubject<T>(defaultValue);
        }

        public void OnNext(T value)
        {
            Dispatch.Push(_subject, value);
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            return _subject.Subscribe(observer);
        }
    }
}
