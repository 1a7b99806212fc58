/*
 * Closes the dialog window that has this view model as its DataContext, with result true on
 * confirm and false on cancel. It also exposes a bindable DontAskAgain flag.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Linq;

namespace Modbus.Infrastructure.Presentation.ViewModels;

internal partial class ImportTagsDialogViewModel : ObservableObject
{
    /// <summary>
    /// The toolkit generates an observable DontAskAgain property from this field, and the flag
    /// starts false.
    /// </summary>
    [ObservableProperty]
    public bool _dontAskAgain = false;

    public ImportTagsDialogViewModel()
    {

    }

    [RelayCommand]
    public void ConfirmCommand()
    {
        if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime)
        {
            // The window is found by comparing each open window's DataContext with this instance,
            // so nothing happens if no window matches or the dialog has already closed.
            var window = lifetime.Windows.FirstOrDefault(w => w.DataContext == this);
            if (window != null)
            {
                // Close is posted to the UI thread, and the bool becomes the dialog result.
                Dispatcher.UIThread.Post(() => window.Close(true));
            }
        }
    }

    [RelayCommand]
    public void CancelCommand()
    {
        if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime)
        {
            var window = lifetime.Windows.FirstOrDefault(w => w.DataContext == this);
            if (window != null)
            {
                Dispatcher.UIThread.Post(() => window.Close(false));
            }
        }
    }
}
