/*
 * Opens editor tabs for TCP server components: CreateDocument builds a view model and presenter for a found
 * TcpServer.
 */
using Modbus.Application.Controllers;
using Modbus.Domain.Aggregates;
using EditorModule.MessageSystem;
using UniformResourceName;
using Modbus.Application;
using Modbus.Infrastructure.Presentation.Factories;
using Modbus.Infrastructure.Presentation.Presenters;

namespace Modbus.Infrastructure.DocumentFactory;

internal sealed class TcpServerDocumentFactory : IDocumentFactoryV2
{
    private readonly TcpServerController _controller;
    private readonly TcpServerViewModelFactory _viewModelFactory;
    public Urn DocumentUrn { get; } = Urn.FromNss(Constants.TcpServerPluginName);

    public TcpServerDocumentFactory(TcpServerController controller,
        TcpServerViewModelFactory viewModelFactory)
    {
        _controller = controller;
        _viewModelFactory = viewModelFactory;
    }

    /// <summary>
    /// Completes synchronously. A null result means the id did not resolve to a TcpServer.
    /// </summary>
    public Task<TabDocument?> CreateDocument(Guid componentUId)
    {
        if (_controller.Find(componentUId) is not TcpServer aggregate)
            return Task.FromResult<TabDocument?>(null);
        var viewModel = _viewModelFactory.Create(aggregate);
        return Task.FromResult<TabDocument?>(new TcpServerPresenter(componentUId, viewModel, _controller));
    }
}
