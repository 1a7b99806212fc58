/*
 * Opens editor tabs for serial master components and keeps gateway device lists in step with
 * device edits. The constructor subscribes to the controller's DeviceParameterChanged event. From
 * then on, each change to a TCP slave or UART device copies its parameters into the matching
 * mapped entry of its parent. CreateDocument builds a view model and presenter for a found serial
 * master.
 */
using Modbus.Application.Controllers;
using Modbus.Domain.Aggregates;
using Modbus.Domain.Aggregates.Base;
using EditorModule.Messages;
using EditorModule.MessageSystem;
using UniformResourceName;
using Modbus.Application;
using Modbus.Application.Controllers.Base;
using Modbus.Infrastructure.Presentation.Factories;
using Modbus.Infrastructure.Presentation.Presenters;
using Modbus.Domain.ValueObjects;
using Modbus.Infrastructure.Presentation.ViewModels;

namespace Modbus.Infrastructure.DocumentFactory;

internal sealed class ModbusMasterSerialDocumentFactory : IDocumentFactoryV2
{
    private readonly ModbusMasterSerialController _controller;
    private readonly ModbusMasterSerialViewModelFactory _viewModelFactory;
    public Urn DocumentUrn { get; } = Urn.FromNss(Constants.MasterSerialPluginName);

    public ModbusMasterSerialDocumentFactory(ModbusMasterSerialController controller,
        ModbusMasterSerialViewModelFactory viewModelFactory)
    {
        _controller = controller;
        _viewModelFactory = viewModelFactory;
        _controller.DeviceParameterChanged += UpdateDeviceParameters;
    }

    /// <summary>
    /// Returns early when the device has no parent link or the parent is not an IMappedDevice. The
    /// entry is matched by the device's Link; other device types or a missing entry change nothing,
    /// and no Save is called here.
    /// </summary>
    private void UpdateDeviceParameters(IAggregate device)
    {
        if (!device.ParentComponentUId.HasValue)
            return;
        if (_controller.FindByLink(device.ParentComponentUId.Value) is not IMappedDevice mappedDevice)
            return;
        var mappedSlaveDevice = mappedDevice.Devices.FirstOrDefault(x => x.Id == device.Link);
        switch (device)
        {
            case TcpSlaveDevice tcpSlaveDevice:
                mappedSlaveDevice?.UpdateParameters(tcpSlaveDevice);
                break;
            case UartDevice uartDevice:
                mappedSlaveDevice?.UpdateParameters(uartDevice);
                break;
        }
    }

    /// <summary>
    /// Completes synchronously. A null result means the id did not resolve to a ModbusMasterSerial.
    /// </summary>
    public Task<TabDocument?> CreateDocument(Guid componentUId)
    {
        if (_controller.Find(componentUId) is not ModbusMasterSerial aggregate)
            return Task.FromResult<TabDocument?>(null);
        var viewModel = _viewModelFactory.Create(aggregate);
        return Task.FromResult<TabDocument?>(new ModbusMasterSerialPresenter(componentUId, viewModel, _controller));
    }
}
