/*
 * Keeps the serial master's device grid in step with a device list. LoadDevices reconciles the
 * shared Nodes collection by device Id on the UI thread, and TreeSource builds the grid source
 * over that same collection. ExtendMapAsync appends blank rows in batches of 500.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using EditorModule.MessageSystem;
using Modbus.Application.Services.Interfaces;
using Modbus.Domain.ValueObjects;
using Modbus.Infrastructure.Presentation.Factories.Interfaces;
using Modbus.Infrastructure.Presentation.ViewModels.Base;

namespace Modbus.Infrastructure.Presentation.ViewModels;

internal class MasterSerialDeviceMapViewModel(
    ITreeDataGridColumnFactory columnFactory,
    IErrorChannel errorChannel,
    Guid componentId,
    ISessionStorageService sessionStorage) : BaseViewModel(errorChannel)
{
    public ObservableRangeCollection<DeviceTreeNode> Nodes { get; } = [];

    private readonly ITreeDataGridColumnFactory _columnFactory = columnFactory;
    private readonly Guid _componentId = componentId;
    private readonly ISessionStorageService _sessionStorage = sessionStorage;
    private FlatTreeDataGridSource<DeviceTreeNode>? _treeSource;

    /// <summary>
    /// Built on the first read, which must happen on the UI thread or VerifyAccess throws. Later
    /// reads return the same instance.
    /// </summary>
    public FlatTreeDataGridSource<DeviceTreeNode> TreeSource
    {
        get
        {
            if (_treeSource is null)
            {
                Dispatcher.UIThread.VerifyAccess();
                _treeSource = _columnFactory
                    .CreateTreeSourceMasterSerial(Nodes, this, _componentId, _sessionStorage);
            }

            return _treeSource;
        }
    }

    public void LoadDevices(IEnumerable<MappedSlaveDevice> devices)
    {
        var devicesList = devices.ToList();

        // A call from another thread is posted to the UI thread and returns at once, so the reload
        // happens later.
        if (!Dispatcher.UIThread.CheckAccess())
        {
            Dispatcher.UIThread.Post(() => LoadDevices(devicesList));
            return;
        }

        // Keys the incoming devices by Id and keeps the first of any duplicates.
        var deviceRegistry = devicesList
            .DistinctBy(d => d.Id)
            .ToDictionary(d => d.Id, d => d);

        var nodesToRemove = new List<DeviceTreeNode>();

        // A node whose device Id is still listed is refreshed in place and its entry leaves the
        // registry. So a second node with that Id, and every blank row without a device, is
        // removed.
        for (int i = Nodes.Count - 1; i >= 0; i--)
        {
            var node = Nodes[i];
            if (node.Device is not null && deviceRegistry.TryGetValue(node.Device.Id, out var device))
            {
                // Clearing first makes the next assignment count as a change even when the new
                // device equals the old one, so the fields and the polling label are raised again.
                node.Device = null;
                node.Device = device;
                deviceRegistry.Remove(node.Device.Id);
            }
            else
            {
                nodesToRemove.Add(Nodes[i]);
            }
        }

        Nodes.RemoveRange(nodesToRemove);

        var newNodes = new List<DeviceTreeNode>();
        foreach (var kvp in deviceRegistry)
        {
            newNodes.Add(new DeviceTreeNode(_errorChannel) { Device = kvp.Value });
        }

        Nodes.AddRange(newNodes);

        if (_treeSource is ITreeDataGridSource source && _treeSource.IsSorted)
        {
            foreach (var column in _treeSource.Columns)
            {
                if (column.SortDirection is not null)
                {
                    source.SortBy(column, column.SortDirection.Value);
                    break;
                }
            }
        }
    }

    public async Task ExtendMapAsync()
    {
        // With 10 rows, oldMax is 11 and currentMax is 511. The loop builds 500 blank nodes off
        // the UI thread, and they are then added on it.
        var oldMax = Nodes?.Count + 1 ?? 0;
        var currentMax = oldMax + 500;

        if (currentMax <= oldMax)
            return;

        var buffer = await Task.Run(() =>
        {
            var list = new List<DeviceTreeNode>(capacity: 500);
            for (int i = oldMax; i < currentMax; i++)
            {
                list.Add(new DeviceTreeNode(_errorChannel));
            }
            return list;
        });

        if (Nodes is not null)
        {
            await Dispatcher.UIThread.InvokeAsync(() => Nodes.AddRange(buffer));
        }
    }
}
