using Avalonia.Controls;

namespace Modbus.Infrastructure.Presentation.Views;

public partial class TcpSlaveDeviceView : UserControl
{
}
