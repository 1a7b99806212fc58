/*
 * Creates the edit screen model for network client settings. Dependencies arrive once through the
 * constructor, and each CreateViewModel call wraps them in a new ModbusMasterTcpViewModel. Screens
 * made by one factory therefore share its controller, target repository, session storage and error
 * channel.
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
    /// Factory for creating Modbus Master TCP ViewModels.
    /// </summary>
    internal class ModbusMasterTcpViewModelFactory : ViewModelFactoryBase<ModbusMasterTcp, ModbusMasterTcpViewModel>
    {
        private readonly IValidationService _validationService;
        /// <summary>
        /// Typed as the concrete ModbusMasterTcpController rather than an interface, so this
        /// factory is bound to that class.
        /// </summary>
        private readonly ModbusMasterTcpController _modbusMasterController;
        private readonly ITreeDataGridColumnFactory _columnFactory;
        private readonly ITargetRepository _targetRepository;
        private readonly ISessionStorageService _sessionStorageService;
        private readonly IErrorChannel _errorChannel;

        public ModbusMasterTcpViewModelFactory(
            IValidationService validationService,
            ModbusMasterTcpController modbusMasterController,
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

        public override ModbusMasterTcpViewModel CreateViewModel()
        {
            // Nothing is cached: two calls return two independent screens over the same
            // controller.
            return new ModbusMasterTcpViewModel(
                _validationService,
                _modbusMasterController,
                _columnFactory,
                _targetRepository,
                _sessionStorageService,
                _errorChannel);
        }
    }
}
