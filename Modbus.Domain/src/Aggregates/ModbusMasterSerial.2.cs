/*
 * Models a serial Modbus master that reuses every setting of the TCP master it derives from.
 * GetSnapshot copies identity, links, protocol settings and the device list into a fresh instance.
 * CompareWith runs the inherited comparison first, then checks the mapped devices in order.
 */
using System.Diagnostics.CodeAnalysis;
using Modbus.Domain.Aggregates.Base;

namespace Modbus.Domain.Aggregates;

internal class ModbusMasterSerial : ModbusMasterTcp
{
    public ModbusMasterSerial(Type controllerType) : base(controllerType)
    {
    }

    public ModbusMasterSerial(Guid componentUId, string instanceName, string componentPath, Type controllerType) : base(
        componentUId, instanceName, componentPath, controllerType)
    {
    }

    public override ModbusMasterSerial GetSnapshot()
    {
        var snapshot = new ModbusMasterSerial(ControllerType);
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
        // Only the list is new: the MappedSlaveDevice entries are the same objects, so editing one
        // through the snapshot also changes the original.
        snapshot.Devices.AddRange(Devices);

        return snapshot;
    }
    #region Comparison

    public override bool CompareWith(IAggregate other)
    {
        var baseCheck = base.CompareWith(other);
        if (!baseCheck)
            return false;
        // Devices carry DoNotCompare on their declaration, so they are compared here pairwise
        // through CompareDevices.
        return CompareDevices(Devices, (other as ModbusMasterSerial)?.Devices);
    }
    #endregion

}
