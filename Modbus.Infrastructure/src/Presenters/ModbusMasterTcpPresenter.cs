/*
 * Tab document for a TCP Modbus master. On top of the base document handling, it forwards each
 * device parameter change from the controller to the view model.
 */
using Modbus.Domain.Aggregates;
using Modbus.Infrastructure.Presentation.ViewModels;
using Modbus.Infrastructure.Presentation.Presenters.Base;
using Modbus.Application.Controllers;
using UniformResourceName;
using Modbus.Application;

namespace Modbus.Infrastructure.Presentation.Presenters
{
    internal sealed class ModbusMasterTcpPresenter : PresenterBase<ModbusMasterTcp, ModbusMasterTcpViewModel, ModbusMasterTcpController>
    {
        public ModbusMasterTcpPresenter(
            Guid componentUId,
            ModbusMasterTcpViewModel viewModel,
            ModbusMasterTcpController controller) : base(componentUId, viewModel, controller)
        {
            _controller.DeviceParameterChanged += OnDeviceParameterChanged;
        }

        /// <summary>
        /// No component filter is applied here, so the view model receives every changed aggregate
        /// the controller reports.
        /// </summary>
        private void OnDeviceParameterChanged(Domain.Aggregates.Base.IAggregate device)
        {
            _viewModel.UpdateDeviceParameters(device);
        }

        public override Urn DocumentUrn => Urn.FromNss(Constants.MasterTcpPluginName);

        protected override ModbusMasterTcp? GetModelFromController(Guid componentId) => _controller.Find(componentId) as ModbusMasterTcp;

        public override bool OnClose()
        {
            // Removing the handler on close stops the controller from calling into a closed tab's
            // view model.
            _controller.DeviceParameterChanged -= OnDeviceParameterChanged;
            return base.OnClose();
        }
    }
}
