/*
 * Base for view models that report exceptions instead of throwing them: each TryCatch variant runs
 * the given delegate and sends any exception to the error channel. The value-returning variants
 * return default after a failure.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using EditorModule.MessageSystem;

namespace Modbus.Infrastructure.Presentation.ViewModels.Base;

internal class BaseViewModel : ObservableObject, IClosable
{
    #region Services

    protected readonly IErrorChannel _errorChannel;
    #endregion
    public BaseViewModel(IErrorChannel errorChannel)
    {
        _errorChannel = errorChannel;
    }

    #region TryCatching
    protected void TryCatch(Action action)
    {
        try
        {
            action.Invoke();
        }
        catch (Exception ex)
        {
            // The exception is not rethrown, so callers such as property setters carry on as if
            // the call had finished.
            _errorChannel.Send(ex);
        }
    }

    protected T? TryCatch<T>(Func<T> func)
    {
        try
        {
            return func.Invoke();
        }
        catch (Exception ex)
        {
            _errorChannel.Send(ex);
            return default;
        }
    }

    protected async Task TryCatchAsync(Func<Task> action)
    {
        try
        {
            await action.Invoke();
        }
        catch (Exception ex)
        {
            // The async variants await the send, so the returned task completes only after the
            // error has been reported.
            await _errorChannel.Send(ex);
        }
    }

    protected async Task<T?> TryCatchAsync<T>(Func<Task<T>> action)
    {
        try
        {
            return await action.Invoke();
        }
        catch (Exception ex)
        {
            await _errorChannel.Send(ex);
            return default;
        }
    }
    #endregion

    public virtual void OnClosing()
    {
        // Does nothing by default; derived classes may override
    }
}
