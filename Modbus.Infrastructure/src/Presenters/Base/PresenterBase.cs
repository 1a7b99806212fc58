/*
 * Shared base for editor tabs. It pairs one component's view model with its domain controller,
 * keeps the view model in step with controller events for that component, and keeps the tab title
 * in step with the view model. Saved, loaded and renamed notifications look up the model by id
 * through the derived GetModelFromController and push it into the view model. View model property
 * changes drive the title. Every subscription made in the constructor is undone in OnClose, which
 * must run so the controller stops holding the document.
 */
using Modbus.Domain.Aggregates.Base;
using Modbus.Infrastructure.Presentation.ViewModels;
using Modbus.Infrastructure.Presentation.ViewModels.Base;
using EditorModule.MessageSystem;
using CommunityToolkit.Mvvm.ComponentModel;
using Modbus.Application.Controllers.Base;

namespace Modbus.Infrastructure.Presentation.Presenters.Base
{
    internal abstract class PresenterBase<TModel, TViewModel, TController> : TabDocument
        where TModel : class, IAggregate, IDisposable
        where TViewModel : EditorViewModelBase<TModel, TController>
        where TController : IDomainController
    {
        /// <summary>
        /// The ViewModel for this presenter.
        /// </summary>
        protected readonly TViewModel _viewModel;

        /// <summary>
        /// The controller for this presenter.
        /// </summary>
        protected readonly TController _controller;

        /// <summary>
        /// Gets the model from the controller.
        /// </summary>
        protected abstract TModel? GetModelFromController(Guid componentId);

        /// <summary>
        /// Initializes a new instance of the PresenterBase class.
        /// </summary>
        /// <param name="componentUId">The component's unique identifier.</param>
        /// <param name="viewModel">The view model.</param>
        /// <param name="controller">The domain controller.</param>
        protected PresenterBase(Guid componentUId, TViewModel viewModel, TController controller) : base(componentUId)
        {
            _viewModel = viewModel;
            _controller = controller;

            // Controller events are shared by every open document of that controller, so each
            // handler filters on UniqueId.
            _controller.ComponentSaved += OnComponentSaved;
            _controller.ComponentRenamed += OnComponentRenamed;
            _controller.ComponentLoaded += OnComponentLoaded;
            _viewModel.PropertyChanged += OnViewModelPropertyChanged;
            // The title is set once here because the handlers only refresh it on later property
            // changes.
            UpdateTitle();

            Context = viewModel;
        }

        /// <summary>
        /// Checks if the document has unsaved changes.
        /// </summary>
        public override bool IsModified() => _viewModel.IsModified;

        private void OnComponentSaved(Guid componentId)
        {
            if (componentId != UniqueId)
            {
                return;
            }

            // The snapshot is replaced first and MarkModified runs after it, so the modified state
            // is judged against the data just saved. A null model leaves both untouched.
            var model = GetModelFromController(componentId);
            if (model is not null)
            {
                _viewModel.UpdateSnapshot(model);
                _viewModel.MarkModified();
            }
        }


        private void OnComponentLoaded(Guid componentId)
        {
            if (componentId != UniqueId)
            {
                return;
            }

            var model = GetModelFromController(componentId);
            if (model is not null)
            {
                _viewModel.Load(model);
            }
        }

        private void OnComponentRenamed(Guid componentId)
        {
            if (componentId != UniqueId)
            {
                return;
            }

            // A rename only marks the document as modified; the model is not reloaded.
            _viewModel.MarkModified();
        }


        private void OnViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (ShouldUpdateTitle(e.PropertyName))
            {
                UpdateTitle();
            }
        }

        /// <summary>
        /// Determines if title should be updated based on property change.
        /// </summary>
        protected virtual bool ShouldUpdateTitle(string? propertyName) => propertyName == nameof(_viewModel.IsModified) || propertyName == nameof(_viewModel.Title);

        private void UpdateTitle()
        {
            // A modified document shows an asterisk, so Slave1 becomes Slave1*.
            Title = IsModified() ? $"{_viewModel.Title}*" : _viewModel.Title;
        }

        /// <summary>
        /// Unsubscribes from controller events when the document is closed.
        /// </summary>
        public override bool OnClose()
        {
            _controller.ComponentSaved -= OnComponentSaved;
            _controller.ComponentRenamed -= OnComponentRenamed;
            _controller.ComponentLoaded -= OnComponentLoaded;
            // After this last unsubscription, a view model that implements IClosable gets
            // OnClosing, and then the base close runs.
            _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
            (_viewModel as IClosable)?.OnClosing();
            return base.OnClose();
        }
    }
}
