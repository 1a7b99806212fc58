/*
 * Wheel scrolling over the device grid first moves the outer page down until the grid's top
 * reaches the viewer's top, and only then lets the grid scroll its rows.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace Modbus.Infrastructure.Presentation.Views;

public partial class ModbusMasterSerialView : UserControl
{
    public ModbusMasterSerialView()
    {
        this.InitializeComponent();
        // Tunnel routing runs this before the grid's own scrolling sees the event, so marking it
        // handled keeps the rows still.
        deviceGrid.AddHandler(PointerWheelChangedEvent, (sender, e) =>
        {
            const int scrollMultiply = 50;
            var delta = e.Delta.Y * scrollMultiply;

            // calculate max scroll in the inner grid viewport
            var translatePoint = deviceGrid.TranslatePoint(new Point(0, 0), modbusScrollViewer);
            if (translatePoint is null) return;
            
            var maxScroll = translatePoint.Value.Y;
            
            // Example: wheel down gives Delta.Y -1 and delta -50; with the grid top 30 px below
            // the viewer top, delta is clamped to -30.
            if (delta*-1 > maxScroll)
                // (this is weird) the scroll delta needs to be modified to prevent the "bouncing" effect when 
                // scrolling down on the inner tree datagrid
                delta = maxScroll*-1;
            
            // only processing the ScrollViewer event forward when in negative range
            if (delta < 0)
            {
                modbusScrollViewer.Offset = modbusScrollViewer.Offset.WithY(modbusScrollViewer.Offset.Y - delta);
                e.Handled = true;
            }

        }, RoutingStrategies.Tunnel, handledEventsToo: false);
    }
}
