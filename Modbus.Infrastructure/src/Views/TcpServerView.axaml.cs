/*
 * Code-behind that loads the paired markup defining the settings fields.
 */
using Avalonia.Controls;

using Avalonia.Markup.Xaml;

namespace Modbus.Infrastructure.Presentation.Views;

public partial class TcpServerView : UserControl
{
    public TcpServerView()
    {
        // Must run first, because the named boxes stay unset until the markup loads.
        InitializeComponent();
    }
}
