/*
 * Creates the edit screen model for serial client settings. The constructor keeps six
 * dependencies, and CreateViewModel hands them to a new ModbusMasterSerialViewModel on every call.
 * Each screen is therefore a new object, while the controller, repository, session storage and
 * error channel stay the same shared instances.
 */
using Modbus.Domain.Aggregates;
using Modbus.Infrastructure.Presentation.Factories.Interfaces;
using Modbus.Application.Controllers;
using Modbus.Infrastructure.Presentation.ViewModels;
using EditorModule.MessageSystem;
using Modbus.DAL.Contracts;
using Modbus.Application.Services.Interfaces;

namespace Modbus.Infrastructure.Presentation.Factories
{
    /// <summary>
    /// Factory for creating Modbus Master Serial ViewModels.
    /// </summary>
    internal class ModbusMasterSerialViewModelFactory : ViewModelFactoryBase<ModbusMasterSerial, ModbusMasterSerialViewModel>
    {
        private readonly IValidationService _validationService;
        /// <summary>
        /// One controller instance serves the factory's lifetime, and every view model created here
        /// works with it.
        /// </summary>
        private readonly ModbusMasterSerialController _modbusMasterController;
        private readonly ITreeDataGridColumnFactory _columnFactory;
        private readonly ITargetRepository _targetRepository;
        private readonly ISessionStorageService _sessionStorageService;
        private readonly IErrorChannel _errorChannel;

        public ModbusMasterSerialViewModelFactory(
            IValidationService validationService,
            ModbusMasterSerialController modbusMasterController,
            ITreeDataGridColumnFactory columnFactory,
            ITargetRepository targetRepository,
            ISessionStorageService sessionStorageService,
            IErrorChannel errorChannel)
        {
            _validationService = validationService;
            _modbusMasterController = modbusMasterController;
            _columnFactory = columnFactory;
            _targetRepository = targetRepository;
            _sessionStorageService = sessionStorageService;
            _errorChannel = errorChannel;
        }

        public override ModbusMasterSerialViewModel CreateViewModel()
        {
            // Arguments must follow the order of the view model's constructor. This factory checks
            // nothing for null, so a null dependency reaches the view model unchanged.
            return new ModbusMasterSerialViewModel(
                _validationService,
                _modbusMasterController,
                _columnFactory,
                _targetRepository,
                _sessionStorageService,
                _errorChannel);
        }
    }
}
