/*
 * Wheel-down over the device table is caught on its tunnel route and applied to the outer scroll
 * viewer until the table's top reaches the viewport top; after that, and for wheel-up, the table
 * gets the event.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace Modbus.Infrastructure.Presentation.Views
{
    public partial class ModbusMasterTcpView : UserControl
    {
        public ModbusMasterTcpView()
        {
            InitializeComponent();

            // Tunnel routing runs this handler before the grid sees the wheel event, so the page
            // can take it first.
            deviceGrid.AddHandler(
                InputElement.PointerWheelChangedEvent,
                (s, e) =>
                {
                    const double scrollSpeed = 50;
                    var scrollY = e.Delta.Y * scrollSpeed;

                    // 获取表格在滚动视口坐标系中的实际位置（相对于滚动容器的起点）
                    var translated = deviceGrid.TranslatePoint(
                        new(0, 0),
                        modbusScrollViewer);

                    if (!translated.HasValue) return;

                    var treeStartY = translated.Value.Y;

                    // 物理边界检测（允许穿透表格的overscroll）
                    if (scrollY * -1 > treeStartY)  // 滚动到底部时强制置0位移量
                    {
                        // Clamps the step so the table's top stops at the viewport top. For
                        // example, Delta.Y -1 gives -50, and with treeStartY 30 it becomes -30.
                        scrollY = treeStartY * -1;
                    }

                    if (scrollY < 0)
                    {
                        modbusScrollViewer.Offset = modbusScrollViewer.Offset.WithY(
                            modbusScrollViewer.Offset.Y - scrollY);

                        e.Handled = true;
                    }
                },
                RoutingStrategies.Tunnel);
        }
    }
}
