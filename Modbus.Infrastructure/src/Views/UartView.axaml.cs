/*
 * Backs the serial-port settings layout, loading its declared controls on construction.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace Modbus.Infrastructure.Presentation.Views;

public partial class UartView : UserControl
{
    public UartView()
    {
        // Without this call the view shows none of its declared controls.
        InitializeComponent();
    }
}
