/*
 * Code-behind whose constructor only loads the panel's markup-defined layout.
 */
using Avalonia.Controls;

namespace Modbus.Infrastructure.Presentation.Views;

public partial class UartDeviceView : UserControl
{
    public UartDeviceView()
    {
        // Without this call the control shows no markup content.
        InitializeComponent();
    }
}
