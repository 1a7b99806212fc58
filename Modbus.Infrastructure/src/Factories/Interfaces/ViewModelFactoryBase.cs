/*
 * Base of the editor view-model factories: CreateViewModel makes an empty view model, Create makes
 * one and loads the aggregate into it.
 */
using Modbus.Infrastructure.Presentation.ViewModels;

namespace Modbus.Infrastructure.Presentation.Factories.Interfaces
{
    internal abstract class ViewModelFactoryBase<TModel, TViewModel>
        where TViewModel : ILoadableViewModel<TModel>
    {
        public abstract TViewModel CreateViewModel();

        public TViewModel Create(TModel model)
        {
            var viewModel = CreateViewModel();
            viewModel.Load(model);
            return viewModel;
        }
    }
}
