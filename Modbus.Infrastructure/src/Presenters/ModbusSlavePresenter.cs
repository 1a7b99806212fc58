/*
 * Tab document for a Modbus slave. It relies entirely on the base presenter for title, save, load
 * and rename handling.
 */
using Modbus.Application;
using Modbus.Application.Controllers;
using Modbus.Domain.Aggregates;
using Modbus.Infrastructure.Presentation.Presenters.Base;
using Modbus.Infrastructure.Presentation.ViewModels;
using UniformResourceName;

namespace Modbus.Infrastructure.Presentation.Presenters
{
    internal sealed class ModbusSlavePresenter(
        Guid componentUId,
        ModbusSlaveViewModel viewModel,
        ModbusSlaveController controller) : PresenterBase<ModbusSlave, ModbusSlaveViewModel, ModbusSlaveController>(componentUId, viewModel, controller)
    {
        public override Urn DocumentUrn => Urn.FromNss(Constants.SlavePluginName);

        /// <summary>
        /// The as cast gives null when the id resolves to another aggregate type, and the base
        /// handlers then skip the update.
        /// </summary>
        protected override ModbusSlave? GetModelFromController(Guid componentId) => _controller.Find(componentId) as ModbusSlave;
    }
}
