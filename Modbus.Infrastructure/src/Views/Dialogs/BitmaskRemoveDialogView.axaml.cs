/*
 * Confirmation window that keeps its markup's bitmask-removal texts or swaps in data-type-change
 * wording; the checkbox state lives in the view model and is read back through DontAskAgain.
 */
using Avalonia.Controls;
using Modbus.Infrastructure.Presentation.Enums;
using Modbus.Infrastructure.Presentation.ViewModels;
using Modbus.Infrastructure.Properties;

namespace Modbus.Infrastructure.Presentation.Views.Dialogs;

internal partial class BitmaskRemoveDialogView : Window
{
    private readonly BitmaskRemoveDialogViewModel _viewModel;

    /// <summary>
    /// No-argument calls resolve here, never to the optional-parameter overload.
    /// </summary>
    public BitmaskRemoveDialogView()
    {
        InitializeComponent();
        _viewModel = new BitmaskRemoveDialogViewModel();
        DataContext = _viewModel;
    }

    public BitmaskRemoveDialogView(BitmaskDialogType type = BitmaskDialogType.RemoveBitmask)
    {
        // Runs first because it creates the text blocks rewritten below.
        InitializeComponent();

        if (type == BitmaskDialogType.ChangeDataType)
        {
            Title = ModbusSlaveDeviceUILabels.ChangeTagDataTypeTitle;
            titleTextBlock.Text = ModbusSlaveDeviceUILabels.ChangeTagDataTypeTitle;
            messageTextBlock.Text = ModbusSlaveDeviceUILabels.ChangeTagDataTypeTooltip;
        }
        
        _viewModel = new BitmaskRemoveDialogViewModel();
        DataContext = _viewModel;
    }

    /// <summary>
    /// Follows the checkbox through its two-way binding.
    /// </summary>
    public bool DontAskAgain => _viewModel.DontAskAgain;
}
