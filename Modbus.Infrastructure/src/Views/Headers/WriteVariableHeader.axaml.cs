/*
 * Shows the header's help popup while the pointer is over its icon and hides it when the pointer
 * leaves.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Modbus.Infrastructure.Properties;

namespace Modbus.Infrastructure.Presentation.Views.Headers;

public partial class WriteVariableHeader : UserControl
{
    public WriteVariableHeader()
    {
        // Loads the markup, which sets variableWritePopup before either pointer handler can use
        // it.
        InitializeComponent();
    }

    private void VariableWriteIcon_PointerEntered(object sender, PointerEventArgs e)
    {
        variableWritePopup.IsOpen = true;
    }

    private void VariableWriteIcon_PointerExited(object sender, PointerEventArgs e)
    {
        variableWritePopup.IsOpen = false;
    }
}
