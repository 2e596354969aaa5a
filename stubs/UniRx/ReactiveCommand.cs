// Replacement for UniRx handing on to System.Reactive: ReactiveCommand (executions allowed while its source last said true) and ToReactiveCommand.
using System;
using UniRx.Operators;

namespace UniRx
{
    public class ReactiveCommand : IObservable<Unit>
    {
        private readonly ReactiveProperty<bool> _canExecute = new ReactiveProperty<bool>(true);
        private readonly System.Reactive.Subjects.Subject<Unit> _trigger = new System.Reactive.Subjects.Subject<Unit>();

        internal ReactiveCommand(IObservable<bool> canExecuteSource)
        {
            canExecuteSource.Subscribe(x => _canExecute.Value = x);
        }

        internal ReactiveProperty<bool> CanExecute
        {
            get { return _canExecute; }
        }

        /// <summary>
        /// Returns nothing here; in UniRx, Execute returns whether the command could execute.
        /// </summary>
        internal void Execute()
        {
            if (_canExecute.Value)
            {
                Dispatch.Push(_trigger, Unit.Default);
            }
        }

        public IDisposable Subscribe(IObserver<Unit> observer)
        {
            return _trigger.Subscribe(observer);
        }
    }

    public static class ReactiveCommandExtensions
    {
        public static ReactiveCommand ToReactiveCommand(this IObservable<bool> canExecuteSource)
        {
            return new ReactiveCommand(canExecuteSource);
        }
    }
}
