/*
 * Tab document for a UART port. All event handling and title updates come from the base presenter.
 */
using Modbus.Application;
using Modbus.Application.Controllers;
using Modbus.Domain.Aggregates;
using Modbus.Infrastructure.Presentation.Presenters.Base;
using Modbus.Infrastructure.Presentation.ViewModels;
using UniformResourceName;

namespace Modbus.Infrastructure.Presentation.Presenters
{
    internal sealed class UartPresenter(
        Guid componentUId,
        UartViewModel viewModel,
        UartController controller) : PresenterBase<Uart, UartViewModel, UartController>(componentUId, viewModel, controller)
    {
        /// <summary>
        /// The document URN is formed from the UART plugin name constant.
        /// </summary>
        public override Urn DocumentUrn => Urn.FromNss(Constants.UartPluginName);

        protected override Uart? GetModelFromController(Guid componentId) => _controller.Find(componentId) as Uart;
    }
}
