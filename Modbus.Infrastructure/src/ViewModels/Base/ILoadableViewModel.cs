namespace Modbus.Infrastructure.Presentation.ViewModels
{
    /// <summary>
    /// A view model that shows one aggregate, given to it by Load.
    /// </summary>
    internal interface ILoadableViewModel<TModel>
    {
        void Load(TModel model);
    }
}
