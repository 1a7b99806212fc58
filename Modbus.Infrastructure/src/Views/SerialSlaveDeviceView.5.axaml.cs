/*
 * Builds the delete entry for a subordinate device's menu in code rather than markup, while the
 * constructor only loads the view's markup. The entry is a rounded border that is transparent by
 * default and turns dark grey under the pointer. Inside it, a two-column grid places the
 * translated caption against a fixed key hint.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Modbus.Infrastructure.Properties;

namespace Modbus.Infrastructure.Presentation.Views
{
    public partial class SerialSlaveDeviceView : UserControl
    {
        public SerialSlaveDeviceView()
        {
            InitializeComponent();
        }

        // Menu entry for deleting the device: caption on the left, key hint on the right.
        private static Control BuildDeleteItem()
        {
            var border = new Border
            {
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(6, 0, 6, 0),
                Margin = new Thickness(20, 0, 6, 0),
                MinWidth = 334,
                MinHeight = 32
            };

            // Set at template priority so that the pointer-over style can replace it.
            border.SetValue(Border.BackgroundProperty, (IBrush)new ImmutableSolidColorBrush(0x00FFFFFFu), BindingPriority.Template);

            // Because this style sits in the border's own Styles, it matches the border itself;
            // when the pointer leaves, its setter lapses and the transparent template-priority
            // value shows again.
            border.Styles.Add(new Style(x => x.OfType<Border>().Class(":pointerover"))
            {
                Setters =
                {
                    new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0xFF40444Bu))
                }
            });

            // The Auto column is sized to the hint's text, and the star column gives the caption
            // all remaining width, so a long caption cannot push the hint out.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto")
            };
            border.Child = grid;

            var caption = new TextBlock
            {
                Text = ModbusSlaveUILabels.Delete,
                FontSize = 14,
                Foreground = new ImmutableSolidColorBrush(0xFFFFFFFFu),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            Grid.SetColumn(caption, 0);
            grid.Children.Add(caption);

            // This label is a fixed key name and is not translated like the caption; its 20-pixel
            // left margin keeps a gap from the caption.
            var keyHint = new TextBlock
            {
                Text = "Delete",
                FontSize = 12,
                Foreground = new ImmutableSolidColorBrush(0xFF9498A3u),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(20, 0, 0, 0)
            };
            Grid.SetColumn(keyHint, 1);
            grid.Children.Add(keyHint);

            return border;
        }
    }
}
