/*
 * Code-behind for a panel where an outer ScrollViewer (modbusScrollViewer) holds header content
 * above a TreeDataGrid (tagGrid), whose own vertical bar is hidden and replaced by one external
 * viewScrollBar. The bar's value and maximum are the sums of both viewers' offsets and maxima.
 * Tunnelling wheel handlers decide which viewer moves first, and the bar's Scroll handler splits
 * one value back into two offsets. TagGrid_Loaded wires the inner viewer, the load-more command
 * and the wheel handlers, and TagGrid_Unloaded must undo them. The remaining handlers open
 * add/insert dialogs, delete tags on Delete, cancel cell edits on Escape and keep focus inside the
 * grid.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Threading;
using Modbus.Infrastructure.Presentation.Behaviors;
using Modbus.Infrastructure.Presentation.Presenters;
using Modbus.Infrastructure.Presentation.ViewModels;
using Modbus.Infrastructure.Presentation.Views.Dialogs;
using System.Collections.Generic;
using Avalonia.VisualTree;

namespace Modbus.Infrastructure.Presentation.Views
{
    /// <summary>
    /// A generic Modbus data viewer.
    /// </summary>
    public partial class ModbusSlaveView : UserControl
    {
        /// <summary>
        /// Inner viewer of tagGrid, set in TagGrid_Loaded; while null, the outer wheel handler and
        /// UpdateScrollBar do nothing.
        /// </summary>
        private ScrollViewer? _tagGridScrollViewer;
        /// <summary>
        /// Wheel handler registrations made on load; they are disposed and cleared on unload so a
        /// reload does not stack duplicate handlers.
        /// </summary>
        private readonly List<IDisposable> _disposables = [];

        public ModbusSlaveView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles mouse wheel events on the tagGrid.
        /// Updates the tagGrid header region while it's scrolled out of view.
        /// </summary>
        private void TagGridPointerWheelHandler(object? sender, PointerWheelEventArgs e)
        {
            // One wheel notch (Delta.Y of 1) equals 50 pixels; wheel-down gives a negative delta.
            const int carriageHeight = 50;
            var delta = e.Delta.Y * carriageHeight;

            // Y is how far tagGrid's top still sits below the outer viewer's top, i.e. how much
            // the outer viewer can still scroll before the grid reaches it; null leaves the event
            // to the grid's default scrolling.
            var pointOfModbusViewerScrollOffsetRelativeToTagGrid = tagGrid.TranslatePoint(new Point(0, 0), modbusScrollViewer);
            if (pointOfModbusViewerScrollOffsetRelativeToTagGrid == null)
            {
                return;
            }

            var amountOfModbusViewerScrollOffsetHiddenByTagGridHeader = pointOfModbusViewerScrollOffsetRelativeToTagGrid.Value.Y;

            // If the delta scrolls to unscroll more than the modbusScrollViewer has already scrolled, clamp the value to scrollOffset
            if (delta * -1 > amountOfModbusViewerScrollOffsetHiddenByTagGridHeader)
            {
                delta = amountOfModbusViewerScrollOffsetHiddenByTagGridHeader * -1;
            }

            // Only wheel-down is taken here; marking it handled keeps the inner grid from also
            // scrolling while the outer viewer moves.
            if (delta < 0)
            {
                modbusScrollViewer.Offset = modbusScrollViewer.Offset.WithY(modbusScrollViewer.Offset.Y - delta);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handles mouse wheel events on the modbusScrollViewer.
        /// Updates the header region of tagGrid if it's scrolled out of view.
        /// </summary>
        private void ScrollViewerPointerWheelHandler(object? sender, PointerWheelEventArgs e)
        {
            // As the ancestor, the outer viewer's tunnel handler runs before tagGrid's, so
            // wheel-up over the grid reaches this first.
            if (_tagGridScrollViewer == null)
            {
                return;
            }

            const int carriageHeight = 50;
            var delta = e.Delta.Y * carriageHeight;

            if (delta > 0)
            {
                if (_tagGridScrollViewer.Offset.Y != 0)
                {
                    // Wheel-up unscrolls the inner grid first, clamped at 0: offset 120 with delta
                    // 50 gives 70, offset 30 gives 0. Any unused remainder is not passed on to the
                    // outer viewer.
                    var newOffsetY = delta > _tagGridScrollViewer.Offset.Y ? 0 : _tagGridScrollViewer.Offset.Y - delta;
                    _tagGridScrollViewer.Offset = _tagGridScrollViewer.Offset.WithY(newOffsetY); ;
                    e.Handled = true;
                }
            }
        }

        #region Event Handlers
        /// <summary>
        /// Events handler for when the tagGrid loads
        /// </summary>
        private void TagGrid_Loaded(object? sender, RoutedEventArgs e)
        {
            // The grid's own bar is hidden because viewScrollBar stands in for it; ScrollChanged
            // keeps that bar in step.
            if (tagGrid.Scroll is ScrollViewer viewer)
            {
                _tagGridScrollViewer = viewer;
                _tagGridScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                _tagGridScrollViewer.ScrollChanged += Viewer_ScrollChanged;

                // The load-more command is attached only when DataContext is a presenter whose
                // Context is the view model.
                if ((tagGrid.DataContext as ModbusSlavePresenter)?.Context is ModbusSlaveViewModel viewModel)
                {
                    ScrollViewerLoadMoreBehavior.SetLoadMoreCommand(_tagGridScrollViewer, viewModel.LoadMoreCellsCommand);
                }

                UpdateScrollBar();
                viewScrollBar.IsVisible = true;
            }

            // Tunnel routing lets these handlers see wheel events before the controls' own
            // scrolling logic.
            _disposables.AddRange(
                [
                    tagGrid.AddDisposableHandler(PointerWheelChangedEvent, TagGridPointerWheelHandler, RoutingStrategies.Tunnel),
                    modbusScrollViewer.AddDisposableHandler(PointerWheelChangedEvent, ScrollViewerPointerWheelHandler, RoutingStrategies.Tunnel),
                ]
            );
        }

        private void TagGrid_Unloaded(object? sender, RoutedEventArgs e)
        {
            // Reverses the subscriptions from TagGrid_Loaded so the view does not stay attached to
            // the viewer.
            if (_tagGridScrollViewer != null)
            {
                _tagGridScrollViewer.ScrollChanged -= Viewer_ScrollChanged;
                ScrollViewerLoadMoreBehavior.SetLoadMoreCommand(_tagGridScrollViewer, null);
            }

            _disposables.ForEach(el => el.Dispose());
            _disposables.Clear();
        }

        private void ViewScrollBar_Scroll(object? sender, ScrollEventArgs e)
        {
            // The threshold is tagGrid's position in the outer content: its Y relative to this
            // view plus the outer offset. Without a common visual tree the outer offset alone is
            // used.
            var pointOfNestedScrollOffsetRelativeToRootElement = tagGrid.TranslatePoint(new Point(0, 0), this) ?? new Point(0, 0);
            var scrollMaximumHiddenByScrollViewer = pointOfNestedScrollOffsetRelativeToRootElement.Y + modbusScrollViewer.Offset.Y;

            // Up to the threshold the outer viewer follows the bar; beyond it the outer viewer is
            // pinned and the excess goes to the grid. Threshold 200: value 260 gives outer 200 and
            // inner 60; value 150 gives inner 0 and outer 150. Negative values are ignored.
            if (e.NewValue >= scrollMaximumHiddenByScrollViewer)
            {
                var scrolledDelta = e.NewValue - scrollMaximumHiddenByScrollViewer;

                if (scrolledDelta >= 0 && _tagGridScrollViewer != null)
                {
                    _tagGridScrollViewer.Offset = _tagGridScrollViewer.Offset.WithY(scrolledDelta);
                }

                if (modbusScrollViewer.Offset.Y != scrollMaximumHiddenByScrollViewer)
                {
                    modbusScrollViewer.Offset = modbusScrollViewer.Offset.WithY(scrollMaximumHiddenByScrollViewer);
                }
            }
            else if (e.NewValue < scrollMaximumHiddenByScrollViewer && e.NewValue >= 0)
            {
                if (_tagGridScrollViewer != null)
                {
                    if (_tagGridScrollViewer.Offset.Y > 0)
                    {
                        _tagGridScrollViewer.Offset = _tagGridScrollViewer.Offset.WithY(0);
                    }
                }
                modbusScrollViewer.Offset = modbusScrollViewer.Offset.WithY(e.NewValue);
            }
        }

        private void Viewer_ScrollChanged(object? sender, ScrollChangedEventArgs e)
        {
            UpdateScrollBar();
        }

        /// <summary>
        /// The viewport is this view's whole height. Called on load and on every inner
        /// ScrollChanged, so bar value = outer offset + inner offset.
        /// </summary>
        private void UpdateScrollBar()
        {
            if (_tagGridScrollViewer != null)
            {
                viewScrollBar.ViewportSize = Bounds.Height;
                viewScrollBar.Maximum = _tagGridScrollViewer.ScrollBarMaximum.Y + modbusScrollViewer.ScrollBarMaximum.Y;
                viewScrollBar.Value = modbusScrollViewer.Offset.Y + _tagGridScrollViewer.Offset.Y;
            }
        }

        private void OnDataGridKeyDown(object? sender, KeyEventArgs e)
        {
            // Handled only for Delete on a TreeDataGrid whose view model is found through
            // tagGrid's DataContext; other keys pass through.
            if (sender is TreeDataGrid dataGrid && e.Key == Key.Delete)
            {
                if ((tagGrid.DataContext as ModbusSlavePresenter)?.Context is ModbusSlaveViewModel modbusViewModel)
                {
                    modbusViewModel?.RegisterMap?.DeleteSelectedTags();
                    e.Handled = true;
                }
            }
        }

        //--------------------------- LOGIC FOR EDITABLE CELLS -------------------------------------
        private void Tag_EditableCell_TextBox_KeyDown(object? sender, KeyEventArgs e)
        {
            // Escape rolls back the row's pending edit via its RegisterTreeNode. The event is not
            // marked handled, so it keeps routing.
            if (e.Key == Key.Escape)
            {
                if (e.Source is TextBox textBox && textBox.DataContext is RegisterTreeNode tag)
                {
                    tag.CancelEdit();
                }
            }
        }

        /// <summary>
        /// Event handler that handles the click event of add tags button (+ Add Tags).
        /// </summary>
        /// <param name="sender"> The event sender.</param>
        /// <param name="e">The event data.</param>
        private async void AddTagsButton_Click(object? sender, RoutedEventArgs e)
        {
            // The dialog comes from the view model's factory. Nothing is shown unless the top
            // level is a Window, and only a true result adds tags; false or null is ignored.
            // TagCount must hold integer text here, since int.Parse throws otherwise.
            if(DataContext is ModbusSlavePresenter presenter && presenter.Context is ModbusSlaveViewModel modbusViewModel)
            {
                AddTagsDialogViewModel dialogViewModel = modbusViewModel.CreateAddTagsDialogViewModel();

                var dialogWindow = new AddTagsDialogView
                {
                    DataContext = dialogViewModel,
                    ShowInTaskbar = false,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };

                if(TopLevel.GetTopLevel(this) is not Window parentWindow)
                {
                    return;
                }

                var result = await dialogWindow.ShowDialog<bool?>(parentWindow);

                if (result.GetValueOrDefault())
                {
                    modbusViewModel.AddTags(dialogViewModel.FirstAddress, dialogViewModel.SelectedDataType, int.Parse(dialogViewModel.TagCount));
                }
            }
        }

        /// <summary>
        /// Event handler that handles the size changed event of modbusScrollViewer.
        /// Makes the guardTimerSeparator fill up the rest of the visible Width.
        /// Also sets the tagGrid MaxHeight to the modbusScrollViewer's height (container height);
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void ModbusScrollViewer_SizeChanged(object? sender, SizeChangedEventArgs e)
        {
            var helpIconPosition = guardTimerHelpIcon.TranslatePoint(new Point(0, 0), modbusScrollViewer);
            if (helpIconPosition != null)
            {
                // Separator width is whatever remains right of the help icon: width 800, icon X
                // 300, icon width 16, margins 8 and 8 give 468. It is floored at 0, and left
                // unchanged when the icon cannot be placed.
                guardTimerSeparator.Width = Math.Max(modbusScrollViewer.Bounds.Width - helpIconPosition.Value.X - guardTimerHelpIcon.Width - guardTimerSeparator.Margin.Left - guardTimerSeparator.Margin.Right, 0);
            }

            // Capping the grid at the visible height makes long tag lists scroll inside the grid
            // instead of stretching the outer content.
            tagGrid.MaxHeight = modbusScrollViewer.Bounds.Height;
        }

        /// <summary>
        /// Event handler that would execute when the tagGrid's height had decreased or added(Expanded and Condensed).
        /// If any child is focused, regain the focus.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private async void TagGrid_SizeChanged(object? sender, SizeChangedEventArgs e)
        {
            // Acts only when something inside the grid holds focus and the height changed.
            // Toggling visibility forces a relayout, and focus then goes to the first focusable
            // descendant at Render priority. That need not be the element that had focus before.
            if (tagGrid.GetVisualDescendants().OfType<IInputElement>().FirstOrDefault(a => a.IsFocused) != null 
                && e.HeightChanged)
            {
                tagGrid.IsVisible = false;
                tagGrid.IsVisible = true;
                await Dispatcher.UIThread.InvokeAsync(() => {
                    tagGrid.GetVisualDescendants().OfType<IInputElement>().FirstOrDefault(b => b.Focusable)?.Focus(NavigationMethod.Unspecified);
                }, DispatcherPriority.Render);
            }
        }

        private void TagGrid_SelectionChanging(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            // Before the selection changes, focus is moved into the grid's first focusable
            // descendant if it is not already focused.
            var treeDataGridChild = tagGrid.GetVisualDescendants().OfType<IInputElement>().FirstOrDefault(b => b.Focusable);
            if(treeDataGridChild != null && !treeDataGridChild.IsFocused)
            {
                treeDataGridChild.Focus();
            }
        }

        /// <summary>
        /// Event handler that handles the opened event of TagContextMenu (right click menu on tagGrid)
        /// </summary>
        /// <param name="sender"> The object.</param>
        /// <param name="e">The event data.</param>
        private void TagContextMenu_Opened(object? sender, RoutedEventArgs e)
        {
            if(sender is ContextMenu contextMenu)
            {
                // Every item must be a MenuItem, or the foreach cast throws. The first visible
                // item ends the check; with none visible, the menu closes as soon as it opens.
                foreach(MenuItem menuItem in contextMenu.Items)
                {
                    if(menuItem != null && menuItem.IsVisible)
                    {
                        return;
                    }
                }

                contextMenu.Close(); // Close the context menu if all the items are not visible.
            }
        }

        //--------------------------TAG MENU CONTEXTMENU COMMANDS HANDLER-----------------------------
        /// <summary>
        /// Invoked when the add tag menu button is clicked.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">Add tag click click args.</param>
        private async void AddTagMenuPopup_Click(object? sender, RoutedEventArgs e)
        {
            if (DataContext is ModbusSlavePresenter presenter && presenter.Context is ModbusSlaveViewModel modbusViewModel)
            {
                // Same flow as the Add Tags button but built by CreateInsertTagDialogViewModel. A
                // confirmed result still goes through AddTags, starting at the dialog's
                // FirstAddress.
                AddTagsDialogViewModel dialogViewModel = modbusViewModel.CreateInsertTagDialogViewModel();

                var dialogWindow = new AddTagsDialogView
                {
                    DataContext = dialogViewModel,
                    ShowInTaskbar = false,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };

                if (TopLevel.GetTopLevel(this) is not Window parentWindow)
                {
                    return;
                }

                var result = await dialogWindow.ShowDialog<bool?>(parentWindow);

                if (result.GetValueOrDefault())
                {
                    modbusViewModel.AddTags(dialogViewModel.FirstAddress, dialogViewModel.SelectedDataType, int.Parse(dialogViewModel.TagCount));
                }
            }
        }
        #endregion //Event Handlers
    }
}
