/*
 * Builds three templates in code: an inline editor for tag cells, a control template for the
 * address expander cell, and a title row for the bitmask context menu. Each template binds to
 * data-context properties by name, so editor visibility, cell colour and title text follow the
 * view-model. Nothing in this file toggles them directly.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Avalonia.Xaml.Interactivity;
using Modbus.Infrastructure.Presentation.Behaviors;

namespace Modbus.Infrastructure.Presentation.Views;

/// <summary>
/// 串口从机设备视图
/// </summary>
public partial class SerialSlaveDeviceView : UserControl
{
    public SerialSlaveDeviceView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// 标签单元格的编辑模板
    /// </summary>
    private IDataTemplate CreateTagEditCellTemplate()
    {
        // Each use of the template builds a new Border that wraps a TextBox. The data parameter is
        // ignored, and every value comes through bindings against the cell's data context.
        return new FuncDataTemplate<object>((_, _) =>
        {
            var border = new Border();
            // While the pointer is over the cell, this style replaces the Border background with
            // the brush below.
            border.Styles.Add(new Style(x => x.OfType<Border>().Class(":pointerover"))
            {
                Setters =
                {
                    new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFF))
                }
            });

            var textBox = new TextBox();
            border.Child = textBox;

            // The binding is two-way, so text typed in the cell is written back to Tag on the data
            // context.
            textBox.Bind(TextBox.TextProperty, new Binding("Tag", BindingMode.TwoWay));
            textBox.Bind(LostFocusBehavior.LostFocusCommandProperty, new Binding("TagLostFocusCommand"));
            textBox.BorderThickness = new Thickness(0);
            textBox.Background = new ImmutableSolidColorBrush(0x00FFFFFF);
            textBox.Foreground = new ImmutableSolidColorBrush(0xFFC7C9CE);
            // Direct and Bubble routing let key presses raised on the text box reach
            // Tag_EditableCell_TextBox_KeyDown.
            textBox.AddHandler(InputElement.KeyDownEvent, Tag_EditableCell_TextBox_KeyDown,
                RoutingStrategies.Direct | RoutingStrategies.Bubble);
            textBox.VerticalAlignment = VerticalAlignment.Center;
            textBox.Padding = new Thickness(8, 5, 8, 5);
            // The editor is shown only while TagIsInEditMode is true. The wrapping Border stays in
            // the tree either way.
            textBox.Bind(Visual.IsVisibleProperty, new Binding("TagIsInEditMode"));

            // 获取焦点时全选文本
            Interaction.GetBehaviors(textBox).Add(new SelectAllOnFocusBehavior());

            // This style targets the PART_BorderElement Border inside the TextBox template, and
            // applies only while the box has focus, so the frame below appears only during
            // editing.
            textBox.Styles.Add(new Style(x => x.OfType<TextBox>().Class(":focus").Template().OfType<Border>().Name("PART_BorderElement"))
            {
                Setters =
                {
                    new Setter(Border.BorderThicknessProperty, new Thickness(1, 3, 1, 4)),
                    new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(0xFF5684DD)),
                    new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0xFF26282C)),
                    new Setter(Border.CornerRadiusProperty, new CornerRadius(0)),
                    new Setter(Layoutable.MarginProperty, new Thickness(0)),
                    new Setter(Decorator.PaddingProperty, new Thickness(8, 0, 8, 0))
                }
            });

            return border;
        });
    }

    /// <summary>
    /// 地址列展开单元格的控件模板
    /// </summary>
    private IControlTemplate CreateAddressExpanderCellTemplate()
    {
        // Registering CellBorder and PART_Content in the name scope lets the templated
        // TreeDataGridExpanderCell find these parts by name.
        return new FuncControlTemplate<TreeDataGridExpanderCell>((_, scope) =>
        {
            var cellBorder = new Border { Name = "CellBorder" };
            scope.Register("CellBorder", cellBorder);
            // The background is taken from the data context rather than from the cell, so its
            // colour follows AddressCellValidColor. Border brush, thickness and corner radius
            // still come from the templated cell.
            cellBorder.Bind(Border.BackgroundProperty, new Binding("AddressCellValidColor"));
            cellBorder.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
            cellBorder.Bind(Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty));
            cellBorder.Bind(Border.CornerRadiusProperty, new TemplateBinding(TemplatedControl.CornerRadiusProperty));
            cellBorder.Margin = new Thickness(0);
            cellBorder.Padding = new Thickness(0);

            var dockPanel = new DockPanel();
            cellBorder.Child = dockPanel;

            var expanderBorder = new Border();
            dockPanel.Children.Add(expanderBorder);
            DockPanel.SetDock(expanderBorder, Dock.Left);
            // The negated binding hides the chevron area while the address is being edited, which
            // lets the content take the whole row.
            expanderBorder.Bind(Visual.IsVisibleProperty, new Binding("!AddressIsInEditMode"));
            expanderBorder.Margin = new Thickness(6, 0, 6, 0);
            expanderBorder.Width = 12;
            expanderBorder.Height = 12;

            var expander = new ToggleButton();
            expanderBorder.Child = expander;
            // The as cast gives null when the resource is missing or is not a ControlTheme, and
            // the toggle then keeps its default theme.
            expander.Theme = this.FindResource("TreeDataGridExpandCollapseChevron") as ControlTheme;
            expander.Focusable = false;
            // The two-way binding makes a click on the chevron expand or collapse the row, and an
            // expansion changed elsewhere updates the toggle.
            expander.Bind(ToggleButton.IsCheckedProperty,
                new TemplateBinding(TreeDataGridExpanderCell.IsExpandedProperty) { Mode = BindingMode.TwoWay });
            expander.Bind(Visual.IsVisibleProperty, new TemplateBinding(TreeDataGridExpanderCell.ShowExpanderProperty));

            var content = new Decorator { Name = "PART_Content" };
            // This child is added last, so the DockPanel lets it fill the space to the right of
            // the expander.
            dockPanel.Children.Add(content);
            scope.Register("PART_Content", content);

            return cellBorder;
        });
    }

    /// <summary>
    /// 位掩码右键菜单的标题模板
    /// </summary>
    private IDataTemplate CreateBitmaskContextMenuTitleTemplate()
    {
        // Each use builds a rounded Border with minimum sizes around a two-column grid whose first
        // column stretches. Only column 0 is filled, with the text of BitmaskContextMenuTitle.
        return new FuncDataTemplate<object>((_, _) =>
        {
            var border = new Border
            {
                Background = new ImmutableSolidColorBrush(0x00FFFFFF),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(6, 0, 6, 0),
                Margin = new Thickness(20, 0, 6, 0),
                MinWidth = 334,
                MinHeight = 32
            };
            border.Styles.Add(new Style(x => x.OfType<Border>().Class(":pointerover"))
            {
                Setters =
                {
                    new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0xFF40444B))
                }
            });

            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            border.Child = grid;

            var title = new TextBlock
            {
                FontSize = 14,
                Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            Grid.SetColumn(title, 0);
            title.Bind(TextBlock.TextProperty, new Binding("BitmaskContextMenuTitle"));
            grid.Children.Add(title);

            return border;
        });
    }
}
