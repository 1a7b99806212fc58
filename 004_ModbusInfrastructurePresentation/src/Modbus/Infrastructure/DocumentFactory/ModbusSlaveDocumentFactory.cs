/*
 * Opens editor tabs for Modbus slave components: CreateDocument builds a view model and presenter for a found
 * ModbusSlave.
 */
using Modbus.Application.Controllers;
using Modbus.Domain.Aggregates;
using EditorModule.MessageSystem;
using UniformResourceName;
using Modbus.Application;
using Modbus.Infrastructure.Presentation.Factories;
using Modbus.Infrastructure.Presentation.Presenters;

namespace Modbus.Infrastructure.DocumentFactory;

internal sealed class ModbusSlaveDocumentFactory : IDocumentFactoryV2
{
    private readonly ModbusSlaveController _controller;
    private readonly ModbusSlaveViewModelFactory _viewModelFactory;
    public Urn DocumentUrn { get; } = Urn.FromNss(Constants.SlavePluginName);

    public ModbusSlaveDocumentFactory(ModbusSlaveController controller,
        ModbusSlaveViewModelFactory viewModelFactory)
    {
        _controller = controller;
        _viewModelFactory = viewModelFactory;
    }

    /// <summary>
    /// Completes synchronously. A null result means the id did not resolve to a ModbusSlave.
    /// </summary>
    public Task<TabDocument?> CreateDocument(Guid componentUId)
    {
        if (_controller.Find(componentUId) is not ModbusSlave aggregate)
            return Task.FromResult<TabDocument?>(null);
        var viewModel = _viewModelFactory.Create(aggregate);
        return Task.FromResult<TabDocument?>(new ModbusSlavePresenter(componentUId, viewModel, _controller));
    }
}
