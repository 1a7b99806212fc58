/*
 * Opens editor tabs for slave devices under a Serial master: CreateDocument builds a view model and
 * presenter for a found device; the presenter also listens to the master's controller.
 */
using Modbus.Application.Controllers;
using Modbus.Domain.Aggregates;
using EditorModule.MessageSystem;
using UniformResourceName;
using Modbus.Application;
using Modbus.Infrastructure.Presentation.Factories;
using Modbus.Infrastructure.Presentation.Presenters;

namespace Modbus.Infrastructure.DocumentFactory;

internal sealed class SerialSlaveDeviceDocumentFactory : IDocumentFactoryV2
{
    private readonly SerialSlaveDeviceController _controller;
    private readonly ModbusMasterSerialController _masterController;
    private readonly SerialSlaveDeviceViewModelFactory _viewModelFactory;
    public Urn DocumentUrn { get; } = Urn.FromNss(Constants.SerialSlaveDevicePluginName);

    public SerialSlaveDeviceDocumentFactory(SerialSlaveDeviceController controller,
        ModbusMasterSerialController masterController,
        SerialSlaveDeviceViewModelFactory viewModelFactory)
    {
        _controller = controller;
        _masterController = masterController;
        _viewModelFactory = viewModelFactory;
    }

    /// <summary>
    /// Completes synchronously. A null result means the id did not resolve to a slave device.
    /// </summary>
    public Task<TabDocument?> CreateDocument(Guid componentUId)
    {
        if (_controller.Find(componentUId) is not TcpSlaveDevice aggregate)
            return Task.FromResult<TabDocument?>(null);
        var viewModel = _viewModelFactory.Create(aggregate);
        return Task.FromResult<TabDocument?>(new SerialSlaveDevicePresenter(componentUId, viewModel, _controller, _masterController));
    }
}
