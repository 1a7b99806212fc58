namespace Modbus.Infrastructure.Presentation.ViewModels
{
    /// <summary>
    /// A view model told when its document closes.
    /// </summary>
    internal interface IClosable
    {
        void OnClosing();
    }
}
