/*
 * Holds the settings of a Modbus TCP master: a protocol switch, parallel polling, and timeout,
 * pause and retry values kept as raw strings, plus the list of slave devices it maps. GetSnapshot
 * builds a detached copy with a new device list. CompareWith defers to the base comparison and
 * then compares devices position by position through CompareDevices, which the serial variant
 * reuses.
 */
using System.Diagnostics.CodeAnalysis;
using Modbus.Domain.Aggregates.Base;
using Modbus.Domain.ValueObjects;

namespace Modbus.Domain.Aggregates;

internal class ModbusMasterTcp : AggregateBase
{
    public bool IsProtocolEnabled { get; set; }

    public bool UseParallelPoll { get; set; }

    public string ResponseTimeout { get; set; } = string.Empty;

    public string InterrequestPause { get; set; } = string.Empty;

    public string RetryCount { get; set; } = string.Empty;

    /// <summary>
    /// Tagged DoNotCompare; CompareWith checks it separately through CompareDevices, pairwise by
    /// position.
    /// </summary>
    [DoNotCompare]
    public List<MappedSlaveDevice> Devices { get; } = new();

    /// <summary>
    /// Sets only ControllerType; identity, path and links are filled in afterwards through the
    /// setter methods, as GetSnapshot does.
    /// </summary>
    public ModbusMasterTcp(Type controllerType)
    {
        ControllerType = controllerType;
    }
    
    public ModbusMasterTcp(Guid componentUId, string instanceName, string componentPath, Type controllerType)
            : base(componentUId, instanceName, componentPath, controllerType)
    {
    }

    public override ModbusMasterTcp GetSnapshot()
    {
        var snapshot = new ModbusMasterTcp(ControllerType);
        snapshot.SetInstanceName(InstanceName);
        snapshot.SetComponentUID(ComponentUId);
        snapshot.SetComponentPath(ComponentPath);
        snapshot.SetParentComponentUId(ParentComponentUId);
        snapshot.SetChildComponentUId(ChildComponentUId);
        snapshot.IsProtocolEnabled = IsProtocolEnabled;
        snapshot.UseParallelPoll = UseParallelPoll;
        snapshot.ResponseTimeout = ResponseTimeout;
        snapshot.InterrequestPause = InterrequestPause;
        snapshot.RetryCount = RetryCount;
        snapshot.Devices.AddRange(Devices);

        return snapshot;
    }

    #region Comparison
    /// <summary>
    /// Order matters: two lists holding the same devices in a different order count as unequal.
    /// Lengths are checked first, so [a, b] against [a] fails at once. Otherwise each pair goes
    /// through AreDevicesEqual, which ignores Id.
    /// </summary>
    protected bool CompareDevices(List<MappedSlaveDevice> list1, List<MappedSlaveDevice>? list2)
    {
        if (list1.Count != list2!.Count)
            return false;
        
        for (var i = 0; i < list1.Count; i++)
        {
            if (!list1[i].AreDevicesEqual(list2[i]))
            {    
                return false;
            }
        }

        return true;
    }

    public override bool CompareWith(IAggregate other)
    {
        var baseCheck = base.CompareWith(other);
        if (!baseCheck)
            return false;
        return CompareDevices(Devices, (other as ModbusMasterTcp)?.Devices);
    }
    #endregion
}
