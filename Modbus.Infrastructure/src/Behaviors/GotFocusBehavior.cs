/*
 * Runs a bound command whenever a control receives focus. Setting the attached command makes a
 * shared observer attach or detach a single GotFocus handler. That handler reads the current
 * command when the event fires and executes it with a null parameter.
 */
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Reactive;
using Avalonia.Interactivity;

namespace Modbus.Infrastructure.Presentation.Behaviors
{
    public static class GotFocusBehavior
    {
        public static readonly AttachedProperty<ICommand?> GotFocusCommandProperty =
            AvaloniaProperty.RegisterAttached<Control, ICommand?>(
                "GotFocusCommand",
                typeof(GotFocusBehavior),
                defaultValue: null);

        static GotFocusBehavior()
        {
            GotFocusCommandProperty.Changed.Subscribe(new GotFocusCommandObserver());
        }

        private class GotFocusCommandObserver : System.IObserver<AvaloniaPropertyChangedEventArgs<ICommand?>>
        {
            public void OnNext(AvaloniaPropertyChangedEventArgs<ICommand?> e)
            {
                if (e.Sender is Control control)
                {
                    // Removing first prevents duplicate handlers when a non-null command is set
                    // repeatedly; setting null leaves the control detached.
                    control.GotFocus -= GotFocusBehavior.Control_GotFocus;
                    if (e.NewValue.GetValueOrDefault() != null)
                    {
                        control.GotFocus += GotFocusBehavior.Control_GotFocus;
                    }
                }
            }

            public void OnError(System.Exception error) { }
            public void OnCompleted() { }
        }

        private static void Control_GotFocus(object? sender, RoutedEventArgs e)
        {
            // GotFocus bubbles, so focus moving into a child of the control also arrives here,
            // with the control as sender.
            if (sender is Control control)
            {
                // The command is looked up on every event, so one non-null command can replace
                // another without resubscribing; it runs only when CanExecute(null) is true.
                var command = GetGotFocusCommand(control);
                if (command != null && command.CanExecute(null))
                {
                    command.Execute(null);
                }
            }
        }

        public static void SetGotFocusCommand(Control element, ICommand? value)
        {
            element.SetValue(GotFocusCommandProperty, value);
        }

        public static ICommand? GetGotFocusCommand(Control element)
        {
            return element.GetValue(GotFocusCommandProperty);
        }
    }
}
