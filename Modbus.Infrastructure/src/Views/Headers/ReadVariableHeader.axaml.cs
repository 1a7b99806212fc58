/*
 * Opens the read-variable tooltip popup when the pointer enters the help icon and closes it when
 * the pointer leaves, so it shows only while hovering.
 */
using Avalonia.Controls;
using Avalonia.Input;

namespace Modbus.Infrastructure.Presentation.Views.Headers;

public partial class ReadVariableHeader : UserControl
{
	public ReadVariableHeader()
	{
		InitializeComponent();
	}

	private void VariableReadIcon_PointerEntered(object sender, PointerEventArgs e)
	{
		variableReadPopup.IsOpen = true;
	}

	private void VariableReadIcon_PointerExited(object sender, PointerEventArgs e)
	{
		variableReadPopup.IsOpen = false;
	}
}
