/*
 * Code-behind for the slave device screen, where an outer ScrollViewer (modbusScrollViewer) holds
 * the settings area and the tag TreeDataGrid. The grid's own vertical bar is hidden and replaced
 * by one external bar, viewScrollBar, whose range is the sum of both scroll ranges. Tunnelling
 * wheel handlers pass scrolling between the two viewers. Scrolling down moves the outer viewer
 * until the grid's top reaches it, and only then the rows. Scrolling up empties the grid's offset
 * first. TagGrid_Loaded captures the inner viewer and registers the handlers, TagGrid_Unloaded
 * releases them, and the remaining handlers manage inline cell edits, re-sorting, dropdowns and
 * the add-tag dialogs.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CommunityToolkit.Mvvm.Input;
using Modbus.Infrastructure.Presentation.Presenters;
using Modbus.Infrastructure.Presentation.ViewModels;
using Modbus.Infrastructure.Presentation.Views.Dialogs;
using Dock.Model.Mvvm.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Modbus.Infrastructure.Presentation.Views;

public partial class TcpSlaveDeviceView : UserControl
{
    /// <summary>
    /// Text a cell TextBox had when its Text first changed from null; on focus loss it is compared
    /// with the current text to tell whether the cell was edited.
    /// </summary>
    private string _addressText = string.Empty;
    /// <summary>
    /// Wheel-handler registrations made in TagGrid_Loaded; disposing them in TagGrid_Unloaded
    /// detaches the handlers.
    /// </summary>
    private readonly List<IDisposable> _disposables = new List<IDisposable>();
    /// <summary>
    /// When true, ResortAndRefocusGrid stops right after sorting and posts nothing.
    /// </summary>
    private bool _skipSelectionJumps = false;
    /// <summary>
    /// The grid's internal scroll viewer, set in TagGrid_Loaded; until then it is null and the
    /// scrolling handlers that need it return early or skip it.
    /// </summary>
    private ScrollViewer? _tagGridScrollViewer;

    public TcpSlaveDeviceView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Событие-обработчик, управляющий отступом снизу и высотой для <see cref="TreeDataGrid"/>.
    /// </summary>
    private void Control_SizeChanged(object? sender, SizeChangedEventArgs e)
    {
        // A focused TextBox inside the grid means a cell is being edited; a synthetic Enter
        // KeyDown is raised on it, as if the user pressed Enter, before the layout changes.
        var focusedTextBox = tagGrid.GetVisualDescendants().OfType<TextBox>().FirstOrDefault(x => x.IsFocused);
        if (focusedTextBox is not null)
        {
            focusedTextBox.RaiseEvent(new KeyEventArgs() { RoutedEvent = KeyDownEvent, Key = Key.Enter });
        }

        // Posted at Render priority so that ScrollBarMaximum and Bounds already reflect the new
        // size when they are read.
        Dispatcher.UIThread.Post(() =>
        {
            const int defaultMargin = 16; // ширина scrollbar

            // A horizontal maximum above zero means the content is wider than the viewport, so the
            // horizontal bar is shown.
            bool hasHorizontalScrollbar = modbusScrollViewer.ScrollBarMaximum.X > 0;
            if (hasHorizontalScrollbar)
            {
                // с горизонтальным скроллом отступ снизу нужен, чтобы видеть содержимое скрытое за ним
                if (tagGrid.Margin.Bottom != defaultMargin)
                {
                    tagGrid.Margin = new Thickness(0, 0, 0, defaultMargin);
                    // The height cap is the viewport height minus the bottom margin, e.g. 600 - 16
                    // = 584; it is reassigned only when the margin flips, and
                    // ModbusScrollViewer_SizeChanged keeps it in step otherwise.
                    tagGrid.MaxHeight = modbusScrollViewer.Bounds.Height - tagGrid.Margin.Bottom;
                }
            }
            else
            {
                if (tagGrid.Margin.Bottom != 0)
                {
                    // без горизонтального скролла отступ не нужен
                    tagGrid.Margin = new Thickness(0);
                    tagGrid.MaxHeight = modbusScrollViewer.Bounds.Height - tagGrid.Margin.Bottom;
                }
            }
        }, DispatcherPriority.Render);
    }

    private void TagGridPointerWheelHandler(object? sender, Avalonia.Input.PointerWheelEventArgs e)
    {
        // While any popup in the window is open (such as a dropdown), the wheel is left alone so
        // the popup can scroll.
        if (IsAnyPopupOpen(tagGrid))
        {
            return;
        }

        const int weight = 50; // вес одного колёсика мыши
        // Delta.Y is positive for wheel-up, so one notch gives +50 and one notch down gives -50.
        double verticalChange = e.Delta.Y * weight;

        // The grid's top in outer-viewer coordinates; it is positive while part of the settings
        // area above the grid is still visible.
        var gridPosition = tagGrid.TranslatePoint(new Point(0, 0), modbusScrollViewer); // проверяем достигли ли top границы
        if (gridPosition == null)
            return;
        
        double top = gridPosition.Value.Y; // координаты таблицы
        // A downward step is clamped so the outer viewer moves no farther than the grid's top:
        // with top = 30, -50 becomes -30, and the grid's top lands exactly at the viewer's top.
        if (verticalChange * -1 > top)
        {
            verticalChange = top * -1;
        }

        // Only downward movement is taken here; once top is 0 the step becomes 0 and the event
        // goes on to the grid, which then scrolls its rows.
        if (verticalChange < 0)
        {
            modbusScrollViewer.Offset = modbusScrollViewer.Offset.WithY(modbusScrollViewer.Offset.Y - verticalChange);
            // Marking the event handled stops the grid from also scrolling its rows on the same
            // notch.
            e.Handled = true;
        }
    }

    /// <summary>
    /// Tunnels on the outer viewer, an ancestor of the grid, so it runs before the grid's handler.
    /// On wheel-up it first scrolls the grid's rows back toward 0, and only then lets the outer
    /// viewer move.
    /// </summary>
    private void ScrollViewerPointerWheelHandler(object? sender, Avalonia.Input.PointerWheelEventArgs e)
    {
        if (_tagGridScrollViewer is null)
            return;

        const int weight = 50;
        double verticalChange = e.Delta.Y * weight;

        if (verticalChange > 0)
        {
            if (_tagGridScrollViewer.Offset.Y != 0)
            {
                // The offset is clamped at 0: offset 30 with a step of 50 gives 0, and offset 120
                // gives 70.
                var newOffset = verticalChange > _tagGridScrollViewer.Offset.Y
                    ? 0
                    : _tagGridScrollViewer.Offset.Y - verticalChange;

                _tagGridScrollViewer.Offset =
                    _tagGridScrollViewer.Offset.WithY(newOffset);
                e.Handled = true;
            }
        }
    }

    private void TagGrid_Loaded(object? sender, RoutedEventArgs e)
    {
        // tagGrid.Scroll is the grid's internal scroller; without it the external bar stays
        // hidden.
        if (tagGrid.Scroll is ScrollViewer gridScrollViewer)
        {
            _tagGridScrollViewer = gridScrollViewer;
            _tagGridScrollViewer.VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Hidden;
            _tagGridScrollViewer.ScrollChanged += Viewer_ScrollChanged;
            viewScrollBar.IsVisible = true;
        }
        
        // Tunnel routing makes both handlers run before the viewers' own wheel scrolling, so they
        // can claim the event first.
        _disposables.AddRange([
            tagGrid.AddDisposableHandler(InputElement.PointerWheelChangedEvent, TagGridPointerWheelHandler, RoutingStrategies.Tunnel),
            modbusScrollViewer.AddDisposableHandler(InputElement.PointerWheelChangedEvent, ScrollViewerPointerWheelHandler, RoutingStrategies.Tunnel)
        ]);
    }

    private void TagGrid_Unloaded(object? sender, RoutedEventArgs e)
    {
        if (_tagGridScrollViewer is not null)
        {
            _tagGridScrollViewer.ScrollChanged -= Viewer_ScrollChanged;
        }

        _disposables.ForEach(el => el.Dispose());
        // Clearing the list lets a later Loaded add fresh registrations without disposing old ones
        // a second time.
        _disposables.Clear();
    }

    /// <summary>
    /// The bar's value runs first through the outer range, up to the point where the grid's top
    /// reaches the viewer, and then through the grid's own range.
    /// </summary>
    private void ViewScrollBar_Scroll(object? sender, ScrollEventArgs e)
    {
        // получить корректные координаты для таблицы
        double top = tagGrid.TranslatePoint(new Point(0, 0), this)?.Y ?? 0.0;
        // Adding the outer offset turns the on-screen position into the grid's position within the
        // outer content, which does not change as the outer viewer scrolls.
        top = top + modbusScrollViewer.Offset.Y;

        // With top = 200 and NewValue = 350, the outer viewer is pinned at 200 and the grid gets
        // 150; below 200, the grid is reset to 0 and the outer viewer takes the value directly.
        if (e.NewValue >= top) // если новое значение больше начального
        {
            var gridOffset = e.NewValue - top; // отнимаем верхнюю границу
            if (gridOffset >= 0 && _tagGridScrollViewer != null)
                _tagGridScrollViewer.Offset = _tagGridScrollViewer.Offset.WithY(gridOffset);
            if (modbusScrollViewer.Offset.Y != top)
                modbusScrollViewer.Offset = modbusScrollViewer.Offset.WithY(top);
        }
        else if (e.NewValue < top && e.NewValue >= 0)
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
        // While the grid's rows are offset but its top is not flush with the outer viewer, the
        // outer viewer is pushed to its end, so the settings area stays scrolled away while rows
        // are scrolled.
        if (_tagGridScrollViewer != null)
            if (_tagGridScrollViewer.Offset.Y != 0)
            {
                double top = tagGrid.TranslatePoint(new Point(0, 0), modbusScrollViewer)?.Y ?? 0.0;
                if (top != 0)
                {
                    modbusScrollViewer.ScrollToEnd();
                }
            }

        UpdateScrollBar();
    }

    private void UpdateScrollBar()
    {
        if (_tagGridScrollViewer != null)
        {
            // The viewport size is the control's height, so the thumb length scales against the
            // whole visible area.
            viewScrollBar.ViewportSize = this.Bounds.Height;

            // Maximum and Value are sums over both viewers, mirroring the split in
            // ViewScrollBar_Scroll: outer max 200 plus grid max 800 gives 1000, and offsets 200
            // and 150 give 350.
            viewScrollBar.Maximum = _tagGridScrollViewer.ScrollBarMaximum.Y +
                                    modbusScrollViewer.ScrollBarMaximum.Y;
            viewScrollBar.Value = modbusScrollViewer.Offset.Y + _tagGridScrollViewer.Offset.Y;
        }
    }

    private void OnDataGridKeyDown(object? sender, KeyEventArgs e)
    {
        if (sender is TreeDataGrid && e.Key == Key.Delete) // Delete tag on key down
        {
            if (this.tagGrid.DataContext is TcpSlaveDevicePresenter presenter
                && presenter.Context is TcpSlaveDeviceViewModel modbusViewModel)
            {
                // In configurator mode tags are not deleted, but the key is still marked handled
                // below so Delete goes no further.
                if (!modbusViewModel.IsImportedFromConfiguratorMode)
                    modbusViewModel.RegisterMap?.DeleteSelectedTags();
                e.Handled = true;
            }
        }
    }

    private void OnDataGridComboBoxDropDownOpened(object? sender, EventArgs e)
    {
        if (sender is ComboBox comboBox && comboBox.Presenter is { } presenter)
        {
            // The combo box takes focus after the Render pass (from the item the open dropdown
            // focused); only then is the presenter watched for keyboard-focus changes, so the
            // dropdown closes when focus leaves it later; the subscription is removed in
            // OnDataGridComboBoxDropDownClosed.
            Dispatcher.UIThread.InvokeAsync(() => { comboBox.Focus(); presenter.PropertyChanged += PresenterLostFocus; }, DispatcherPriority.Render);
        }
    }

    private void OnDataGridComboBoxDropDownClosed(object? sender, EventArgs e)
    {
        if (sender is ComboBox comboBox && comboBox.Presenter is { } presenter)
        {
            presenter.PropertyChanged -= PresenterLostFocus;
        }
    }

    private void PresenterLostFocus(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        // The sender is the dropdown's presenter, so focus loss is detected through its
        // property-change stream.
        if (sender is Control control && e.Property.Name == "IsKeyboardFocusWithin")
        {
            if (e.NewValue is true or false)
            {
                bool isKeyboardFocusWithin = (bool)e.NewValue;
                if (!isKeyboardFocusWithin)
                {
                    // Walks the logical Parent chain up to the owning ComboBox and stops with null
                    // if there is none.
                    var parent = control.Parent;
                    while (parent is not null && parent is not ComboBox)
                    {
                        parent = parent.Parent;
                    }

                    if (parent is ComboBox comboBox)
                    {
                        comboBox.IsDropDownOpen = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reached from a posted callback after a cell editor loses focus, when a sort column is
    /// active.
    /// </summary>
    internal void ResortAndRefocusGrid(IColumn sortedColumn, RegisterTreeNode? node)
    {
        if (tagGrid.Source == null) return;

        // A column without a direction has nothing to sort by.
        if (!sortedColumn.SortDirection.HasValue) return;

        // если фокус не на самой таблице - ставим его туда
        tagGrid.Focus();

        // Re-applying the same sort moves an edited or newly added row to its ordered place.
        tagGrid.Source.SortBy(sortedColumn, sortedColumn.SortDirection.Value);

        if (_skipSelectionJumps)
            return;

        Dispatcher.UIThread.Post(() =>
        {
            if (node is null) return;

            var parentExpandable = node.Parent;
            if (parentExpandable is null) return;
        }, DispatcherPriority.ApplicationIdle);
    }

    private void Tag_EditableCell_Textbox_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        if (sender is not TextBox textBox)
            return;

        // The first Text assignment, where the old value is null, records the value the cell
        // editor started with.
        if (e.Property.Name == "Text" && e.OldValue is null && e.NewValue is string text)
        {
            _addressText = text;
        }

        if (e.Property.Name == "IsFocused" && e.NewValue is bool isFocused && !isFocused)
        {
            if (textBox.DataContext is RegisterTreeNode node)
            {
                // A re-sort is needed when the text changed, or when the tag is still being added,
                // which is also true when Tag is null.
                if ((_addressText != textBox.Text || node.Tag?.IsBeingAdded != false) &&
                    tagGrid.Source is not null)
                {
                    IColumn? sortedColumn = tagGrid.Source.Columns.FirstOrDefault(c => c.SortDirection is not null);
                    if (sortedColumn is null)
                        return;

                    // сброс выделения строки
                    tagGrid.RowSelection?.Clear();

                    // The selection is cleared first, and the re-sort is posted so it runs after
                    // the focus change and edit commit finish.
                    Dispatcher.UIThread.Post(() => { ResortAndRefocusGrid(sortedColumn, node); });
                }
            }
        }
    }

    private void Tag_EditableCell_TextBox_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            if (e.Source is TextBox textBox)
            {
                if (textBox.DataContext is RegisterTreeNode node)
                {
                    node.CancelEdit();
                    // ensure you're in the correct thread when updating the ItemsSource
                    Dispatcher.UIThread.InvokeAsync(async () =>
                    {
                        // allow the UI to update
                        await Task.Yield();

                        // The row being added is removed by deleting the current selection, so
                        // this depends on that row being the selected one.
                        if (DataContext is TcpSlaveDevicePresenter presenter &&
                            presenter.Context is TcpSlaveDeviceViewModel modbusViewModel)
                        {
                            if (modbusViewModel.TagIsBeingAdded)
                            {
                                modbusViewModel.RegisterMap?.DeleteSelectedTags();
                                modbusViewModel.TagIsBeingAdded = false;
                            }
                        }
                    }, DispatcherPriority.ApplicationIdle);
                }
            }
        }
    }

    private void TagContextMenu_Opened(object? sender, RoutedEventArgs e)
    {
        if (sender is ContextMenu contextMenu)
        {
            // One visible item is enough to keep the menu; if none is visible, it is closed so an
            // empty menu is not shown.
            foreach (MenuItem? item in contextMenu.Items)
            {
                if (item is { IsVisible: true })
                    return;
            }

            contextMenu.Close();
        }
    }

    private async void TagGrid_SizeChanged(object? sender, SizeChangedEventArgs e)
    {
        // Only height changes with focus inside the grid are handled.
        if (tagGrid.GetVisualDescendants().OfType<IInputElement>().FirstOrDefault(x => x.IsFocused) is not null && e.HeightChanged)
        {
            // Hiding and showing the grid forces it to lay out again; the posted Focus afterwards
            // puts keyboard focus back on its first focusable element.
            tagGrid.IsVisible = false;
            tagGrid.IsVisible = true;
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                tagGrid.GetVisualDescendants().OfType<IInputElement>().FirstOrDefault(x => x.Focusable)?
                    .Focus();
            }, DispatcherPriority.Render);
        }
    }

    private void TagGrid_SelectionChanging(object? sender, CancelEventArgs e)
    {
        // Moving focus to the grid's first focusable element takes focus off an open cell editor,
        // so that editor's focus-loss handling runs before the selection moves.
        IInputElement? el = tagGrid.GetVisualDescendants().OfType<IInputElement>().FirstOrDefault(x => x.Focusable);

        if (el is not null)
        {
            if (!el.IsFocused)
                el?.Focus();
        }

        // закрывает dropdown список
        foreach (var comboBox in
                 tagGrid.GetVisualDescendants().OfType<ComboBox>().Where(x => x.IsDropDownOpen == true))
        {
            comboBox.IsDropDownOpen = false;
        }
    }

    /// <summary>
    /// Recursively walks Parent links upward until it reaches a TreeDataGridTemplateCell, returning
    /// null at the root or on a null argument.
    /// </summary>
    private TreeDataGridTemplateCell FindParentTreeDataGridCell(dynamic visualElement)
    {
        if (visualElement == null)
            return null;

        dynamic visualElementParent;
        // Parent is resolved at run time through dynamic; an object without such a member throws
        // at binding, and that case ends the search with null.
        try
        {
            visualElementParent = visualElement.Parent;
        }
        catch
        {
            return null;
        }

        if (visualElementParent == null)
            return null;

        if (visualElementParent is TreeDataGridTemplateCell)
        {
            return (TreeDataGridTemplateCell)visualElementParent;
        }

        return FindParentTreeDataGridCell(visualElementParent);
    }

    private bool IsAnyPopupOpen(Visual visual)
    {
        // The search starts from the top level so popups anywhere in the window are found.
        var topLevel = TopLevel.GetTopLevel(visual);
        if (topLevel == null)
            return false;

        return FindOpenPopups(topLevel).Any();
    }

    /// <summary>
    /// Depth-first over visual children; because results are yielded lazily, Any() in
    /// IsAnyPopupOpen stops at the first open popup.
    /// </summary>
    private IEnumerable<Popup> FindOpenPopups(Visual visual)
    {
        foreach (var child in visual.GetVisualChildren())
        {
            if (child is Popup { IsOpen: true } popup)
            {
                yield return popup;
            }

            foreach (var nestedPopup in FindOpenPopups(child))
            {
                yield return nestedPopup;
            }
        }
    }

    private async void AddTagsButton_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            if (DataContext is not TcpSlaveDevicePresenter { Context: TcpSlaveDeviceViewModel modbusViewModel })
            {
                return;
            }

            // The dialogs are modal and need a Window as their owner; any other top level ends the
            // click.
            if (TopLevel.GetTopLevel(this) is not Window window)
                return;

            // Devices from a configurator get tags from a template dialog instead of the free-form
            // add dialog, and the method returns after it.
            if (modbusViewModel.IsImportedFromConfiguratorMode)
            {
                // Полученный из конфигуратора
                var templateDialogViewModel = modbusViewModel.CreateTemplateTagsDialogViewModel();
                var dialog = new TemplateTagsDialogView
                {
                    DataContext = templateDialogViewModel,
                    ShowInTaskbar = false,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };

                bool? dialogResult = await dialog.ShowDialog<bool?>(window);
                // The template view-model's subscriptions are released whatever the dialog
                // returned.
                templateDialogViewModel.ClearPropertyChangeSubscription();

                // Only an explicit true applies the selection; false, or null when the window is
                // just closed, changes nothing.
                if (dialogResult == true)
                {
                    modbusViewModel.ApplyTemplateTagsSelection(templateDialogViewModel);
                }

                return;
            }

            var dlgModel = modbusViewModel.CreateAddTagsDialogViewModel();
            var addDialog = new AddTagsSlaveDeviceDialogView
            {
                DataContext = dlgModel,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            var result = await addDialog.ShowDialog<bool?>(window);
            if (result == true)
            {
                // TagCount is held as text and parsed here; int.Parse throws on text that is not a
                // whole number, and the surrounding try catches it.
                modbusViewModel.AddTags(
                    dlgModel.LastStartAddress,
                    dlgModel.SelectedDataType,
                    int.Parse(dlgModel.TagCount),
                    dlgModel.SelectedFunction?.Name ?? string.Empty,
                    dlgModel.LastStartAddressName
                );
            }
        }
        catch (Exception ex)
        {
        }
    }

    /// <summary>
    /// Обновляет позицию и длину разделительной линии.
    /// </summary>
    private void ModbusScrollViewer_SizeChanged(object? sender, SizeChangedEventArgs e)
    {
        var pos = guardTimerHelpIcon.TranslatePoint(new Point(0, 0), modbusScrollViewer);
        if (pos is not null)
        {
            // The width is whatever is left right of the help icon after its width and the
            // separator's margins, floored at 0: 800 - 500 - 16 - 8 - 8 gives 268.
            guardTimerSeparator.Width = Math.Max(modbusScrollViewer.Bounds.Width - pos.Value.X - guardTimerHelpIcon.Width - guardTimerSeparator.Margin.Left - guardTimerSeparator.Margin.Right, 0);
        }

        // Keeps the grid no taller than the viewport minus its bottom margin, matching the cap set
        // in Control_SizeChanged.
        tagGrid.MaxHeight = modbusScrollViewer.Bounds.Height - tagGrid.Margin.Bottom;
    }
}
