/*
 * Runs a bound command when a pointer button is released over a control. Setting the attached
 * command makes a shared observer attach or detach a single PointerReleased handler. That handler
 * reads the current command when the event fires and executes it with a null parameter.
 */
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Reactive;
using Avalonia.Interactivity;

namespace Modbus.Infrastructure.Presentation.Behaviors
{
    public static class PointerReleasedBehavior
    {
        public static readonly AttachedProperty<ICommand?> PointerReleasedCommandProperty =
            AvaloniaProperty.RegisterAttached<Control, ICommand?>(
                "PointerReleasedCommand",
                typeof(PointerReleasedBehavior),
                defaultValue: null);

        static PointerReleasedBehavior()
        {
            PointerReleasedCommandProperty.Changed.Subscribe(new PointerReleasedCommandObserver());
        }

        private class PointerReleasedCommandObserver : System.IObserver<AvaloniaPropertyChangedEventArgs<ICommand?>>
        {
            public void OnNext(AvaloniaPropertyChangedEventArgs<ICommand?> e)
            {
                if (e.Sender is Control control)
                {
                    // Removing first prevents duplicate handlers when a non-null command is set
                    // repeatedly; setting null leaves the control detached.
                    control.PointerReleased -= PointerReleasedBehavior.Control_PointerReleased;
                    if (e.NewValue.GetValueOrDefault() != null)
                    {
                        control.PointerReleased += PointerReleasedBehavior.Control_PointerReleased;
                    }
                }
            }

            public void OnError(System.Exception error) { }
            public void OnCompleted() { }
        }

        /// <summary>
        /// The handler takes the base RoutedEventArgs, so the button and position of the release
        /// are not examined: any button triggers the command, and none of that information reaches
        /// it.
        /// </summary>
        private static void Control_PointerReleased(object? sender, RoutedEventArgs e)
        {
            if (sender is Control control)
            {
                // The command is looked up on every event and runs only when CanExecute(null) is
                // true.
                var command = GetPointerReleasedCommand(control);
                if (command != null && command.CanExecute(null))
                {
                    command.Execute(null);
                }
            }
        }

        public static void SetPointerReleasedCommand(Control element, ICommand? value)
        {
            element.SetValue(PointerReleasedCommandProperty, value);
        }

        public static ICommand? GetPointerReleasedCommand(Control element)
        {
            return element.GetValue(PointerReleasedCommandProperty);
        }
    }
}
