/*
 * Wires the borderless add-tags dialog: it validates the bound view model once the window opens,
 * and lets its title bar drag the window.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using Modbus.Infrastructure.Presentation.ViewModels;

namespace Modbus.Infrastructure.Presentation.Views.Dialogs;

/// <summary>
/// Vista del diálogo para añadir tags a un SlaveDevice. Al abrirse el diálogo se validan los parámetros de entrada.
/// </summary>
public partial class AddTagsSlaveDeviceDialogView : Window
{
    public AddTagsSlaveDeviceDialogView()
    {
        InitializeComponent();
        // Validation hooks Opened instead of running here, so a DataContext assigned after
        // construction is already in place.
        Opened += AddTagsSlaveDeviceDialogView_Opened;
    }

    /// <summary>
    /// Al abrirse el diálogo valida los parámetros de entrada del ViewModel.
    /// </summary>
    private void AddTagsSlaveDeviceDialogView_Opened(object? sender, EventArgs e)
    {
        // A null or differently typed DataContext skips validation silently.
        if (DataContext is AddTagsSlaveDeviceDialogViewModel viewModel)
            viewModel.ValidateInputParameters();
    }

    // Evento PointerPressed añadido al tener el diálogo sin borde.
    private void TitleBar_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // The window has no system title bar to drag, so this starts the move by hand.
        this.BeginMoveDrag(e);
    }
}
