/*
 * Lets a press on the address label open or close the number-format drop-down beside it.
 */
using Avalonia.Controls;
using Avalonia.Input;

namespace Modbus.Infrastructure.Presentation.Views.Headers;

public partial class AddressHeader : UserControl
{
	public AddressHeader()
	{
		InitializeComponent();
	}

	private void AddressText_MousePressed(object sender, PointerPressedEventArgs e)
	{
		// Toggling rather than only opening means a second press on the label closes it.
		addressFormatBox.IsDropDownOpen = !addressFormatBox.IsDropDownOpen;
	}
}
