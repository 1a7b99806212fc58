/*
 * Lets a caller vet a ComboBox selection asynchronously. While a handler is attached, the text of
 * each new selection is passed to it, and the returned string becomes the selection; an empty or
 * null result restores the item just chosen. Setting the handler wires SelectionChanged and
 * Unloaded. Unloading unwires both and clears the handler, so a reloaded ComboBox needs the
 * handler set again.
 */
using Avalonia;
using Avalonia.Controls;
using System;
using System.Threading.Tasks;

namespace Modbus.Infrastructure.Presentation.Behaviors
{
    public static class ComboBoxSelectionChangedBehavior
    {
        public static readonly AttachedProperty<Func<string, Task<string>>> AsyncHandlerProperty =
            AvaloniaProperty.RegisterAttached<ComboBox, Func<string, Task<string>>>(
                "AsyncHandler",
                typeof(ComboBoxSelectionChangedBehavior),
                defaultValue: null);

        static ComboBoxSelectionChangedBehavior()
        {
            AsyncHandlerProperty.Changed.Subscribe(new Avalonia.Reactive.AnonymousObserver<AvaloniaPropertyChangedEventArgs<Func<string, Task<string>>>>(OnAsyncHandlerChanged));
        }

        private static void OnAsyncHandlerChanged(AvaloniaPropertyChangedEventArgs<Func<string, Task<string>>> e)
        {
            if (e.Sender is not ComboBox comboBox) return;
            comboBox.SelectionChanged -= ComboBox_SelectionChanged;
            comboBox.Unloaded -= OnComboBoxUnloaded;
            // Unsubscribing before subscribing keeps one subscription per ComboBox however often
            // the handler is set; a null value only detaches.
            if (e.NewValue.GetValueOrDefault() != null)
            {
                comboBox.SelectionChanged += ComboBox_SelectionChanged;
                comboBox.Unloaded += OnComboBoxUnloaded;
            }
        }
        private static void OnComboBoxUnloaded(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (sender is ComboBox comboBox)
            {
                comboBox.SelectionChanged -= ComboBox_SelectionChanged;
                comboBox.Unloaded -= OnComboBoxUnloaded;
                // Clearing the property raises its change notification with a null value, which
                // runs OnAsyncHandlerChanged and detaches both events a second time without
                // effect.
                comboBox.ClearValue(AsyncHandlerProperty);
            }
        }

        private static async void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (sender is not ComboBox comboBox || e.AddedItems.Count == 0) return;

                var handler = GetAsyncHandler(comboBox);
                if (handler == null) return;

                // Only the first added item is checked; a null item is passed to the handler as an
                // empty string.
                var addedItem = e.AddedItems[0]?.ToString() ?? string.Empty;
                var result = await handler(addedItem);
                if (!comboBox.IsLoaded) return; // The combobox may have been unloaded during the async call
                // Example: for the item "Int16", a handler returning "Float" selects "Float". One
                // returning null or "" re-assigns the item object that was just added.
                if (!string.IsNullOrEmpty(result))
                {
                    comboBox.SelectedItem = result;
                }
                else
                {
                    comboBox.SelectedItem = e.AddedItems[0];
                }
            }
            catch (System.Exception) 
            { 
                // Safely ignore if pops after unload
            }
        }

        public static void SetAsyncHandler(ComboBox element, Func<string, Task<string>> value)
        {
            element.SetValue(AsyncHandlerProperty, value);
        }

        public static Func<string, Task<string>> GetAsyncHandler(ComboBox element)
        {
            return element.GetValue(AsyncHandlerProperty);
        }
    }
}
