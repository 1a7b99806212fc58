/*
 * View model for a yes/no dialog about removing bitmasks that also exposes a DontAskAgain checkbox
 * state. Confirm and cancel close the window whose DataContext is this instance, with true or
 * false as the dialog result, and post the close to the UI thread. If there is no desktop lifetime
 * or no matching window, they do nothing.
 */
namespace Modbus.Infrastructure.Presentation.ViewModels;

using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;

using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;

internal partial class BitmaskRemoveDialogViewModel : ObservableObject
{
    /// <summary>
    /// The generated DontAskAgain property raises change notification for the checkbox binding.
    /// </summary>
    [ObservableProperty]
    public bool _dontAskAgain;
    public BitmaskRemoveDialogViewModel()
    {
    }

    [RelayCommand]
    public void ConfirmCommand()
    {
        if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // Поиск окна по DataContext
            var window = desktop.Windows.FirstOrDefault(w => w.DataContext == this);

            if (window != null)
            {
                Dispatcher.UIThread.Post(() => window.Close(true));
            }
        }
    }

    [RelayCommand]
    public void CancelCommand()
    {
        if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var window = desktop.Windows.FirstOrDefault(w => w.DataContext == this);
            if (window != null)
            {
                Dispatcher.UIThread.Post(() => window.Close(false));
            }
        }
    }
}
