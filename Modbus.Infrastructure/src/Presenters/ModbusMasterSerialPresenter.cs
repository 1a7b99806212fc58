/*
 * Tab document for a serial Modbus master. Besides the base save, load and rename handling, it
 * refreshes the view model's device parameters whenever the controller reports a device parameter
 * change.
 */
using Modbus.Domain.Aggregates;
using Modbus.Infrastructure.Presentation.ViewModels;
using Modbus.Infrastructure.Presentation.Presenters.Base;
using Modbus.Application.Controllers;
using UniformResourceName;
using Modbus.Application;

namespace Modbus.Infrastructure.Presentation.Presenters
{
    internal sealed class ModbusMasterSerialPresenter : PresenterBase<ModbusMasterSerial, ModbusMasterSerialViewModel, ModbusMasterSerialController>
    {
        public ModbusMasterSerialPresenter(
            Guid componentUId,
            ModbusMasterSerialViewModel viewModel,
            ModbusMasterSerialController controller) : base(componentUId, viewModel, controller)
        {
            _controller.DeviceParameterChanged += OnDeviceParameterChanged;
        }

        /// <summary>
        /// Reacts to every change the controller reports, whatever the device, and ignores the
        /// aggregate it is passed.
        /// </summary>
        private void OnDeviceParameterChanged(Domain.Aggregates.Base.IAggregate device)
        {
            _viewModel.UpdateDeviceParameters();
        }

        public override Urn DocumentUrn => Urn.FromNss(Constants.MasterSerialPluginName);

        protected override ModbusMasterSerial? GetModelFromController(Guid componentId) => _controller.Find(componentId) as ModbusMasterSerial;

        public override bool OnClose()
        {
            // Detached before the base teardown, so a closed tab no longer refreshes on later
            // device changes.
            _controller.DeviceParameterChanged -= OnDeviceParameterChanged;
            return base.OnClose();
        }
    }
}
