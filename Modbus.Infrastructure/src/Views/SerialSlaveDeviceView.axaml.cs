/*
 * Makes the register tag grid and the outer page scroll viewer behave as one scrolling surface.
 * The grid's own vertical bar is hidden, and a separate bar shows the sum of both offsets while
 * wheel and bar input are split between page and grid. Loaded wires the tunnelling wheel handlers
 * and the grid's ScrollChanged, and Unloaded removes them, so the two must stay paired. Cell edit
 * handlers record the text before an edit; on focus loss they re-sort by the Address column and
 * reselect the edited row once the grid settles. Dropdown focus, the add-tags dialog, and tag
 * deletes and additions are passed on to the view model.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Selection;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Dock.Model.Mvvm.Core;
using Modbus.Infrastructure.Presentation.Presenters;
using Modbus.Infrastructure.Presentation.ViewModels;
using Modbus.Infrastructure.Presentation.Views.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Modbus.Infrastructure.Presentation.Views
{
    public partial class SerialSlaveDeviceView : UserControl
    {
        /// <summary>
        /// Holds the text a cell editor showed when it first received a value, and is compared with
        /// its text when focus leaves; one field serves every editable cell, so it always reflects
        /// the most recently filled editor.
        /// </summary>
        private string _addressText = string.Empty;

        /// <summary>
        /// Wheel subscriptions made in TagGrid_Loaded, disposed and cleared in TagGrid_Unloaded so
        /// a later Loaded does not stack a second set of handlers.
        /// </summary>
        private readonly List<IDisposable> _disposables = new();
        /// <summary>
        /// Set only when the grid's Scroll is a ScrollViewer; every scroll-sync method returns or
        /// does nothing while it is null.
        /// </summary>
        private ScrollViewer? _tagGridScrollViewer;
        /// <summary>
        /// When true, ResortAndRefocusGrid sorts but leaves selection and focus alone.
        /// </summary>
        private bool _skipSelectionJumps = false;

        public SerialSlaveDeviceView()
        {
            InitializeComponent();
        }

        private void Control_SizeChanged(object? sender, SizeChangedEventArgs e)
        {
            // A focused editor in the grid is sent a synthetic Enter key-down, so the cell's own
            // Enter handling runs before the layout moves under it.
            var textbox = tagGrid.GetVisualDescendants().OfType<TextBox>().FirstOrDefault(x => x.IsFocused);
            if (textbox != null)
            {
                textbox.RaiseEvent(new KeyEventArgs()
                {
                    RoutedEvent = InputElement.KeyDownEvent,
                    Key = Key.Enter,
                });
            }
            //fix for grid command buttons placement at resolution change        
            Dispatcher.UIThread.Post(() =>
            {
                // Posted at Render priority so the scroll viewer's ScrollBarMaximum reflects the
                // new size. While the page scrolls horizontally the grid keeps a 16-pixel bottom
                // margin, otherwise none. MaxHeight is recomputed only when the margin actually
                // changes; e.g. a 600-high viewer with margin 16 gives 584.
                var defaultBottom = 16;

                if (modbusScrollViewer.ScrollBarMaximum.X > 0)
                {
                    if (tagGrid.Margin.Bottom != defaultBottom)
                    {
                        tagGrid.Margin = new Thickness(0, 0, 0, defaultBottom);
                        tagGrid.MaxHeight = modbusScrollViewer.Bounds.Height - tagGrid.Margin.Bottom;
                    }
                }
                else if (modbusScrollViewer.ScrollBarMaximum.X == 0)
                {
                    if (tagGrid.Margin.Bottom != 0)
                    {
                        tagGrid.Margin = new Thickness(0, 0, 0, 0);
                        tagGrid.MaxHeight = modbusScrollViewer.Bounds.Height - tagGrid.Margin.Bottom;
                    }
                }
            }, DispatcherPriority.Render); // run after resize event
        }

        private void TagGridPointerWheelHandler(object? sender, PointerWheelEventArgs e)
        {
            // An open popup, such as a combo dropdown, keeps the wheel for itself instead of
            // having it redirected to the page.
            if (IsAnyPopupOpen(tagGrid))
                return;

            // Delta.Y is negative when the wheel turns down, so a notch of -1 gives deltaY -50.
            var wheelStep = 50;
            double deltaY = e.Delta.Y * wheelStep;

            // pointY is how far the grid's top still lies below the page viewer's top.
            var point = tagGrid.TranslatePoint(new Point(0, 0), modbusScrollViewer);
            if (!point.HasValue)
                return;

            double pointY = point.Value.Y;
            // Clamps a downward scroll to that distance, so the page scrolls just until the grid
            // reaches the top. E.g. deltaY -50 with the grid 30 below the top becomes -30, and the
            // page offset grows by 30.
            if (deltaY * -1.0f > pointY)
            {
                deltaY = pointY * -1.0f;
            }

            // Only a downward move is taken by the page and marked handled. Once the grid is at
            // the top deltaY becomes 0 and the grid scrolls its own rows.
            if (deltaY < 0)
            {
                modbusScrollViewer.Offset = modbusScrollViewer.Offset.WithY(modbusScrollViewer.Offset.Y - deltaY);
                e.Handled = true;
            }
        }

        private void ScrollViewerPointerWheelHandler(object? sender, PointerWheelEventArgs e)
        {
            // Registered as a tunnel handler on the page viewer, so it sees the wheel before the
            // grid does.
            if (_tagGridScrollViewer is null)
                return;

            var wheelStep = 50;
            double deltaY = e.Delta.Y * wheelStep;

            // Upward wheel scrolls the grid back to its first row before the page moves. Marking
            // the event handled stops the page from scrolling while the grid still has rows above.
            if (deltaY > 0)
            {
                if (_tagGridScrollViewer.Offset.Y != 0)
                {
                    // Clamped at zero: grid offset 30 with deltaY 50 gives 0, and offset 120 gives
                    // 70.
                    double newOffsetY = deltaY > _tagGridScrollViewer.Offset.Y
                        ? 0.0f
                        : _tagGridScrollViewer.Offset.Y - deltaY;

                    _tagGridScrollViewer.Offset = _tagGridScrollViewer.Offset.WithY(newOffsetY);
                    e.Handled = true;
                }
            }
        }

        private void TagGrid_Loaded(object? sender, RoutedEventArgs e)
        {
            if (tagGrid.Scroll is ScrollViewer viewer)
            {
                _tagGridScrollViewer = viewer;
                // The grid's own bar is hidden and viewScrollBar stands in for the combined page
                // and grid extent.
                _tagGridScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                _tagGridScrollViewer.ScrollChanged += Viewer_ScrollChanged;
                this.viewScrollBar.IsVisible = true;
            }
            // Tunnel routing lets both wheel handlers see the event on its way down, ahead of
            // bubbling handlers.
            _disposables.AddRange([
                    tagGrid.AddDisposableHandler(InputElement.PointerWheelChangedEvent, TagGridPointerWheelHandler, RoutingStrategies.Tunnel),
                    modbusScrollViewer.AddDisposableHandler(InputElement.PointerWheelChangedEvent, ScrollViewerPointerWheelHandler, RoutingStrategies.Tunnel),
                ]);
        }

        private void TagGrid_Unloaded(object? sender, RoutedEventArgs e)
        {
            if (_tagGridScrollViewer is not null)
            {
                _tagGridScrollViewer.ScrollChanged -= Viewer_ScrollChanged;
            }
            _disposables.ForEach(el => el.Dispose());
            _disposables.Clear();
        }

        private void ViewScrollBar_Scroll(object? sender, ScrollEventArgs e)
        {
            // thresholdY is the combined-bar value at which the grid's top reaches the page top:
            // its current distance from this view's top plus how far the page is already scrolled.
            double thresholdY = (tagGrid.TranslatePoint(new Point(0, 0), this) ?? new Point(0, 0)).Y
                                    + modbusScrollViewer.Offset.Y;
            // Values past the threshold pin the page at the threshold and give the remainder to
            // the grid. E.g. threshold 200 and value 350 give page 200 and grid 150.
            if (e.NewValue >= thresholdY)
            {
                double offset = e.NewValue - thresholdY;
                if (offset >= 0)
                {
                    if (_tagGridScrollViewer is not null)
                    {
                        _tagGridScrollViewer.Offset = _tagGridScrollViewer.Offset.WithY(offset);
                    }
                }
                if (modbusScrollViewer.Offset.Y != thresholdY)
                {
                    modbusScrollViewer.Offset = modbusScrollViewer.Offset.WithY(thresholdY);
                }
            }
            else if (e.NewValue < thresholdY && e.NewValue >= 0)
            {
                if (_tagGridScrollViewer is not null)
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
            if (_tagGridScrollViewer is not null)
            {
                // If the grid has scrolled while its top is not yet at the page top, the page is
                // sent to its end so grid and page stay in the layout the combined bar assumes.
                if (_tagGridScrollViewer.Offset.Y != 0)
                {
                    var position = tagGrid.TranslatePoint(new Point(0, 0), modbusScrollViewer) ?? new Point(0, 0);
                    if (position.Y != 0)
                    {
                        modbusScrollViewer.ScrollToEnd();
                    }
                }
            }
            UpdateScrollBar();
        }

        private void UpdateScrollBar()
        {
            if (_tagGridScrollViewer is not null)
            {
                // Maximum and Value are the sums of the two viewers' maxima and offsets, matching
                // how ViewScrollBar_Scroll splits a value back. E.g. page max 200 and grid max 800
                // give 1000.
                viewScrollBar.ViewportSize = this.Bounds.Height;
                viewScrollBar.Maximum = _tagGridScrollViewer.ScrollBarMaximum.Y
                    + modbusScrollViewer.ScrollBarMaximum.Y;
                viewScrollBar.Value = modbusScrollViewer.Offset.Y
                    + _tagGridScrollViewer.Offset.Y;
            }
        }

        private void OnDataGridKeyDown(object? sender, KeyEventArgs e)
        {
            if (sender is not TreeDataGrid _dataGrid)
                return;

            switch (e.Key)
            {
                case Key.Delete:
                    {
                        // The Delete key is marked handled only once presenter and view model
                        // resolve. In imported-from-configurator mode it is swallowed without
                        // deleting anything.
                        if (tagGrid.DataContext is not SerialSlaveDevicePresenter viewPresenter)
                            return;

                        if (viewPresenter.Context is not SerialSlaveDeviceViewModel modbusViewModel)
                            return;

                        if (!modbusViewModel.IsImportedFromConfiguratorMode)
                            modbusViewModel.RegisterMap?.DeleteSelectedTags();

                        e.Handled = true;
                    }
                    break;
            }
        }

        private void OnDataGridComboBoxDropDownOpened(object? sender, EventArgs e)
        {
            if (sender is ComboBox comboBox)
            {
                if (comboBox.Presenter is Control presenter)
                {
                    // Focuses the combo box after the Render pass (from the item the open dropdown
                    // focused), then watches the dropdown presenter for keyboard focus leaving it.
                    // DropDownClosed must remove this handler, or it stays attached to the presenter.
                    Dispatcher.UIThread.InvokeAsync(() =>
                    { comboBox.Focus(); presenter.PropertyChanged += PresenterLostFocus; },
                    DispatcherPriority.Render);
                }
            }
        }

        private void OnDataGridComboBoxDropDownClosed(object? sender, EventArgs e)
        {
            if (sender is ComboBox comboBox)
            {
                if (comboBox.Presenter is Control presenter)
                {
                    presenter.PropertyChanged -= PresenterLostFocus;
                }
            }
        }

        private void PresenterLostFocus(object? sender, AvaloniaPropertyChangedEventArgs e)
        {
            if (sender is Control control)
            {
                // When keyboard focus leaves the presenter, the logical Parent chain is walked up
                // to the nearest ComboBox and its dropdown is closed. If no ComboBox is found the
                // loop ends at null and nothing closes.
                if (e.Property.Name == nameof(Control.IsKeyboardFocusWithin))
                {
                    if (e.NewValue is bool isFocusWithin)
                    {
                        if (!isFocusWithin)
                        {
                            StyledElement? parent = control.Parent;
                            while (parent != null)
                            {
                                if (parent is ComboBox)
                                    break;

                                parent = parent.Parent;
                            }

                            if (parent is ComboBox parentComboBox)
                                parentComboBox.IsDropDownOpen = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resort tags at sort column's direction
        /// </summary>
        /// <param name="sortedColumn"></param>
        /// <param name="node"></param>
        internal void ResortAndRefocusGrid(IColumn sortedColumn, RegisterTreeNode node)
        {
            // Does nothing unless the column currently has a sort direction, so an unsorted
            // Address column means no re-sort and no reselection.
            if (tagGrid.Source == null || !sortedColumn.SortDirection.HasValue)
                return;

            tagGrid.Focus(NavigationMethod.Unspecified);
            tagGrid.Source.SortBy(sortedColumn, sortedColumn.SortDirection.Value);

            if (_skipSelectionJumps) // skip selection
                return;

            // Row indexes change after sorting, so the work is posted at ApplicationIdle. It then
            // finds the row whose model is the edited node, moves the selection to that row's new
            // index, and focuses the first focusable element in the grid.
            Dispatcher.UIThread.Post(() =>
            {
                tagGrid.RowSelection?.Deselect(tagGrid.RowSelection.SelectedIndex);
                tagGrid.RowSelection?.Select(tagGrid.Rows!.RowIndexToModelIndex(tagGrid.Rows!.ToList().FindIndex(x => x.Model == node)));
                tagGrid.GetVisualDescendants().OfType<IInputElement>().FirstOrDefault(el => el.Focusable)?.Focus(NavigationMethod.Unspecified);
            }, DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Execute changes on EditableCell handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Tag_EditableCell_Textbox_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
        {
            if (sender is not TextBox tagEditableTextBox)
                return;

            if (e.Property.Name == nameof(TextBox.Text))
            {
                // Only the first transition of Text from null to a value is recorded, so later
                // typing does not overwrite the text from before the edit.
                if (e.OldValue is null && e.NewValue is not null)
                {
                    if (e.NewValue is string newValue)
                    {
                        _addressText = newValue; // keep initial value, before any changes
                    }
                }
            }

            if (e.Property.Name == nameof(TextBox.IsFocused))
            {
                if (e.NewValue is bool focused)
                {
                    if (!focused)
                    {
                        if (tagEditableTextBox.DataContext is RegisterTreeNode node)   // row of data
                        {
                            // Unchanged text on an existing tag skips the re-sort; a node without
                            // a tag, or a tag still being added, is re-sorted even when unchanged.
                            if ((_addressText == tagEditableTextBox.Text && node.Tag != null && !node.Tag.IsBeingAdded) || tagGrid.Source == null)
                            {
                                // no changes OR no data
                                return;
                            }

                            // The Address column is found by its header control.
                            IColumn? sortedColumn = tagGrid.Source.Columns.FirstOrDefault(x => x.Header is SlaveDeviceHeaders.AddressHeader);
                            if (sortedColumn == null)
                            {
                                return;
                            }

                            // Selection is cleared here, and the re-sort is posted so the focus
                            // change finishes before ResortAndRefocusGrid selects the node again.
                            tagGrid.RowSelection?.Clear(); // clear previou selection

                            Dispatcher.UIThread.Post(() =>
                            {
                                ResortAndRefocusGrid(sortedColumn, node);
                            }, DispatcherPriority.Normal);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When command was canceled, clear empty tags
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Tag_EditableCell_TextBox_KeyDown(object? sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (e.Source is TextBox textBox)
                {
                    if (textBox.DataContext is RegisterTreeNode node)
                    {
                        // Reverts the node's edit first. The cleanup is deferred to
                        // ApplicationIdle and yields once more, so it runs after the editor has
                        // finished its own Escape handling.
                        node.CancelEdit();

                        Dispatcher.UIThread.InvokeAsync(async () =>
                        {
                            await Task.Yield(); // wait until tag edit things end

                            if (this.DataContext is SerialSlaveDevicePresenter viewPresenter)
                            {
                                if (viewPresenter.Context is SerialSlaveDeviceViewModel modbusViewModel)
                                {
                                    // For a tag still being added, the tags selected at that point
                                    // are deleted and the flag cleared, so a cancelled addition
                                    // does not leave its row behind.
                                    if (modbusViewModel.TagIsBeingAdded)
                                    {
                                        modbusViewModel.RegisterMap?.DeleteSelectedTags();
                                        modbusViewModel.TagIsBeingAdded = false;
                                    }
                                }
                            }
                        }, DispatcherPriority.ApplicationIdle);
                    }
                }
            }
        }

        private void TagContextMenu_Opened(object? sender, RoutedEventArgs e)
        {
            if (sender is not ContextMenu contextMenu)
                return;

            // Only visible MenuItem entries keep the menu open; a menu whose items are all hidden,
            // non-MenuItem or absent is closed at once.
            foreach (var item in contextMenu.Items)
            {
                var menuItem = item as MenuItem;
                if (menuItem != null && menuItem.IsVisible)
                {
                    return;
                }
            }

            contextMenu.Close();
            return;
        }

        private async void TagGrid_SizeChanged(object? sender, SizeChangedEventArgs e)
        {
            // Acts only when something in the grid holds focus and the height changed. IsVisible
            // is flipped off and on, and after the Render pass focus goes to the grid's first
            // focusable element.
            var focusedInput = tagGrid.GetVisualDescendants().OfType<IInputElement>().FirstOrDefault(a => a.IsFocused);
            if (focusedInput is not null)
            {
                if (e.HeightChanged)
                {
                    tagGrid.IsVisible = false;
                    tagGrid.IsVisible = true;
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        tagGrid.GetVisualDescendants().OfType<IInputElement>().FirstOrDefault(b => b.Focusable)?.Focus(NavigationMethod.Unspecified);
                    }, DispatcherPriority.Render);
                }
            }
        }

        private void TagGrid_SelectionChanging(object? sender, CancelEventArgs e)
        {
            // when new tag Id is focused, combobox loses focus
            // so recapture the focus, after combobox dropdown closed and crop index selected
            // to not interfere with other textboxes and comboboxes flow
            var focusable = tagGrid.GetVisualDescendants().OfType<IInputElement>().FirstOrDefault(c => c.Focusable);
            if (focusable is not null)
            {
                if (!focusable.IsFocused
                    && focusable is not null)
                {
                    focusable.Focus(NavigationMethod.Unspecified);
                }
            }

            foreach (var comboBox in tagGrid.GetVisualDescendants().OfType<ComboBox>().Where(x => x.IsDropDownOpen))
            {
                comboBox.IsDropDownOpen = false;
            }
        }

        /// <summary>
        /// Determines If click hit the control that is not part of the DataGrid, so outside
        /// but nested inside the DataGridCell.
        /// </summary>
        /// <param name="visualElement"></param>
        /// <returns></returns>
        private TreeDataGridTemplateCell? FindParentTreeDataGridCell(dynamic visualElement)
        {
            if (visualElement == null)
                return null;

            dynamic hitElement;
            try
            {
                hitElement = visualElement.Parent;
                if (hitElement == null)
                    return null;

                if (hitElement is TreeDataGridTemplateCell)
                    return hitElement as TreeDataGridTemplateCell;
            }
            catch
            {
                return null;
            }

            return FindParentTreeDataGridCell(hitElement);
        }

        /// <summary>
        /// Used to search popup controls
        /// </summary>
        /// <param name="visual"></param>
        /// <returns></returns>
        private bool IsAnyPopupOpen(Visual visual)
        {
            // A visual not attached to a top level counts as having no open popup.
            var topLevel = TopLevel.GetTopLevel(visual);
            if (topLevel is null)
                return false;
            return FindOpenPopups(topLevel).Any();
        }

        /// <summary>
        /// Enumerate <see cref="Popup"/> controls if opened
        /// </summary>
        /// <param name="visual"></param>
        /// <returns></returns>
        private IEnumerable<Popup> FindOpenPopups(Visual visual)
        {
            // Depth-first walk over the whole visual tree, yielding each open Popup lazily so Any
            // stops at the first one found; it runs on every wheel event over the grid.
            foreach (var child in visual.GetVisualChildren())
            {
                if (child is Popup popup && popup.IsOpen)
                    yield return popup;

                foreach (var result in FindOpenPopups(child))
                    yield return result;
            }
        }

        private async void AddTagsButton_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                if (this.DataContext is not SerialSlaveDevicePresenter viewPresenter)
                {
                    return;
                }

                if (viewPresenter.Context is not SerialSlaveDeviceViewModel modbusViewModel)
                    return;

                // The dialog model comes from the view model and is read back after the dialog
                // closes, so the same instance must be the dialog's DataContext.
                var dlgModel = modbusViewModel.CreateAddTagsDialogViewModel();
                var dlgView = new AddTagsSlaveDeviceDialogView()
                {
                    DataContext = dlgModel,
                    ShowInTaskbar = false,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };

                // The dialog needs an owner window; when the top level is not a Window the click
                // does nothing.
                if (TopLevel.GetTopLevel(this) is not Window window)
                    return;

                bool? clickedOk = await dlgView.ShowDialog<bool?>(window);
                // Only an explicit true adds tags; a false or null result, as when the window is
                // closed, adds none. TagCount is held as text and parsed to int here.
                if (clickedOk == true)
                {
                    modbusViewModel.AddTags(dlgModel.LastStartAddress,
                                                 dlgModel.SelectedDataType,
                                                 int.Parse(dlgModel.TagCount),
                                                 dlgModel.SelectedFunction?.Name ?? string.Empty,
                                                 dlgModel.LastStartAddressName);
                }
            }
            catch (Exception)
            {
            }
        }

        //set position of separator between scroll viewers
        private void ModbusScrollViewer_SizeChanged(object? sender, SizeChangedEventArgs e)
        {
            var helpPosition = guardTimerHelpIcon.TranslatePoint(new Point(0, 0), modbusScrollViewer);

            if (helpPosition.HasValue)
            {
                // The separator fills the width to the right of the help icon, clamped at zero.
                // E.g. width 800, icon at 500, icon width 16 and margins 8 and 8 give 268.
                guardTimerSeparator.Width = Math.Max(modbusScrollViewer.Bounds.Width
                                                     - helpPosition.Value.X
                                                     - guardTimerHelpIcon.Width
                                                     - guardTimerSeparator.Margin.Left
                                                     - guardTimerSeparator.Margin.Right,
                                                     0);
            }

            //max height have to be set in tagGrid (not possible in axaml)
            tagGrid.MaxHeight = modbusScrollViewer.Bounds.Height - tagGrid.Margin.Bottom;
        }
    }
}
