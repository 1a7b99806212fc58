/*
 * Creates the edit screen model for a network device that the client polls. The device
 * controller's TagService and LanguageServer feed one add-tags dialog factory and one tag map
 * builder, both built in the constructor. The network client controller is stored only to be
 * passed through. CreateViewModel puts these shared objects, along with the validation, column
 * factory, repository, session and error services, into a new TcpSlaveDeviceViewModel each time.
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
    /// Factory for creating TcpSlaveDevice ViewModels with dependency injection.
    /// Handles complex dependencies: validation, dialog factories, tag mapping.
    /// </summary>
    internal class TcpSlaveDeviceViewModelFactory : ViewModelFactoryBase<TcpSlaveDevice, TcpSlaveDeviceViewModel>
    {
        private readonly IAddTagsDialogViewModelFactory _addTagsDialogViewModelFactory;
        private readonly IValidationService _validationService;
        private readonly TcpSlaveDeviceController _controller;
        /// <summary>
        /// Used only as an argument to the view model; the helpers are built from the device
        /// controller alone.
        /// </summary>
        private readonly ModbusMasterTcpController _masterController;
        private readonly ITagMapBuilder _tagMapBuilder;
        private readonly ITreeDataGridColumnFactory _columnFactory;
        private readonly ITargetRepository _targetRepository;
        private readonly IErrorChannel _errorChannel;
        private readonly ISessionStorageService _sessionStorageService;

        public TcpSlaveDeviceViewModelFactory(
            IValidationService validationService,
            TcpSlaveDeviceController controller,
            ModbusMasterTcpController masterController,
            ITreeDataGridColumnFactory columnFactory,
            ITargetRepository targetRepository,
            ISessionStorageService sessionStorageService,
            IErrorChannel errorChannel)
        {
            // Both helpers read members of the device controller, so a null controller throws
            // during construction, before any field is set.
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

        public override TcpSlaveDeviceViewModel CreateViewModel()
        {
            // Each call returns a fresh view model, while both helpers stay the single instances
            // made in the constructor.
            return new TcpSlaveDeviceViewModel(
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
