/*
 * Code-behind for the dialog window: it loads the XAML layout and lets the custom title bar drag
 * the window.
 */
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Controls;
using Modbus.Infrastructure.Presentation.Controls;

namespace Modbus.Infrastructure.Presentation.Views.Dialogs;

public partial class AddTagsDialogView : Window
{
    public AddTagsDialogView()
    {
        InitializeComponent();
    }

    private void TitleBar_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // The window has no system title bar, so this press event is what starts a native window
        // move.
        BeginMoveDrag(e);
    }
}
