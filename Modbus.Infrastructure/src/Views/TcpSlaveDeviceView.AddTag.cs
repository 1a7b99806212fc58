/*
 * Adds a tag at the end of the register grid and brings it into edit mode in stages queued on the
 * UI dispatcher. First the view model adds the tag. A later pass selects the entry second from the
 * end and scrolls both scroll viewers to the bottom. A final pass at idle priority finds that
 * row's address TextBlock, focuses its cell and calls the cell's non-public BeginEdit through
 * reflection. The click handler, ProcessNewTagEditing and ProcessNewTagEditingSynchronously run
 * these same steps, each one entering the sequence a stage later than the one before. Other
 * helpers fit the grid height to the outer scroll viewer, focus a combo box item and select a
 * given node's row.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Threading;
using Dock.Model.Core;
using Dock.Model.Mvvm.Controls;
using Modbus.Infrastructure.Presentation.Presenters;
using Modbus.Infrastructure.Presentation.ViewModels;
using System;
using System.Linq;
using Avalonia.VisualTree;
using System.Reflection;
using Avalonia.Controls.Selection;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Input.TextInput;

namespace Modbus.Infrastructure.Presentation.Views
{
    public partial class TcpSlaveDeviceView : UserControl
    {
        #region Event handlers

        private void AddTag_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // Marks the press as handled so it does not bubble on to the grid or other ancestors.
            e.Handled = true;

            // Disable autojump, we want to start a new stack
            _skipSelectionJumps = true;

            // Queued so the pointer event finishes before the tag is added; _skipSelectionJumps
            // stays true from the click until this pass runs.
            Dispatcher.UIThread.Post(() =>
            {
                // Checks
                if (tagGrid.DataContext is not TcpSlaveDevicePresenter ||
                    ((TcpSlaveDevicePresenter)tagGrid.DataContext).Context is not TcpSlaveDeviceViewModel deviceViewModel)
                {
                    // Without a device view model there is nothing to add to, so no later stage is
                    // queued.
                    return;
                }

                // Re-enable autojump
                _skipSelectionJumps = false;

                // Add and start editing
                deviceViewModel.AddLastTag();

                // Queued at ApplicationIdle so pending layout and render work for the added tag
                // runs before the row is selected.
                Dispatcher.UIThread.Post(() =>
                {
                    if (tagGrid.Source == null || tagGrid.RowSelection == null)
                    {
                        return;
                    }
                    // Takes the entry second from the end of the source items: with 10 items,
                    // lastIndex is 8.
                    int lastIndex = tagGrid.Source.Items.Count() - 2;
                    //.Select() method leaves a lot of ghosting and visual issues in the UI, so we use SelectedIndex
                    tagGrid.RowSelection.SelectedIndex = new IndexPath(lastIndex);

                    // Captured here so the idle pass below can match row visuals by reference
                    // against this exact node object.
                    object lastNodeWithTag = tagGrid.Source.Items.ElementAt(lastIndex);

                    // Scrolls both the grid's own scroll viewer, when one is set, and the outer
                    // viewer, so the row ends up on screen in each.
                    _tagGridScrollViewer?.ScrollToEnd();
                    modbusScrollViewer.ScrollToEnd();

                    // Start editing the new empty Tag
                    Dispatcher.UIThread.Post(() =>
                    {
                        // Rechecks through the view's own DataContext and stops if TagIsBeingAdded
                        // has gone false in the meantime, so editing never starts for an add that
                        // already ended.
                        if (DataContext is not TcpSlaveDevicePresenter presenter ||
                            presenter.Context is not TcpSlaveDeviceViewModel deviceViewModel ||
                            !deviceViewModel.TagIsBeingAdded)
                        {
                            return;
                        }

                        // Searches the realized visuals for the address TextBlock bound to the
                        // captured node; LastOrDefault takes the last match in visual-tree order
                        // and gives null when no such row is realized.
                        TextBlock? firstCellContainingTag = tagGrid
                            .GetVisualDescendants()
                            .OfType<TextBlock>()
                            .LastOrDefault(x => x.DataContext == lastNodeWithTag && x.Name == "displayAddressTextBlock");

                        var tagFieldCell = FindParentTreeDataGridCell(firstCellContainingTag);
                        // When no cell is found no editor opens, but the selection and scrolling
                        // already done remain.
                        if (tagFieldCell == null) return;

                        tagFieldCell.Focus();

                        // BeginEdit is not public on TreeDataGridCell, so it is looked up by name;
                        // if the lookup returns null, Invoke is skipped and the cell is only
                        // focused.
                        var beginEditMethod = typeof(TreeDataGridCell).GetMethod(
                            "BeginEdit",
                            BindingFlags.NonPublic | BindingFlags.Instance);

                        beginEditMethod?.Invoke(tagFieldCell, null);

                    }, DispatcherPriority.ApplicationIdle);


                }, DispatcherPriority.ApplicationIdle);
            });
        }
        #endregion


        /// <summary>
        /// Toggles a 16-unit bottom margin on the grid depending on whether the outer viewer can
        /// scroll horizontally, and caps MaxHeight at the viewer height minus that margin: a
        /// 400-high viewer with horizontal scrolling gives MaxHeight 384, and without it 400.
        /// </summary>
        private void AdjustGridHeight()
        {
            int horizontalScrollBarHeight = 16;
            if (modbusScrollViewer.ScrollBarMaximum.X > 0)
            {
                // MaxHeight is recomputed only when the margin flips, so a change in viewer height
                // alone leaves the cap as it was.
                if (tagGrid.Margin.Bottom != horizontalScrollBarHeight)
                {
                    tagGrid.Margin = new Thickness(0, 0, 0, horizontalScrollBarHeight);
                    tagGrid.MaxHeight = modbusScrollViewer.Bounds.Height - tagGrid.Margin.Bottom;
                }
            }
            else
            {
                if (tagGrid.Margin.Bottom != 0)
                {
                    tagGrid.Margin = new Thickness(0, 0, 0, 0);
                    tagGrid.MaxHeight = modbusScrollViewer.Bounds.Height - tagGrid.Margin.Bottom;
                }
            }
        }

        /// <summary>
        /// Runs the same add, select, scroll and edit sequence as the click handler, but is called
        /// directly: it adds the tag at once and clears _skipSelectionJumps without first setting
        /// it.
        /// </summary>
        private void ProcessNewTagEditing()
        {
            if (tagGrid.DataContext is not TcpSlaveDevicePresenter ||
                    ((TcpSlaveDevicePresenter)tagGrid.DataContext).Context is not TcpSlaveDeviceViewModel deviceViewModel)
            {
                return;
            }

            _skipSelectionJumps = false;
            deviceViewModel.AddLastTag();
            Dispatcher.UIThread.Post(() =>
            {
                if (tagGrid.Source == null || tagGrid.RowSelection == null)
                {
                    return;
                }
                // Same index rule as the click handler: the second entry from the end.
                int lastIndex = tagGrid.Source.Items.Count() - 2;
                //.Select() method leaves a lot of ghosting and visual issues in the UI, so we use SelectedIndex
                tagGrid.RowSelection.SelectedIndex = new IndexPath(lastIndex);

                object lastNodeWithTag = tagGrid.Source.Items.ElementAt(lastIndex);

                _tagGridScrollViewer?.ScrollToEnd();
                modbusScrollViewer.ScrollToEnd();

                Dispatcher.UIThread.Post(() =>
                {
                    if (DataContext is not TcpSlaveDevicePresenter ||
                        ((TcpSlaveDevicePresenter)DataContext).Context is not TcpSlaveDeviceViewModel deviceViewModel ||
                        !deviceViewModel.TagIsBeingAdded)
                    {
                        return;
                    }

                    TextBlock? firstCellContainingTag = tagGrid
                        .GetVisualDescendants()
                        .OfType<TextBlock>()
                        .LastOrDefault(x => x.DataContext == lastNodeWithTag && x.Name == "displayAddressTextBlock");

                    var tagFieldCell = FindParentTreeDataGridCell(firstCellContainingTag);
                    if (tagFieldCell == null) return;

                    tagFieldCell.Focus();

                    var beginEditMethod = typeof(TreeDataGridCell).GetMethod(
                        "BeginEdit",
                        BindingFlags.NonPublic | BindingFlags.Instance);

                    beginEditMethod?.Invoke(tagFieldCell, null);

                }, DispatcherPriority.ApplicationIdle);

            },DispatcherPriority.ApplicationIdle);

        }

        /// <summary>
        /// Starts at the select-and-scroll step on the current items, for when the tag is already
        /// in the source; only the edit step is queued.
        /// </summary>
        private void ProcessNewTagEditingSynchronously()
        {
            if (tagGrid.Source == null || tagGrid.RowSelection == null)
            {
                return;
            }
            int lastIndex = tagGrid.Source.Items.Count() - 2;
            //.Select() method leaves a lot of ghosting and visual issues in the UI, so we use SelectedIndex
            tagGrid.RowSelection.SelectedIndex = new IndexPath(lastIndex);

            object lastNodeWithTag = tagGrid.Source.Items.ElementAt(lastIndex);

            _tagGridScrollViewer?.ScrollToEnd();
            modbusScrollViewer.ScrollToEnd();

            Dispatcher.UIThread.Post(() =>
            {
                if (DataContext is not TcpSlaveDevicePresenter ||
                    ((TcpSlaveDevicePresenter)DataContext).Context is not TcpSlaveDeviceViewModel deviceViewModel ||
                    !deviceViewModel.TagIsBeingAdded)
                {
                    return;
                }

                TextBlock? firstCellContainingTag = tagGrid
                    .GetVisualDescendants()
                    .OfType<TextBlock>()
                    .LastOrDefault(x => x.DataContext == lastNodeWithTag && x.Name == "displayAddressTextBlock");

                var tagFieldCell = FindParentTreeDataGridCell(firstCellContainingTag);
                if (tagFieldCell == null) return;

                tagFieldCell.Focus();

                var beginEditMethod = typeof(TreeDataGridCell).GetMethod(
                    "BeginEdit",
                    BindingFlags.NonPublic | BindingFlags.Instance);

                beginEditMethod?.Invoke(tagFieldCell, null);

            }, DispatcherPriority.ApplicationIdle);

        }

        /// <summary>
        /// The focus is queued so it runs after the drop-down has opened; NavigationMethod.Tab is
        /// passed, and when there is no container at SelectedIndex nothing is focused.
        /// </summary>
        private void WhenTagComboBoxIsOpenedFocusTheItem(object sender)
        {
            if (sender is ComboBox comboBox)
            {
                Dispatcher.UIThread.Post(() =>
                {
                    comboBox.ContainerFromIndex(comboBox.SelectedIndex)?.Focus(NavigationMethod.Tab);
                });
            }
        }

        /// <summary>
        /// Scans the rows presenter's items for the hierarchical row whose model is node, then
        /// clears the selection, focuses that row's first cell and selects the row by its model
        /// index path; only the first match is used.
        /// </summary>
        private void BringCurrentNodeIntoView(RegisterTreeNode node)
        {
            var itemsPresenterItems = tagGrid.RowsPresenter?.Items;
            if (itemsPresenterItems == null) return;
            for (int i = 0; i < tagGrid.RowsPresenter.Items.Count; i++)
            {
                if (tagGrid.RowsPresenter.Items[i] is not HierarchicalRow<RegisterTreeNode> row)
                {
                    continue;
                }

                RegisterTreeNode? rowNode = row.Model;
                if (rowNode == null || rowNode != node)
                {
                    continue;
                }

                // A missing selection model or grid scroll viewer skips the matching row instead
                // of failing, so the scan ends with nothing selected.
                if (tagGrid.RowSelection == null || _tagGridScrollViewer == null)
                {
                    continue;
                }

                //Find if it's this row presenter that has the row we want and bring it into view
                bool isInThisPresenter = false;
                foreach (var child in tagGrid.RowsPresenter.GetVisualChildren())
                {
                    if (child.DataContext is RegisterTreeNode childDataContextAsNode && childDataContextAsNode == node)
                    {
                        isInThisPresenter = true;
                        break;
                    }
                }

                // Clearing before Select leaves this row as the only selected one.
                tagGrid.RowSelection.Clear();
                // TryGetCell takes column 0 and the row's index i in the presenter's items; a null
                // cell skips the focus, but the row is still selected.
                tagGrid.TryGetCell(0, i)?.Focus();

                tagGrid.RowSelection.Select(row.ModelIndexPath);

                break;
            }
        }

        /// <summary>
        /// Clears the row selection before delegating to ResortAndRefocusGrid, so the resort starts
        /// with no row selected.
        /// </summary>
        private void ResortAndRefocusGridAndSynchronize(IColumn sortedColumn, RegisterTreeNode node)
        {
            tagGrid.RowSelection?.Clear();
            ResortAndRefocusGrid(sortedColumn, node);
        }
    }
}
