/*
 * Runs the add-tag workflow for the register-tag grid. A press on the add row asks the view model
 * to append a tag. Then, across successive dispatcher posts, the view selects the new row and
 * scrolls both scroll viewers to their ends so the row gets realized. Last, it finds the row's
 * address text block, focuses the enclosing cell and starts editing it. The _skipSelectionJumps
 * flag is raised before the first post and lowered just before AddLastTag runs.
 * AdjustGridHeight reserves room below the grid for the horizontal scrollbar, and the
 * static helpers build converters, a borderless tooltip theme and a highlight border.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Modbus.Infrastructure.Presentation.Converters;
using Modbus.Infrastructure.Presentation.Presenters;
using Modbus.Infrastructure.Presentation.ViewModels;
using System.Linq;
using System.Reflection;

namespace Modbus.Infrastructure.Presentation.Views;

public partial class SerialSlaveDeviceView : UserControl
{
    /// <summary>
    /// Each nested post runs at ApplicationIdle after the previous one's layout work, so the tag
    /// exists, is selected and is realized before the cell search starts.
    /// </summary>
    private void AddTag_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        // Immediately suppress default row/cell selection behavior
        e.Handled = true;
        
        // The flag is cleared again inside the first post, so it only holds between this press and
        // AddLastTag.
        _skipSelectionJumps = true; // Prevent future jumps from preset behavior

        // Post selection steps off the original input context to avoid frozen state
        Dispatcher.UIThread.Post(() =>
        {
            // If the grid's DataContext is not a presenter whose Context is the view model, no tag
            // is added and _skipSelectionJumps stays true.
            if (tagGrid.DataContext is not SerialSlaveDevicePresenter presenter || presenter.Context is not SerialSlaveDeviceViewModel vm) return;

            _skipSelectionJumps = false; // Resume selection changes
            vm.AddLastTag(); // Internal selection changes can now proceed

            // Post scrolling logic to give tree time to update layout
            Dispatcher.UIThread.Post(() =>
            {
                // Source and RowSelection can be null before the grid is bound. In that case the
                // tag is added but not selected, scrolled to or edited. With three tags plus the
                // trailing add row, Count is 4, so index 2 is the newest tag.
                if (tagGrid.Source is null || tagGrid.RowSelection is null) return;

                // The last node with a tag will always be at index Count - 2, since the final node has no tag (it is always the 'add' node for users)
                // LastNodeWithTag is used below so using its index is a simple and efficient way to get it
                int lastNodeWithTagIndex = tagGrid.Source.Items.Count() - 2;

                // In case the new tag remains off-screen even after scrolling to end, set selected index and whole path here
                tagGrid.RowSelection.SelectedIndex = lastNodeWithTagIndex;

                // LastNodeWithTag is used to match the new node (which is not yet in scope) with its rendered controls
                object lastNodeWithTag = tagGrid.Source.Items.ElementAt(lastNodeWithTagIndex);

                _tagGridScrollViewer?.ScrollToEnd(); // Scroll horizontally to end if needed
                modbusScrollViewer.ScrollToEnd();    // Scroll vertically to end (to force realization of new tag in case it's still off screen)

                // This third post runs after the scroll has produced a layout pass, so the new
                // row's controls can be found in the visual tree.
                Dispatcher.UIThread.Post(() =>
                {
                    // Do not execute begin-edit logic unless tag is being added
                    if (DataContext is not SerialSlaveDevicePresenter presenter || presenter.Context is not SerialSlaveDeviceViewModel vm || !vm.TagIsBeingAdded)
                    {
                        return;
                    }

                    // Get the newly added tag node (from ElementAt above)
                    var addressTextBlock = tagGrid.GetVisualDescendants()
                        .OfType<TextBlock>()
                        .LastOrDefault(x => x?.DataContext == lastNodeWithTag && x?.Name == "displayAddressTextBlock");

                    // LastOrDefault yields null when no realized address TextBlock has the new
                    // item as its DataContext. If several match, it takes the last one in
                    // visual-tree order.
                    var targetCell = FindParentTreeDataGridCell(addressTextBlock);

                    // Returning here leaves the new row selected and scrolled into view but not in
                    // edit mode.
                    if (targetCell is null) return;

                    // Focus is set first so the edit starts in the focused cell. BeginEdit is
                    // non-public on TreeDataGridCell, so it is looked up by reflection. If
                    // GetMethod finds nothing, the ?. skips the call without error.
                    targetCell.Focus();
                    typeof(TreeDataGridCell).GetMethod("BeginEdit", BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(targetCell, null);
                }, DispatcherPriority.ApplicationIdle);
            }, DispatcherPriority.ApplicationIdle);
        });
    }

    /// <summary>
    /// Adds a bottom margin under the grid while modbusScrollViewer can scroll horizontally, and
    /// removes it otherwise. Margin and MaxHeight are only written when the margin actually has to
    /// change.
    /// </summary>
    private void AdjustGridHeight()
    {
        // Device-independent height reserved below the grid for the scrollbar.
        int horizontalScrollBarHeight = 16;

        // ScrollBarMaximum.X is above zero only when the content is wider than the viewport. A
        // negative value matches neither branch and leaves the layout untouched.
        if (modbusScrollViewer.ScrollBarMaximum.X > 0)
        {
            // Add height for the separate horizontal scrollbar below tagGrid
            if (tagGrid.Margin.Bottom != horizontalScrollBarHeight)
            {
                tagGrid.Margin = new Thickness(0, 0, 0, horizontalScrollBarHeight);

                // MaxHeight subtracts the new margin so the grid plus margin fit the viewer. For
                // example, a 400-high viewer gives 400 - 16 = 384.
                tagGrid.MaxHeight = modbusScrollViewer.Bounds.Height - tagGrid.Margin.Bottom;
            }
        }
        else if (modbusScrollViewer.ScrollBarMaximum.X == 0)
        {
            // Reset margin when no horizontal scrolling needed
            if (tagGrid.Margin.Bottom != 0)
            {
                tagGrid.Margin = new Thickness(0, 0, 0, 0);

                // With the margin back at 0, MaxHeight equals the viewer's full height.
                tagGrid.MaxHeight = modbusScrollViewer.Bounds.Height - tagGrid.Margin.Bottom;
            }
        }
    }

    // This method addresses an issue where a newly added tag remains off-screen (and thus is not realized) until grid is manually scrolled
    // Position is preserved and begin edit can continue if the new tag was realized
    private void JumpToGridEnd()
    {
        // Runs the same steps as the first post of AddTag_PointerPressed, but directly in the
        // caller's turn. If the check fails, no tag is added.
        if (tagGrid.DataContext is not SerialSlaveDevicePresenter presenter || presenter.Context is not SerialSlaveDeviceViewModel vm) return;

        _skipSelectionJumps = false; // Resume selection changes
        vm.AddLastTag(); // Internal selection changes can now proceed

        // Post logic to give tree time to update layout
        Dispatcher.UIThread.Post(() => {
            // The index is Count - 2, the last tag before the add row, exactly as in
            // AddTag_PointerPressed.
            if (tagGrid.Source is null || tagGrid.RowSelection is null) return;

            // The last node with a tag will always be at index Count - 2, since the final node has no tag (it is always the 'add' node for users)
            // LastNodeWithTag is used below so using its index is a simple and efficient way to get it
            int lastNodeWithTagIndex = tagGrid.Source.Items.Count() - 2;

            // In case the new tag remains off-screen even after scrolling to end, set selected index and whole path here
            tagGrid.RowSelection.SelectedIndex = lastNodeWithTagIndex;

            // LastNodeWithTag is used to match the new node (which is not yet in scope) with its rendered controls
            object lastNodeWithTag = tagGrid.Source.Items.ElementAt(lastNodeWithTagIndex);

            _tagGridScrollViewer?.ScrollToEnd(); // Scroll horizontally to end if needed
            modbusScrollViewer.ScrollToEnd();    // Scroll vertically to end (to force realization of new tag in case it's still off screen)

            Dispatcher.UIThread.Post(() => {
                // TagIsBeingAdded is read when this post runs, not when it was queued, so an add
                // that has ended by then leaves the cell unedited.
                if (DataContext is not SerialSlaveDevicePresenter presenter || presenter.Context is not SerialSlaveDeviceViewModel vm || !vm.TagIsBeingAdded)
                {
                    return;
                }

                // Get the newly added tag node (from ElementAt above)
                var addressTextBlock = tagGrid.GetVisualDescendants()
                    .OfType<TextBlock>()
                    .LastOrDefault(x => x?.DataContext == lastNodeWithTag && x?.Name == "displayAddressTextBlock");

                // A null result here also ends the method through the null check below.
                var targetCell = FindParentTreeDataGridCell(addressTextBlock);

                if (targetCell is null) return;

                targetCell.Focus();
                typeof(TreeDataGridCell).GetMethod("BeginEdit", BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(targetCell, null);
            }, DispatcherPriority.ApplicationIdle);
        }, DispatcherPriority.ApplicationIdle);
    }

    // This method is intended to facilitate changing focus to a specific TreeDataGridCell AFTER layout cycles are complete
    private void JumpToNodeWithTag()
    {
        // Adds no tag. Selection and both scrolls happen immediately, and only the cell search is
        // deferred.
        if (tagGrid.Source is null || tagGrid.RowSelection is null) return;

        // Same Count - 2 position as above: the last tag before the add row.
        int lastNodeWithTagIndex = tagGrid.Source.Items.Count() - 2;

        tagGrid.RowSelection.SelectedIndex = lastNodeWithTagIndex;

        // Captured now so the deferred search can match TextBlocks whose DataContext is exactly
        // this item.
        object nodeWithTag = tagGrid.Source.Items.ElementAt(lastNodeWithTagIndex);

        _tagGridScrollViewer?.ScrollToEnd();
        modbusScrollViewer.ScrollToEnd();

        // Defer control find logic to allow tree to finish layout
        Dispatcher.UIThread.Post(() => {
            // Here the view's own DataContext is checked, not the grid's, together with
            // TagIsBeingAdded at the time the post runs.
            if(DataContext is not SerialSlaveDevicePresenter presenter || presenter.Context is not SerialSlaveDeviceViewModel vm || !vm.TagIsBeingAdded)
            {
                return;
            }

            var addressTextBlock = tagGrid.GetVisualDescendants()
                .OfType<TextBlock>()
                .LastOrDefault(x => x?.DataContext == nodeWithTag && x?.Name == "displayAddressTextBlock");

            var targetCell = FindParentTreeDataGridCell(addressTextBlock);

            if (targetCell is null) return;

            // Set focus first then proceed to BeginEdit
            targetCell.Focus();
            typeof(TreeDataGridCell).GetMethod("BeginEdit", BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(targetCell, null);
        }, DispatcherPriority.ApplicationIdle);
    }

    // Converters used by the view's bindings
    private static object[] CreateConverters() => new object[]
    {
        new EnumToLocalizedStringConverter(),
        new EnumEqualsConverter(),
        new BoolToHorizontalAlignmentConverter(),
        new BoolToInvalidTagConverter(),
        new BoolToExpanderTextConverter(),
        new BoolToBackgroundConverter(),
        new BoolMultiConverter(),
    };

    // Transparent, borderless tooltip that only presents its content
    private static ControlTheme CreateToolTipTheme()
    {
        // A theme built for ToolTip, meant to be assigned to a tooltip's Theme.
        var theme = new ControlTheme(typeof(ToolTip));

        // Background, border and padding are all cleared so the tooltip adds no visible frame
        // around its content.
        theme.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent));
        theme.Setters.Add(new Setter(TemplatedControl.BorderBrushProperty, Brushes.Transparent));
        theme.Setters.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)));
        theme.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(0)));
        // The template replaces the default chrome with a bare ContentPresenter. Its Content is
        // template-bound to the tooltip's Content, so whatever is set as the tip is drawn as it
        // is, with no surrounding box.
        theme.Setters.Add(new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate<ToolTip>((_, _) => new ContentPresenter
        {
            Background = Brushes.Transparent,
            BorderBrush = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Padding = new Thickness(0),
            [!ContentPresenter.ContentProperty] = new TemplateBinding(ContentControl.ContentProperty),
        })));

        return theme;
    }

    // Non-interactive outline drawn with the pressed button foreground
    private Border CreateHighlightBorder() => new Border
    {
        BorderBrush = this.FindResource("TextControlButtonForegroundPressed") as IBrush,
        Background = Brushes.Transparent,
        BorderThickness = new Thickness(2),
        IsHitTestVisible = false,
        Padding = new Thickness(0),
    };
}
