/*
 * Tab document for a slave device under a TCP master. Updates to this component from its own
 * controller trigger a tag import from the template. Communication parameter changes from the TCP
 * master controller are applied only when this device's parent is the notifying master and the
 * device uses master settings. Closing detaches from both controllers.
 */
using Modbus.Domain.Aggregates;
using Modbus.Infrastructure.Presentation.ViewModels;
using Modbus.Infrastructure.Presentation.Presenters.Base;
using Modbus.Application.Controllers;
using UniformResourceName;

namespace Modbus.Infrastructure.Presentation.Presenters
{
    internal sealed class TcpSlaveDevicePresenter : PresenterBase<TcpSlaveDevice, TcpSlaveDeviceViewModel, TcpSlaveDeviceController>
    {
        private readonly ModbusMasterTcpController _masterController;

        public TcpSlaveDevicePresenter(
            Guid componentUId,
            TcpSlaveDeviceViewModel viewModel,
            TcpSlaveDeviceController controller,
            ModbusMasterTcpController masterController) : base(componentUId, viewModel, controller)
        {
            _masterController = masterController;
            _masterController.CommunicationParametersChanged += OnMasterCommunicationParametersChanged;
            _controller.ComponentUpdated += LinkToDeviceChanged;
        }

        private void LinkToDeviceChanged(Guid componentId)
        {
            // Updates for other components come through the same event and are skipped. A missing
            // model also skips the import.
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
        /// For example, if master A sends a new timeout, a device under master B keeps its values,
        /// and so does one under A that has its own settings.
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

        public override Urn DocumentUrn => Urn.FromNss(Application.Constants.TcpSlaveDevicePluginName);

        protected override TcpSlaveDevice? GetModelFromController(Guid componentId) => _controller.Find(componentId) as TcpSlaveDevice;

        public override bool OnClose()
        {
            // Both handlers must be removed. Otherwise the master controller keeps this closed
            // document reachable and still updating it.
            _masterController.CommunicationParametersChanged -= OnMasterCommunicationParametersChanged;
            _controller.ComponentUpdated -= LinkToDeviceChanged;
            return base.OnClose();
        }
    }
}
