/*
 * Builds, in code, the controls for one view's grid cells and tree entries. The function cell
 * layers a read-only label and a function picker in the same grid cell, each shown or hidden by
 * its own bound flag. The picker's list rows and its closed box come from two further builders.
 * The register builders make a named, hover-tipped entry for each register tree node. Every
 * builder ignores the item passed to its template and binds by property name, so values come from
 * whatever object is the control's inherited data context.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Modbus.Infrastructure.Presentation.Behaviors;
using Modbus.Infrastructure.Presentation.ViewModels;

namespace Modbus.Infrastructure.Presentation.Views
{
    public partial class SerialSlaveDeviceView : UserControl
    {
        /// <summary>
        /// The label and the combo box share one grid cell with no row or column set, so they
        /// overlap. The view model must keep IsFunctionReadOnly and IsFunctionEditable opposite, or
        /// both show at once, or neither does.
        /// </summary>
        private Control BuildFunctionCell(INameScope nameScope)
        {
            var border = new Border();
            var grid = new Grid();
            border.Child = grid;

            var functionText = new TextBlock
            {
                Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
                Foreground = new ImmutableSolidColorBrush(0xFFC7C9CEu),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(16, 0, 16, 0)
            };
            functionText[!TextBlock.TextProperty] = new Binding("FunctionName");
            functionText[!Visual.IsVisibleProperty] = new Binding("IsFunctionReadOnly");
            grid.Children.Add(functionText);

            var functionBox = new ComboBox
            {
                Name = "functionBox",
                MaxDropDownHeight = 200,
                BorderThickness = new Thickness(0),
                Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
                Foreground = new ImmutableSolidColorBrush(0xFFC7C9CEu),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            grid.Children.Add(functionBox);
            // The name is fixed, so each cell instance needs its own scope. A null scope skips
            // registration, and the box then can't be found by name.
            nameScope?.Register("functionBox", functionBox);
            DockPanel.SetDock(functionBox, Dock.Left);
            functionBox[!ItemsControl.ItemsSourceProperty] = new Binding("AvailableFunctions");
            functionBox[!SelectingItemsControl.SelectedItemProperty] = new Binding("SelectedFunction");
            functionBox[!Visual.IsVisibleProperty] = new Binding("IsFunctionEditable");
            // Stops the mouse wheel from changing the selection while the pointer is over the
            // closed box, so scrolling the grid doesn't edit rows by accident.
            ComboBoxScrollBehavior.SetDisableWheelSelection(functionBox, true);
            functionBox.DropDownOpened += OnDataGridComboBoxDropDownOpened;
            functionBox.DropDownClosed += OnDataGridComboBoxDropDownClosed;
            // The closed box shows only the code. Each open-list row shows the code and the
            // description.
            functionBox.SelectionBoxItemTemplate = new FuncDataTemplate<object>((item, scope) => BuildFunctionSelectionBoxItem());
            functionBox.ItemTemplate = new FuncDataTemplate<object>((item, scope) => BuildFunctionItem());
            // Targets the popup inside the combo box's own template and pins the list directly
            // below the box with no gap.
            functionBox.Styles.Add(new Style(x => x.OfType<ComboBox>().Template().OfType<Popup>().Name("PART_Popup"))
            {
                Setters =
                {
                    new Setter(Popup.PlacementProperty, PlacementMode.Bottom),
                    new Setter(Popup.VerticalOffsetProperty, 0d)
                }
            });

            return border;
        }

        private static Control BuildFunctionSelectionBoxItem()
        {
            var text = new TextBlock();
            text[!TextBlock.TextProperty] = new Binding("Code");
            return text;
        }

        /// <summary>
        /// The 80-pixel first column lines up the codes in every row. The star column gives the
        /// description whatever width is left.
        /// </summary>
        private static Control BuildFunctionItem()
        {
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(new GridLength(80, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star))
                }
            };

            var code = new TextBlock
            {
                Foreground = new ImmutableSolidColorBrush(0xFFC8CBD1u),
                FontSize = 14
            };
            Grid.SetColumn(code, 0);
            code[!TextBlock.TextProperty] = new Binding("Code");
            grid.Children.Add(code);

            var description = new TextBlock
            {
                Foreground = new ImmutableSolidColorBrush(0xFFAFB2B9u),
                FontSize = 12,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(10, 0, 0, 0)
            };
            Grid.SetColumn(description, 1);
            description[!TextBlock.TextProperty] = new Binding("Description");
            grid.Children.Add(description);

            return grid;
        }

        private IDataTemplate CreateRegisterNodeTemplate()
        {
            return new FuncDataTemplate<RegisterTreeNode>((node, scope) => BuildRegisterNode());
        }

        private Control BuildRegisterNode()
        {
            var border = new Border();
            // The hover setter gives the border a fully transparent background (the alpha byte is
            // zero). Any hover background from an outer style is replaced, and the look stays the
            // same on hover.
            border.Styles.Add(new Style(x => x.OfType<Border>().Class(":pointerover"))
            {
                Setters =
                {
                    new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu))
                }
            });

            var text = new TextBlock();
            border.Child = text;
            text[!TextBlock.TextProperty] = new Binding("Name");
            // The highlight comes from the node itself, so each register can be coloured on its
            // own.
            text[!TextBlock.BackgroundProperty] = new Binding("HighlightBrush");
            text.Foreground = new ImmutableSolidColorBrush(0xFFC7C9CEu);
            text.VerticalAlignment = VerticalAlignment.Center;
            text.Padding = new Thickness(8, 5, 8, 5);
            // Places the tip to the right of the text and shifted by the given offsets. It appears
            // after 150 milliseconds.
            ToolTip.SetHorizontalOffset(text, -10);
            ToolTip.SetVerticalOffset(text, 32);
            ToolTip.SetPlacement(text, PlacementMode.Right);
            ToolTip.SetShowDelay(text, 150);

            var toolTip = new ToolTip
            {
                Theme = this.FindResource("TransparentToolTip") as ControlTheme
            };
            toolTip[!ContentControl.ContentProperty] = new Binding("ToolTipText");
            ToolTip.SetTip(text, toolTip);

            return border;
        }

        /// <summary>
        /// Like the node template, it makes a new control for every RegisterTreeNode and ignores
        /// the node argument; bindings resolve against the node through the data context.
        /// </summary>
        private IDataTemplate CreateRegisterNodeCellTemplate()
        {
            return new FuncDataTemplate<RegisterTreeNode>((node, scope) => BuildRegisterNodeCell());
        }
    }
}
