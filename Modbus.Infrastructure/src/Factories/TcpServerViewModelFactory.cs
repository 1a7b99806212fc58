/*
 * Creates the edit screen model for network server settings from four dependencies stored once.
 * Each CreateViewModel call returns a new TcpServerViewModel that shares them. Unlike the other
 * factories, it passes no column factory and no session storage.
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
    /// Factory for creating TCP Server ViewModels with injected dependencies.
    /// </summary>
    internal class TcpServerViewModelFactory : ViewModelFactoryBase<TcpServer, TcpServerViewModel>
    {
        private readonly IErrorChannel _errorChannel;
        private readonly IValidationService _validationService;
        private readonly ITargetRepository _targetRepository;
        private readonly TcpServerController _controller;

        public TcpServerViewModelFactory(
            TcpServerController controller,
            IValidationService validationService,
            ITargetRepository targetRepository,
            IErrorChannel errorChannel)
        {
            _controller = controller;
            _validationService = validationService;
            _targetRepository = targetRepository;
            _errorChannel = errorChannel;
        }

        public override TcpServerViewModel CreateViewModel()
        {
            // The controller comes first here, while the other factories pass validation first;
            // the order follows this view model's constructor.
            return new TcpServerViewModel(_controller, _validationService, _targetRepository, _errorChannel);
        }
    }
}
