/*
 * Edits a TCP slave device on top of the shared slave-device base class. Unlike the serial
 * variant, it also validates an IP address and a port. Each hook passes the current input, a TCP
 * slave input id and the input property's name, so errors are stored under that name. Loading,
 * committing and deciding when the hooks run are left to the base class.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Modbus.Application;
using Modbus.Application.Controllers;
using Modbus.Application.Services.Interfaces;
using Modbus.DAL.Contracts;
using Modbus.DAL.InputMapping;
using Modbus.Domain.Aggregates;
using Modbus.Infrastructure.Presentation.Builders;
using Modbus.Infrastructure.Presentation.Factories.Interfaces;
using Modbus.Infrastructure.Presentation.ViewModels.Base;
using System.Diagnostics.CodeAnalysis;
using EditorModule.MessageSystem;

namespace Modbus.Infrastructure.Presentation.ViewModels
{
    internal class TcpSlaveDeviceViewModel : SlaveDeviceBaseViewModel<TcpSlaveDeviceController>
    {
        /// <summary>
        /// All dependencies pass unchanged to the base class, paired with the TCP master
        /// controller.
        /// </summary>
        public TcpSlaveDeviceViewModel(
                    // View Model Dependencies             
            IAddTagsDialogViewModelFactory addTagsDialogViewModelFactory,
                    //Application Dependencies      
            IValidationService validationService,
            TcpSlaveDeviceController controller,
            ModbusMasterTcpController masterController,
            ITagMapBuilder tagMapBuilder,
            ITreeDataGridColumnFactory columnFactory,
            ITargetRepository targetRepository,
            ISessionStorageService sessionStorageService,
            IErrorChannel errorChannel) :
                    base(addTagsDialogViewModelFactory, validationService, controller, masterController, tagMapBuilder, columnFactory, targetRepository, sessionStorageService, errorChannel)
        {
            // Already initialized in the base class
        }

        protected override void ValidateIpAddress()
        {
            // Without a model there is no component UId to validate against, so any existing IP
            // error stays as it is.
            if (_model is null)
                return;

            // The IP address uses a dedicated service call tied to this component's UId instead of
            // the generic range check.
            var result = _validationService.ValidateIpAddress(_model.ComponentUId, IpAddressInput, (int)TcpSlaveDeviceInputId.IpAddress);
            ProcessValidationResult(result, nameof(IpAddressInput));
        }

        protected override void ValidateSlaveId()
        {
            ValidateInput(SlaveIdInput, TcpSlaveDeviceInputId.SlaveId, nameof(SlaveIdInput));
        }

        protected override void ValidatePollPeriod()
        {
            ValidateInput(PollPeriodInput, TcpSlaveDeviceInputId.PollPeriod, nameof(PollPeriodInput));
        }

        protected override void ValidatePort()
        {
            // Port validation exists only for TCP devices; the serial variant leaves this hook
            // empty.
            ValidateInput(PortInput, TcpSlaveDeviceInputId.Port, nameof(PortInput));
        }

        protected override void ValidateResponseTimeout()
        {
            ValidateInput(ResponseTimeoutInput, TcpSlaveDeviceInputId.ResponseTimeout, nameof(ResponseTimeoutInput));
        }

        protected override void ValidateRetryCount()
        {
            ValidateInput(RetryCountInput, TcpSlaveDeviceInputId.RetryCount, nameof(RetryCountInput));
        }
    }
}
