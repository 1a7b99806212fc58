/*
 * Calls a load-more command when a ScrollViewer is scrolled close to the end of its content. Only
 * setting LoadMoreCommand wires the ScrollChanged handler. ScrollThreshold is read fresh on each
 * scroll change, as the fraction of the content height that must lie above the bottom of the
 * viewport.
 */
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Reactive;
using Avalonia.Input;

namespace Modbus.Infrastructure.Presentation.Behaviors
{
    public static class ScrollViewerLoadMoreBehavior
    {
        public static readonly AttachedProperty<ICommand?> LoadMoreCommandProperty =
            AvaloniaProperty.RegisterAttached<ScrollViewer, ICommand?>(
                "LoadMoreCommand",
                typeof(ScrollViewerLoadMoreBehavior),
                defaultValue: null);

        /// <summary>
        /// The default of 1.0 requires the viewport to reach the very bottom of the content.
        /// </summary>
        public static readonly AttachedProperty<double> ScrollThresholdProperty =
            AvaloniaProperty.RegisterAttached<ScrollViewer, double>(
                "ScrollThreshold",
                typeof(ScrollViewerLoadMoreBehavior),
                defaultValue: 1.0);

        static ScrollViewerLoadMoreBehavior()
        {
            LoadMoreCommandProperty.Changed.Subscribe(new LoadMoreCommandObserver());
        }

        private class LoadMoreCommandObserver : System.IObserver<AvaloniaPropertyChangedEventArgs<ICommand?>>
        {
            public void OnNext(AvaloniaPropertyChangedEventArgs<ICommand?> e)
            {
                if (e.Sender is ScrollViewer scrollViewer)
                {
                    // Removing first keeps one handler per ScrollViewer; setting the command to
                    // null detaches it.
                    scrollViewer.ScrollChanged -= ScrollViewerLoadMoreBehavior.ScrollViewer_ScrollChanged;
                    if (e.NewValue.GetValueOrDefault() != null)
                    {
                        scrollViewer.ScrollChanged += ScrollViewerLoadMoreBehavior.ScrollViewer_ScrollChanged;
                    }
                }
            }

            public void OnError(System.Exception error) { }
            public void OnCompleted() { }
        }

        private static void ScrollViewer_ScrollChanged(object? sender, ScrollChangedEventArgs e)
        {
            if (sender is not ScrollViewer scrollViewer) return;
            var command = GetLoadMoreCommand(scrollViewer);
            if (command == null) return;

            var threshold = GetScrollThreshold(scrollViewer);
            
            // Requiring a positive Extent.Height avoids dividing by zero before any content has
            // been measured.
            if (command.CanExecute(null) && scrollViewer.Extent.Height > 0)
            {
                // Example: extent 1000, viewport 200 and offset 700 give 0.9, which is enough for
                // a threshold of 0.9 but not for 1.0, which needs offset 800. When the content is
                // shorter than the viewport the ratio exceeds 1, so any scroll change fires the
                // command.
                if ((scrollViewer.Offset.Y + scrollViewer.Viewport.Height) / scrollViewer.Extent.Height >= threshold)
                {
                    // ScrollChanged can fire many times while near the end, and the command runs
                    // each time unless its CanExecute has turned false.
                    command.Execute(null);
                }
            }
        }

        public static void SetLoadMoreCommand(ScrollViewer element, ICommand? value)
        {
            element.SetValue(LoadMoreCommandProperty, value);
        }

        public static ICommand? GetLoadMoreCommand(ScrollViewer element)
        {
            return element.GetValue(LoadMoreCommandProperty);
        }

        public static void SetScrollThreshold(ScrollViewer element, double value)
        {
            element.SetValue(ScrollThresholdProperty, value);
        }

        public static double GetScrollThreshold(ScrollViewer element)
        {
            return element.GetValue(ScrollThresholdProperty);
        }
    }
}
