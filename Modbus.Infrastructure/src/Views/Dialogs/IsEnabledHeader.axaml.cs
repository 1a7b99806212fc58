/*
 * Loads the header markup: a caption and a checkbox bound at runtime to IsAllEnabled.
 */
using Avalonia.Controls;

namespace Modbus.Infrastructure.Presentation.Views.Dialogs;

internal partial class IsEnabledHeader : UserControl
{
	public IsEnabledHeader()
	{
		// Without this call the header shows nothing.
		InitializeComponent();
	}
}
