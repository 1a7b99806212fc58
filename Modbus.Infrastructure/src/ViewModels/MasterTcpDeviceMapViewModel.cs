/*
 * Keeps the network master's device grid in step with a device list. Devices are matched to
 * existing rows by Id, unmatched rows are dropped, and new devices are appended. The grid's active
 * sort is then applied again, so added rows do not stay at the end.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using EditorModule.MessageSystem;
using Modbus.Application.Services.Interfaces;
using Modbus.Domain.ValueObjects;
using Modbus.Infrastructure.Presentation.Factories.Interfaces;
using Modbus.Infrastructure.Presentation.ViewModels.Base;

namespace Modbus.Infrastructure.Presentation.ViewModels;

internal class MasterTcpDeviceMapViewModel(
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
    /// Creates the grid source over Nodes on the first read, which must happen on the UI thread.
    /// Later reads reuse it.
    /// </summary>
    public FlatTreeDataGridSource<DeviceTreeNode> TreeSource
    {
        get
        {
            if (_treeSource is null)
            {
                Dispatcher.UIThread.VerifyAccess();
                _treeSource = _columnFactory
                    .CreateTreeSourceMasterTcp(Nodes, this, _componentId, _sessionStorage);
            }

            return _treeSource;
        }
    }

    public void LoadDevices(IEnumerable<MappedSlaveDevice> devices)
    {
        var devicesList = devices.ToList();

        // Off the UI thread, the call is posted there and returns before any row changes.
        if (!Dispatcher.UIThread.CheckAccess())
        {
            Dispatcher.UIThread.Post(() => LoadDevices(devicesList));
            return;
        }

        // DistinctBy keeps the first device for each Id, so ToDictionary cannot hit a duplicate
        // key.
        var deviceRegistry = devicesList
            .DistinctBy(d => d.Id)
            .ToDictionary(d => d.Id, d => d);

        var nodesToRemove = new List<DeviceTreeNode>();

        // Taking each matched Id out of the registry leaves only new devices in it. A duplicate
        // node for the same Id, or a blank row, falls into the remove list.
        for (int i = Nodes.Count - 1; i >= 0; i--)
        {
            var node = Nodes[i];
            if (node.Device is not null && deviceRegistry.TryGetValue(node.Device.Id, out var device))
            {
                // The null step forces a real change, so the row re-reads every field and
                // IsPolling even if the device compares equal.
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

        // Stops when no grid source has been built yet or nothing is sorted. Otherwise the first
        // column with a sort direction is applied again.
        if (_treeSource is not ITreeDataGridSource source || !_treeSource.IsSorted)
            return;

        foreach (var column in _treeSource.Columns)
        {
            if (column.SortDirection is not null)
            {
                source.SortBy(column, column.SortDirection.Value);
                break;
            }
        }
    }

    public async Task ExtendMapAsync()
    {
        // For example, with 3 rows oldMax is 4 and currentMax is 504, which gives 500 blank nodes.
        // They are built on a pool thread and added on the UI thread.
        var oldMax = Nodes?.Count + 1 ?? 0;
        var currentMax = oldMax + 500;

        if (currentMax <= oldMax)
            return;

        var newNodes = await Task.Run(() =>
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
            await Dispatcher.UIThread.InvokeAsync(() => Nodes.AddRange(newNodes));
        }
    }
}
