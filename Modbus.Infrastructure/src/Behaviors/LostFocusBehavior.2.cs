/*
 * Runs a bound command whenever a control loses focus. Setting the attached command makes a shared
 * observer attach or detach a single LostFocus handler. That handler reads the current command
 * when the event fires and executes it with a null parameter.
 */
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Reactive;
using Avalonia.Interactivity;

namespace Modbus.Infrastructure.Presentation.Behaviors
{
    public static class LostFocusBehavior
    {
        public static readonly AttachedProperty<ICommand?> LostFocusCommandProperty =
            AvaloniaProperty.RegisterAttached<Control, ICommand?>(
                "LostFocusCommand",
                typeof(LostFocusBehavior),
                defaultValue: null);

        static LostFocusBehavior()
        {
            LostFocusCommandProperty.Changed.Subscribe(new LostFocusCommandObserver());
        }

        private class LostFocusCommandObserver : System.IObserver<AvaloniaPropertyChangedEventArgs<ICommand?>>
        {
            public void OnNext(AvaloniaPropertyChangedEventArgs<ICommand?> e)
            {
                if (e.Sender is Control control)
                {
                    // Removing first prevents duplicate handlers when a non-null command is set
                    // repeatedly; setting null leaves the control detached.
                    control.LostFocus -= LostFocusBehavior.Control_LostFocus;
                    if (e.NewValue.GetValueOrDefault() != null)
                    {
                        control.LostFocus += LostFocusBehavior.Control_LostFocus;
                    }
                }
            }

            public void OnError(System.Exception error) { }
            public void OnCompleted() { }
        }

        private static void Control_LostFocus(object? sender, RoutedEventArgs e)
        {
            // LostFocus bubbles, so focus leaving a child of the control also arrives here, with
            // the control as sender.
            if (sender is Control control)
            {
                // The command is looked up on every event, so one non-null command can replace
                // another without resubscribing; it runs only when CanExecute(null) is true.
                var command = GetLostFocusCommand(control);
                if (command != null && command.CanExecute(null))
                {
                    command.Execute(null);
                }
            }
        }

        public static void SetLostFocusCommand(Control element, ICommand? value)
        {
            element.SetValue(LostFocusCommandProperty, value);
        }

        public static ICommand? GetLostFocusCommand(Control element)
        {
            return element.GetValue(LostFocusCommandProperty);
        }
    }
}
