/*
 * Builds, in code, a delete entry for a list: a rounded border that highlights under the pointer,
 * holding a two-column grid with a localized caption and a smaller fixed hint. Each call returns a
 * new control tree, so no instance is shared between parents.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Modbus.Infrastructure.Properties;

namespace Modbus.Infrastructure.Presentation.Views;

public partial class TcpSlaveDeviceView : UserControl
{
    private static Control BuildDeleteItem()
    {
        // A fully transparent brush, rather than none, keeps the border hit-testable, so the
        // pointer-over state can fire across its whole area.
        var border = new Border
        {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(6, 0, 6, 0),
            Margin = new Thickness(20, 0, 6, 0),
            MinWidth = 334,
            MinHeight = 32
        };

        // The style is kept on the border's own Styles, so the hover colour travels with this
        // entry.
        var baseStyle = new Style(x => x.OfType<Border>());
        baseStyle.Setters.Add(new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFF)));
        border.Styles.Add(baseStyle);
        var hoverStyle = new Style(x => x.OfType<Border>().Class(":pointerover"));
        hoverStyle.Setters.Add(new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0xFF40444B)));
        border.Styles.Add(hoverStyle);

        // The star column gives the caption all spare width, and the Auto column fits the hint to
        // its text at the right edge.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto")
        };
        border.Child = grid;

        var caption = new TextBlock
        {
            Text = ModbusSlaveUILabels.Delete,
            FontSize = 14,
            Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        Grid.SetColumn(caption, 0);
        grid.Children.Add(caption);

        // Unlike the caption, this text is a fixed literal and is not localized.
        var hint = new TextBlock
        {
            Text = "Delete",
            FontSize = 12,
            Foreground = new ImmutableSolidColorBrush(0xFF9498A3),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(20, 0, 0, 0)
        };
        Grid.SetColumn(hint, 1);
        grid.Children.Add(hint);

        // Only the border is returned; the grid and texts are reached through it.
        return border;
    }
}
