/*
 * Tab document for a slave device on a serial master. Updates to this component from its own
 * controller trigger a reimport of template tags. Changes from the master controller copy the
 * master's response timeout and retry count into the view model, but only when this device belongs
 * to that master and follows its settings. Both subscriptions are removed on close, before the
 * base teardown.
 */
using Modbus.Domain.Aggregates;
using Modbus.Infrastructure.Presentation.ViewModels;
using Modbus.Infrastructure.Presentation.Presenters.Base;
using Modbus.Application.Controllers;
using UniformResourceName;

namespace Modbus.Infrastructure.Presentation.Presenters
{
    internal sealed class SerialSlaveDevicePresenter : PresenterBase<TcpSlaveDevice, SerialSlaveDeviceViewModel, SerialSlaveDeviceController>
    {
        private readonly ModbusMasterSerialController _masterController;

        public SerialSlaveDevicePresenter(
            Guid componentUId,
            SerialSlaveDeviceViewModel viewModel,
            SerialSlaveDeviceController controller,
            ModbusMasterSerialController masterController) : base(componentUId, viewModel, controller)
        {
            _masterController = masterController;
            _masterController.CommunicationParametersChanged += OnMasterCommunicationParametersChanged;
            _controller.ComponentUpdated += LinkToDeviceChanged;
        }

        private void LinkToDeviceChanged(Guid componentId)
        {
            // The controller raises this for every component, so updates for other ids are
            // ignored.
            if (componentId != UniqueId)
            {
                return;
            }

            var slaveDevice = GetModelFromController(componentId);
            if (slaveDevice is not null)
            {
                _viewModel.ImportTagsFromTemplate();
            }
        }

        /// <summary>
        /// The device is looked up again on each notification. A change of parent or of the
        /// master-settings flag therefore takes effect at once, without resubscribing.
        /// </summary>
        private void OnMasterCommunicationParametersChanged(Guid masterComponentId, string responseTimeout, string retryCount)
        {
            // Check if this device belongs to the specific master and uses its settings
            var slaveDevice = GetModelFromController(UniqueId);
            if (slaveDevice is not null &&
                slaveDevice.ParentComponentUId == masterComponentId &&
                slaveDevice.IsMasterSettings)
            {
                _viewModel.ApplyMasterSettingsFromNotification(responseTimeout, retryCount);
            }
        }

        public override Urn DocumentUrn => Urn.FromNss(Application.Constants.SerialSlaveDevicePluginName);

        protected override TcpSlaveDevice? GetModelFromController(Guid componentId) => _controller.Find(componentId) as TcpSlaveDevice;

        public override bool OnClose()
        {
            _masterController.CommunicationParametersChanged -= OnMasterCommunicationParametersChanged;
            _controller.ComponentUpdated -= LinkToDeviceChanged;
            return base.OnClose();
        }
    }
}
