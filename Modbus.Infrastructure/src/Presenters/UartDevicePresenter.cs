/*
 * Tab document for a UART device that adds only its document URN and model lookup to the base
 * presenter.
 */
using Modbus.Application;
using Modbus.Application.Controllers;
using Modbus.Domain.Aggregates;
using Modbus.Infrastructure.Presentation.Presenters.Base;
using Modbus.Infrastructure.Presentation.ViewModels;
using UniformResourceName;

namespace Modbus.Infrastructure.Presentation.Presenters
{
    internal sealed class UartDevicePresenter(
        Guid componentUId,
        UartDeviceViewModel viewModel,
        UartDeviceController controller) : PresenterBase<UartDevice, UartDeviceViewModel, UartDeviceController>(componentUId, viewModel, controller)
    {
        public override Urn DocumentUrn => Urn.FromNss(Constants.UartDevicePluginName);

        /// <summary>
        /// A lookup that finds no UartDevice returns null, and the base presenter then leaves the
        /// view model untouched.
        /// </summary>
        protected override UartDevice? GetModelFromController(Guid componentId) => _controller.Find(componentId) as UartDevice;
    }
}
