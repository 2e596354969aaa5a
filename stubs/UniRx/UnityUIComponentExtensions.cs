// Replacement for UniRx: streams bound to UnityEngine.UI components (Text, Button).
using System;
using UnityEngine.UI;

namespace UniRx
{
    public static class UnityUIComponentExtensions
    {
        public static IDisposable SubscribeToText(this IObservable<string> source, Text text)
        {
            return source.Subscribe(x => text.text = x);
        }

        // The button is interactable while the command can execute; a click executes it.
        public static IDisposable BindTo(this ReactiveCommand command, Button button)
        {
            var interactable = command.CanExecute.Subscribe(x => button.interactable = x);
            var listening = new System.Reactive.Disposables.BooleanDisposable();
            // The listener stays on the button after disposal and only stops executing the
            // command; UniRx's binding removes its click subscription.
            button.onClick.AddListener(() =>
            {
                if (!listening.IsDisposed)
                {
                    command.Execute();
                }
            });
            return System.Reactive.Disposables.StableCompositeDisposable.Create(interactable, listening);
        }

        public static IDisposable BindToButtonOnClick(this IObservable<bool> canExecuteSource, Button button,
            Action<Unit> onClick)
        {
            var command = canExecuteSource.ToReactiveCommand();
            var binding = command.BindTo(button);
            var clicks = command.Subscribe(onClick);
            return System.Reactive.Disposables.StableCompositeDisposable.Create(binding, clicks);
        }
    }
}
