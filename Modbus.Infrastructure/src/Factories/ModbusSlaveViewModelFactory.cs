/*
 * Creates the edit screen model for server settings, which also needs a dialog factory for adding
 * data points and a tag map builder. The constructor builds both helpers from the controller's
 * TagService and LanguageServer, so each exists once per factory. Every view model created
 * afterwards shares them, together with the other stored dependencies.
 */
using Modbus.Domain.Aggregates;
using Modbus.DAL.Contracts;
using Modbus.Infrastructure.Presentation.Factories.Interfaces;
using Modbus.Application.Controllers;
using Modbus.Infrastructure.Presentation.ViewModels;
using Modbus.Infrastructure.Presentation.Builders;
using EditorModule.MessageSystem;
using Modbus.Application.Services.Interfaces;

namespace Modbus.Infrastructure.Presentation.Factories
{
    /// <summary>
    /// Factory for creating ModbusSlave ViewModels with dependency injection.
    /// Handles complex dependencies: validation, dialog factories, tag mapping.
    /// </summary>
    internal class ModbusSlaveViewModelFactory : ViewModelFactoryBase<ModbusSlave, ModbusSlaveViewModel>
    {
        /// <summary>
        /// Built in the constructor rather than injected; it uses the same validation service and
        /// error channel that the view models receive.
        /// </summary>
        private readonly IAddTagsDialogViewModelFactory _addTagsDialogViewModelFactory;
        private readonly IValidationService _validationService;
        private readonly ModbusSlaveController _controller;
        private readonly ITagMapBuilder _tagMapBuilder;
        private readonly ITreeDataGridColumnFactory _columnFactory;
        private readonly ITargetRepository _targetRepository;
        private readonly IErrorChannel _errorChannel;
        private readonly ISessionStorageService _sessionStorageService;

        public ModbusSlaveViewModelFactory(
            IValidationService validationService,
            ModbusSlaveController controller,
            ITreeDataGridColumnFactory columnFactory,
            ITargetRepository targetRepository,
            ISessionStorageService sessionStorageService,
            IErrorChannel errorChannel)
        {
            // Reads controller.TagService before anything is stored, so a null controller throws a
            // NullReferenceException here, not at CreateViewModel. The helpers take the
            // constructor parameters, not the fields, so the assignment order below does not
            // affect them.
            _addTagsDialogViewModelFactory = new AddTagsDialogViewModelFactory(errorChannel, validationService, controller.TagService);
            _tagMapBuilder = new TagMapBuilder(controller.TagService, errorChannel, sessionStorageService, controller.LanguageServer);
            _validationService = validationService;
            _controller = controller;
            _columnFactory = columnFactory;
            _targetRepository = targetRepository;
            _sessionStorageService = sessionStorageService;
            _errorChannel = errorChannel;
        }

        public override ModbusSlaveViewModel CreateViewModel()
        {
            // Passes the shared helpers rather than new ones, so any state they hold is common to
            // every screen this factory has made.
            return new ModbusSlaveViewModel(
                _addTagsDialogViewModelFactory,
                _validationService,
                _controller,
                _tagMapBuilder,
                _columnFactory,
                _targetRepository,
                _sessionStorageService,
                _errorChannel);
        }
    }
}
