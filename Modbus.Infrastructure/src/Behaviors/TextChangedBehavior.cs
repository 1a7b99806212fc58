/*
 * Registers an attached property that holds an ICommand for any Control, and runs that command
 * with a null parameter each time a TextBox's text changes. The static constructor subscribes one
 * observer to the property's change stream, so setting or replacing the command on a TextBox
 * attaches the shared TextChanged handler. On each change the handler reads the current command
 * back from the sender. Controls other than TextBox keep the value but never run it.
 */
using Avalonia;
using Avalonia.Controls;
using System;
using System.Windows.Input;

namespace Modbus.Infrastructure.Presentation.Behaviors
{
    public static class TextChangedBehavior
    {
        public static readonly AttachedProperty<ICommand> TextChangedCommandProperty =
            AvaloniaProperty.RegisterAttached<Control, ICommand>("TextChangedCommand", typeof(TextChangedBehavior));

        static TextChangedBehavior()
        {
            // An explicit static constructor runs before any static member is first used, so this
            // subscription exists before the property can be set on any control.
            TextChangedCommandProperty.Changed.Subscribe(new TextChangedCommandObserver());
        }

        private class TextChangedCommandObserver : IObserver<AvaloniaPropertyChangedEventArgs<ICommand>>
        {
            public void OnNext(AvaloniaPropertyChangedEventArgs<ICommand> e)
            {
                if (e.Sender is TextBox textBox)
                {
                    // Удаляем предыдущий обработчик события, если он есть
                    textBox.TextChanged -= Control_TextChanged;

                    // Добавляем обработчик события, если есть новая команда
                    if (e.NewValue.GetValueOrDefault() != null)
                    {
                        textBox.TextChanged += Control_TextChanged;
                    }
                }
            }

            public void OnError(Exception error) { }

            public void OnCompleted() { }
        }

        /// <summary>
        /// One static handler serves every TextBox, so it reads the command from the sender instead
        /// of capturing it, and a replaced command takes effect on the next keystroke.
        /// </summary>
        private static void Control_TextChanged(object? sender, global::Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                // Получаем команду из привязки
                ICommand command = GetTextChangedCommand(textBox);
                // Выполняем команду
                if (command != null && command.CanExecute(null))
                {
                    command.Execute(null);
                }
            }
        }

        public static void SetTextChangedCommand(Control element, ICommand value)
        {
            element.SetValue(TextChangedCommandProperty, value);
        }

        public static ICommand GetTextChangedCommand(Control element)
        {
            return element.GetValue(TextChangedCommandProperty);
        }
    }
}
