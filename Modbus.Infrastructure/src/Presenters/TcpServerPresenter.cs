/*
 * Tab document for a TCP server component. All save, load, rename and title behaviour comes from
 * the base presenter.
 */
using Modbus.Application;
using Modbus.Application.Controllers;
using Modbus.Domain.Aggregates;
using Modbus.Infrastructure.Presentation.Presenters.Base;
using Modbus.Infrastructure.Presentation.ViewModels;
using UniformResourceName;

namespace Modbus.Infrastructure.Presentation.Presenters
{
    internal sealed class TcpServerPresenter(
        Guid componentUId,
        TcpServerViewModel viewModel,
        TcpServerController controller) : PresenterBase<TcpServer, TcpServerViewModel, TcpServerController>(componentUId, viewModel, controller)
    {
        public override Urn DocumentUrn => Urn.FromNss(Constants.TcpServerPluginName);

        /// <summary>
        /// Returns null unless the found aggregate is a TcpServer, and in that case the base
        /// handlers do nothing.
        /// </summary>
        protected override TcpServer? GetModelFromController(Guid componentId) => _controller.Find(componentId) as TcpServer;
    }
}
