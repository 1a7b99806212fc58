/*
 * Dialog window that builds its own view model, binds it as the data context, and exposes the view
 * model's DontAskAgain flag to callers.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Modbus.Infrastructure.Presentation.ViewModels;

namespace Modbus.Infrastructure.Presentation.Views.Dialogs;

internal partial class ImportTagsDialogView : Window
{
    private readonly ImportTagsDialogViewModel _viewModel;

    public ImportTagsDialogView()
    {
        InitializeComponent();
        _viewModel = new ImportTagsDialogViewModel();
        DataContext = _viewModel;
    }

    /// <summary>
    /// Reads through to the view model on each access rather than caching the value.
    /// </summary>
    public bool DontAskAgain => _viewModel.DontAskAgain;
}
