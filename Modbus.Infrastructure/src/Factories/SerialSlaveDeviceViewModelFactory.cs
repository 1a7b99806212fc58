/*
 * Creates the edit screen model for a serial device that the client polls. It needs two
 * controllers. The device controller supplies the TagService and LanguageServer that the
 * constructor uses to build one add-tags dialog factory and one tag map builder. The serial client
 * controller is only stored and passed on. Every view model from CreateViewModel receives the same
 * helpers and controllers.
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
    /// Factory for creating SerialSlaveDevice ViewModels with dependency injection.
    /// Handles complex dependencies: validation, dialog factories, tag mapping.
    /// </summary>
    internal class SerialSlaveDeviceViewModelFactory : ViewModelFactoryBase<TcpSlaveDevice, SerialSlaveDeviceViewModel>
    {
        private readonly IAddTagsDialogViewModelFactory _addTagsDialogViewModelFactory;
        private readonly IValidationService _validationService;
        private readonly SerialSlaveDeviceController _controller;
        /// <summary>
        /// Kept only to hand to each view model; neither helper built here depends on it.
        /// </summary>
        private readonly ModbusMasterSerialController _masterController;
        private readonly ITagMapBuilder _tagMapBuilder;
        private readonly ITreeDataGridColumnFactory _columnFactory;
        private readonly ITargetRepository _targetRepository;
        private readonly IErrorChannel _errorChannel;
        private readonly ISessionStorageService _sessionStorageService;

        public SerialSlaveDeviceViewModelFactory(
            IValidationService validationService,
            SerialSlaveDeviceController controller,
            ModbusMasterSerialController masterController,
            ITreeDataGridColumnFactory columnFactory,
            ITargetRepository targetRepository,
            ISessionStorageService sessionStorageService,
            IErrorChannel errorChannel)
        {
            // Both helpers take the device controller's TagService, not the client controller's,
            // so dialogs made by this factory receive the device's tag service. A null controller
            // throws here, because its members are read.
            _addTagsDialogViewModelFactory = new AddTagsDialogViewModelFactory(errorChannel, validationService, controller.TagService);
            _tagMapBuilder = new TagMapBuilder(controller.TagService, errorChannel, sessionStorageService, controller.LanguageServer);
            _validationService = validationService;
            _controller = controller;
            _masterController = masterController;
            _columnFactory = columnFactory;
            _targetRepository = targetRepository;
            _sessionStorageService = sessionStorageService;
            _errorChannel = errorChannel;
        }

        public override SerialSlaveDeviceViewModel CreateViewModel()
        {
            // The same two helper instances go to every screen made here; only the view model
            // itself is new on each call.
            return new SerialSlaveDeviceViewModel(
                _addTagsDialogViewModelFactory,
                _validationService,
                _controller,
                _masterController,
                _tagMapBuilder,
                _columnFactory,
                _targetRepository,
                _sessionStorageService,
                _errorChannel);
        }
    }
}
