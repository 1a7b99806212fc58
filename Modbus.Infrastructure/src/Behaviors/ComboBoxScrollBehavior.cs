/*
 * Stops the mouse wheel from changing the selection of a closed ComboBox and passes the wheel on
 * to the nearest enclosing scroll content presenter, so the surrounding view still scrolls.
 * Setting the attached property makes the static observer add or remove a tunnelling wheel
 * handler. That handler swallows the original event, finds the presenter by climbing the tree, and
 * raises a copy of the event on it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using Avalonia.LogicalTree;
using System.Collections.Generic;

namespace Modbus.Infrastructure.Presentation.Behaviors
{
    public static class ComboBoxScrollBehavior
    {
        /// <summary>
        /// Attached flag, false by default; only a true value installs the wheel handler.
        /// </summary>
        public static readonly AttachedProperty<bool> DisableWheelSelectionProperty =
            AvaloniaProperty.RegisterAttached<ComboBox, bool>(
                "DisableWheelSelection",
                typeof(ComboBoxScrollBehavior),
                false);

        static ComboBoxScrollBehavior()
        {
            DisableWheelSelectionProperty.Changed.Subscribe(new DisableWheelObserver());
        }

        public static void SetDisableWheelSelection(ComboBox element, bool value)
        {
            element.SetValue(DisableWheelSelectionProperty, value);
        }

        public static bool GetDisableWheelSelection(ComboBox element)
        {
            return element.GetValue(DisableWheelSelectionProperty);
        }

        // Finds the nearest ScrollViewer's inner content presenter by walking both the visual tree and logical tree.
        private static ScrollContentPresenter FindScrollTarget(Visual start)
        {
            // The walk starts at the parent, so the ComboBox is never its own target, and a null
            // start yields null.
            var current = start?.GetVisualParent();
            var visited = new HashSet<Visual>();

            while (current != null)
            {
                if (!visited.Add(current)) break; // prevent cycles
                if (current is ScrollContentPresenter scp)
                    return scp;

                var visualParent = current.GetVisualParent();
                if (visualParent != null)
                {
                    current = visualParent;
                    continue;
                }

                // Try logical parent hop
                if (current is ILogical logical && logical.LogicalParent is Visual logParent)
                {
                    current = logParent;
                    continue;
                }

                break;
            }
            return null;
        }

        [System.ThreadStatic]
        private static bool _isForwarding;

        private static void OnWheelChanged(object sender, PointerWheelEventArgs e)
        {
            if (sender is not ComboBox comboBox) return;

            // Only intercept when the dropdown is closed
            if (comboBox.IsDropDownOpen) return;

            // Mark handled to prevent ComboBox from changing SelectedItem
            bool previouslyHandled = e.Handled;
            // Handled is set before any of the early exits, so the ComboBox's own wheel handling
            // is skipped even when nothing is forwarded.
            e.Handled = true;

            // Because of handledEventsToo this handler also sees events already handled upstream;
            // those are not forwarded, and neither is a wheel step with no vertical component.
            if (previouslyHandled || e.Delta.Y == 0) return;

            var scp = FindScrollTarget(comboBox);
            if (scp == null) return;

            var rootVisual = scp.GetVisualRoot() as Visual;
            if (rootVisual == null) return;

            // The copy targets the presenter and is positioned relative to the top-level root. It
            // keeps the original pointer, timestamp, properties, modifiers and delta, and Handled
            // is reset so the presenter's handlers act on it.
            var forwarded = new PointerWheelEventArgs(
                scp,
                e.Pointer,
                rootVisual,
                e.GetPosition(rootVisual),
                e.Timestamp,
                e.Properties,
                e.KeyModifiers,
                e.Delta
            ) {
                RoutedEvent = InputElement.PointerWheelChangedEvent,
                Handled = false
            };

            // The flag is true only while the synchronous RaiseEvent runs, and the finally block
            // resets it even if a handler throws; being thread-static, each thread has its own
            // copy.
            _isForwarding = true;
            try
            {
                scp.RaiseEvent(forwarded);
            }
            finally
            {
                _isForwarding = false;
            }
        }

        private class DisableWheelObserver : System.IObserver<AvaloniaPropertyChangedEventArgs<bool>>
        {
            public void OnNext(AvaloniaPropertyChangedEventArgs<bool> e)
            {
                if (e.Sender is not ComboBox comboBox) return;
                // Removing first means that setting true twice still leaves one handler, and
                // setting false leaves none.
                comboBox.RemoveHandler(InputElement.PointerWheelChangedEvent, OnWheelChanged);
                if (e.NewValue.GetValueOrDefault())
                {
                    // Tunnel routing with handledEventsToo runs this handler before the wheel
                    // reaches the ComboBox's inner parts, even when an outer element already
                    // marked the event handled.
                    comboBox.AddHandler(InputElement.PointerWheelChangedEvent, OnWheelChanged, RoutingStrategies.Tunnel, handledEventsToo: true);
                }
            }

            public void OnError(System.Exception error) { }
            public void OnCompleted() { }
        }
    }
}
