/*
 * Backs a comment box whose markup binds an inner text box to the Text and Watermark properties
 * declared here. It also drives the corner grip that resizes the box. Pressing the grip records
 * the pointer position and current height and captures the pointer. Each move then sets Height
 * from the vertical offset, and release ends the drag. On load it searches the scroll viewer's
 * visual tree so that dragging the scrollbar thumb focuses the text box.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.VisualTree;
using System;
using System.Linq;

namespace Modbus.Infrastructure.Presentation.Controls
{
    public partial class CommentTextBox : UserControl
    {
        /// <summary>
        /// Defaults to OneWay, so an outer binding gets edits back only if it asks for TwoWay; the
        /// inner text box writes here through its own TwoWay binding.
        /// </summary>
        public static readonly StyledProperty<string> TextProperty =
            AvaloniaProperty.Register<CommentTextBox, string>(
                "Text", string.Empty, defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

        public static readonly StyledProperty<string?> WatermarkProperty =
            AvaloniaProperty.Register<CommentTextBox, string?>(
                "Watermark", defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

        /// <summary>
        /// Drag state shared by the three grip handlers: set on press, read on move, cleared on
        /// release.
        /// </summary>
        private bool _isResizing;
        private Point _startPoint;
        private double _startHeight;

        public string Text { get => this.GetValue(TextProperty); set => this.SetValue(TextProperty, value); }

        public string? Watermark { get => this.GetValue(WatermarkProperty); set => this.SetValue(WatermarkProperty, value); }

        public CommentTextBox()
        {
            InitializeComponent();
        }

        private void ControlLoaded(object sender, RoutedEventArgs e)
        {
            // Focus the TextBox when a drag on the vertical scrollbar thumb starts.
            var scrollViewer = PART_ScrollViewer.GetVisualChildren().FirstOrDefault();
            // The visual tree is built only once templates are applied, hence the Loaded handler;
            // if any piece is missing, no handler is attached.
            var scrollBars = scrollViewer?.GetVisualChildren();
            var verticalScrollBar = scrollBars?.OfType<ScrollBar>()
                .FirstOrDefault(sb => sb.Orientation == Avalonia.Layout.Orientation.Vertical);

            var thumb = verticalScrollBar?.FindDescendantOfType<Thumb>();
            if (thumb != null)
            {
                thumb.DragStarted += (_, _) => PART_TextBox.Focus();
            }
        }

        private void ResizeHandle_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            if (sender is not IInputElement element)
                return;

            _isResizing = true;
            // Measured against this control, the same frame the move handler uses.
            _startPoint = e.GetPosition(this);
            _startHeight = Bounds.Height;
            // Capture keeps move and release events coming to the grip after the pointer leaves
            // its 10-pixel area.
            e.Pointer.Capture(element);
        }

        private void ResizeHandle_PointerReleased(object? sender, PointerReleasedEventArgs e)
        {
            _isResizing = false;
            e.Pointer.Capture(null);
        }

        private void ResizeHandle_PointerMoved(object? sender, PointerEventArgs e)
        {
            if (!_isResizing)
                return;

            var currentPoint = e.GetPosition(this);
            double yDelta = currentPoint.Y - _startPoint.Y;
            // Example: start height 100 and a 70-pixel upward drag give 30, which is clamped to
            // the MinHeight of 48.
            Height = Math.Max(MinHeight, _startHeight + yDelta);
        }
    }
}
