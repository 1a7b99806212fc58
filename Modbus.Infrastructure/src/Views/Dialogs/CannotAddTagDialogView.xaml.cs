/*
 * Code-behind for the tag-limit warning window: the constructor builds the XAML layout, which
 * reads its text from static resources, and the single button's click handler closes the window.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Modbus.Application.Properties;
using Modbus.Infrastructure.Properties;

namespace Modbus.Infrastructure.Presentation.Views.Dialogs;

/// <summary>
/// Displays a small rounded-corner dialog with a warning icon, a title and a message
/// telling the user that the register map has no space left for tags,
/// with a single confirm button.
/// </summary>
internal partial class CannotAddTagDialogView : Window
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CannotAddTagDialogView"/> class.
    /// </summary>
    public CannotAddTagDialogView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The XAML's Click attribute wires this handler by name, so renaming it means changing the
    /// markup too.
    /// </summary>
    private void Ok_Button_Click(object? sender, RoutedEventArgs e)
    {
        // Closes without a result value. The button is IsDefault, so pressing Enter also lands
        // here.
        Close();
    }
}
