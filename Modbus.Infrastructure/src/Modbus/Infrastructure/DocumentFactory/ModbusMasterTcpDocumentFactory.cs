/*
 * Opens editor tabs for TCP master components and keeps gateway device lists in step with device
 * edits: each change to a TCP slave device copies its parameters into the matching mapped entry of
 * its parent. CreateDocument builds a view model and presenter for a found TCP master.
 */
using Modbus.Application.Controllers;
using Modbus.Domain.Aggregates;
using Modbus.Domain.Aggregates.Base;
using EditorModule.MessageSystem;
using UniformResourceName;
using Modbus.Application;
using Modbus.Infrastructure.Presentation.Factories;
using Modbus.Infrastructure.Presentation.Presenters;

namespace Modbus.Infrastructure.DocumentFactory;

internal sealed class ModbusMasterTcpDocumentFactory : IDocumentFactoryV2
{
    private readonly ModbusMasterTcpController _controller;
    private readonly ModbusMasterTcpViewModelFactory _viewModelFactory;
    public Urn DocumentUrn { get; } = Urn.FromNss(Constants.MasterTcpPluginName);

    public ModbusMasterTcpDocumentFactory(ModbusMasterTcpController controller,
        ModbusMasterTcpViewModelFactory viewModelFactory)
    {
        _controller = controller;
        _viewModelFactory = viewModelFactory;
        _controller.DeviceParameterChanged += UpdateDeviceParameters;
    }

    /// <summary>
    /// Returns early when the device has no parent link or the parent is not an IMappedDevice; no
    /// Save is called here.
    /// </summary>
    private void UpdateDeviceParameters(IAggregate device)
    {
        if (!device.ParentComponentUId.HasValue)
            return;
        if (_controller.FindByLink(device.ParentComponentUId.Value) is not IMappedDevice mappedDevice)
            return;
        if (device is TcpSlaveDevice tcpSlaveDevice)
            mappedDevice.Devices.FirstOrDefault(x => x.Id == device.Link)?.UpdateParameters(tcpSlaveDevice);
    }

    /// <summary>
    /// Completes synchronously. A null result means the id did not resolve to a ModbusMasterTcp.
    /// </summary>
    public Task<TabDocument?> CreateDocument(Guid componentUId)
    {
        if (_controller.Find(componentUId) is not ModbusMasterTcp aggregate)
            return Task.FromResult<TabDocument?>(null);
        var viewModel = _viewModelFactory.Create(aggregate);
        return Task.FromResult<TabDocument?>(new ModbusMasterTcpPresenter(componentUId, viewModel, _controller));
    }
}
