/*
 * Builds the cells of a device screen in code: a function column that shows either read-only text
 * or a dropdown of functions, and a register name column with a highlight background and a
 * tooltip. The dropdown handlers work as a pair. Opening a function list attaches a width handler
 * to the list's popup, and closing it detaches that handler again. The width handler sizes the
 * popup to its measured content plus a fixed allowance. Each template call returns a new control
 * tree whose values all come from bindings on the row's data context.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Avalonia.VisualTree;
using Modbus.Infrastructure.Presentation.Behaviors;
using Modbus.Infrastructure.Presentation.ViewModels;

namespace Modbus.Infrastructure.Presentation.Views;

public partial class TcpSlaveDeviceView : UserControl
{
    public TcpSlaveDeviceView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Looks up the first Popup in the combo box's visual tree, which is the one from its template,
    /// and subscribes the width handler. The matching close handler removes it, so repeated
    /// openings don't stack handlers.
    /// </summary>
    private void OnDataGridComboBoxDropDownOpened(object? sender, System.EventArgs e)
    {
        if (sender is ComboBox comboBox)
        {
            var popup = comboBox.FindDescendantOfType<Popup>();
            if (popup != null)
            {
                popup.Opened += OnPopupOpened;
                OnPopupOpened(popup, e);
            }
        }
    }

    private void OnDataGridComboBoxDropDownClosed(object? sender, System.EventArgs e)
    {
        if (sender is ComboBox comboBox)
        {
            var popup = comboBox.FindDescendantOfType<Popup>();
            if (popup != null)
            {
                popup.Opened -= OnPopupOpened;
            }
        }
    }

    private void OnPopupOpened(object? sender, System.EventArgs e)
    {
        if (sender is Popup popup && popup.Child is Control popupContent)
        {
            // Measuring with an unbounded size yields the content's natural width rather than the
            // width the combo box would impose. For example, content measuring 170 gives a popup
            // width of 200.
            popupContent.Measure(Size.Infinity);
            var desiredWidth = popupContent.DesiredSize.Width;

            // 添加滚动条宽度和边距
            desiredWidth += 30;

            if (desiredWidth > 0)
            {
                popup.Width = desiredWidth;
            }
        }
    }

    private Control BuildFunctionCell(INameScope nameScope)
    {
        // The label and the combo box share one grid cell, and which of them shows depends on
        // IsFunctionTextVisible and IsFunctionSelectable from the row.
        var label = new TextBlock
        {
            Background = new ImmutableSolidColorBrush(0x00FFFFFF),
            Foreground = new ImmutableSolidColorBrush(0xFFC7C9CE),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(16, 0, 16, 0)
        };
        label.Bind(TextBlock.TextProperty, new Binding("FunctionText"));
        label.Bind(IsVisibleProperty, new Binding("IsFunctionTextVisible"));

        // The closed box shows only the Name through its selection box template, while the open
        // list shows Name and Description for each item.
        var functionBox = new ComboBox
        {
            Name = "functionBox",
            MaxDropDownHeight = 200,
            BorderThickness = new Thickness(0),
            Background = new ImmutableSolidColorBrush(0x00FFFFFF),
            Foreground = new ImmutableSolidColorBrush(0xFFC7C9CE),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            SelectionBoxItemTemplate = new FuncDataTemplate<object>((_, _) => BuildFunctionSelectionBoxItem()),
            ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildFunctionItem())
        };
        // Registered in the cell's name scope so the control can be found by the name functionBox
        // within that cell.
        nameScope.Register("functionBox", functionBox);
        DockPanel.SetDock(functionBox, Dock.Left);
        functionBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("FunctionOptions"));
        functionBox.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedFunction"));
        functionBox.Bind(IsVisibleProperty, new Binding("IsFunctionSelectable"));
        ComboBoxScrollBehavior.SetDisableWheelSelection(functionBox, true);
        functionBox.DropDownOpened += OnDataGridComboBoxDropDownOpened;
        functionBox.DropDownClosed += OnDataGridComboBoxDropDownClosed;
        // Targets the PART_Popup inside the combo box template so the list opens directly below
        // the box with no vertical gap.
        functionBox.Styles.Add(new Style(x => x.OfType<ComboBox>().Template().OfType<Popup>().Name("PART_Popup"))
        {
            Setters =
            {
                new Setter(Popup.PlacementProperty, PlacementMode.Bottom),
                new Setter(Popup.VerticalOffsetProperty, 0d)
            }
        });

        var grid = new Grid();
        grid.Children.Add(label);
        grid.Children.Add(functionBox);

        return new Border { Child = grid };
    }

    private static Control BuildFunctionSelectionBoxItem()
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new Binding("Name"));
        return text;
    }

    private static Control BuildFunctionItem()
    {
        // Names sit in a fixed 80-unit column and descriptions take the rest, so descriptions line
        // up across items.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("80,*")
        };

        var name = new TextBlock
        {
            Foreground = new ImmutableSolidColorBrush(0xFFC8CBD1),
            FontSize = 14
        };
        Grid.SetColumn(name, 0);
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        grid.Children.Add(name);

        var description = new TextBlock
        {
            Foreground = new ImmutableSolidColorBrush(0xFFAFB2B9),
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(10, 0, 0, 0)
        };
        Grid.SetColumn(description, 1);
        description.Bind(TextBlock.TextProperty, new Binding("Description"));
        grid.Children.Add(description);

        return grid;
    }

    private IDataTemplate CreateRegisterNameTemplate()
    {
        // Each use of the template builds a new cell, and the template only accepts
        // RegisterTreeNode items.
        return new FuncDataTemplate<RegisterTreeNode>((_, _) => BuildRegisterNameCell());
    }

    private Control BuildRegisterNameCell()
    {
        var border = new Border();
        // While the pointer is over the cell, the border's background is set to a fixed brush. The
        // row highlight itself comes from the text block's Background binding below.
        border.Styles.Add(new Style(x => x.OfType<Border>().Class(":pointerover"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFF))
            }
        });

        var text = new TextBlock
        {
            Foreground = new ImmutableSolidColorBrush(0xFFC7C9CE),
            VerticalAlignment = VerticalAlignment.Center,
            Padding = new Thickness(8, 5, 8, 5)
        };
        text.Bind(TextBlock.TextProperty, new Binding("Name"));
        text.Bind(TextBlock.BackgroundProperty, new Binding("Background"));
        // The tooltip opens to the right of the name, shifted 10 units left, after a 150 ms hover.
        ToolTip.SetHorizontalOffset(text, -10);
        ToolTip.SetVerticalOffset(text, 0);
        ToolTip.SetPlacement(text, PlacementMode.Right);
        ToolTip.SetShowDelay(text, 150);

        // Uses the TransparentToolTip theme from resources. If the lookup finds no ControlTheme,
        // the cast yields null and the theme stays unset.
        var toolTip = new ToolTip
        {
            Theme = this.FindResource("TransparentToolTip") as ControlTheme
        };
        toolTip.Bind(ContentControl.ContentProperty, new Binding("ToolTip"));
        ToolTip.SetTip(text, toolTip);

        border.Child = text;
        return border;
    }

    private IDataTemplate CreateRegisterValueTemplate()
    {
        // Value cells follow the same pattern, with one new control per use, built by
        // BuildRegisterValueCell.
        return new FuncDataTemplate<RegisterTreeNode>((_, _) => BuildRegisterValueCell());
    }
}
