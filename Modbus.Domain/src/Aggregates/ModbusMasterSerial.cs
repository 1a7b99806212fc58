/*
 * Serial master that keeps every setting and the mapped device list of ModbusMasterTcp and changes
 * only the snapshot's type. Snapshots are built through the type-only constructor and the base
 * setters, and then the protocol fields are copied.
 */
namespace Modbus.Domain.Aggregates
{
    using System;
    using Base;

    internal class ModbusMasterSerial : ModbusMasterTcp
    {
        public ModbusMasterSerial(Type controllerType) : base(controllerType)
        {
        }

        public ModbusMasterSerial(Guid componentUId, string instanceName, string componentPath, Type controllerType) :
            base(componentUId, instanceName, componentPath, controllerType)
        {
        }

        public override ModbusMasterSerial GetSnapshot()
        {
            var snapshot = new ModbusMasterSerial(ControllerType);
            snapshot.SetInstanceName(InstanceName);
            snapshot.SetComponentUId(ComponentUId);
            snapshot.SetComponentPath(ComponentPath);
            snapshot.SetParentComponentUId(ParentComponentUId);
            snapshot.AddChildComponentUId(ChildComponentUIdList);

            snapshot.IsProtocolEnabled = IsProtocolEnabled;
            snapshot.UseParallelPoll = UseParallelPoll;
            snapshot.ResponseTimeout = ResponseTimeout;
            snapshot.InterrequestPause = InterrequestPause;
            snapshot.RetryCount = RetryCount;
            // Only the list is new: the snapshot holds the same MappedSlaveDevice objects as the
            // original.
            snapshot.Devices.AddRange(Devices);

            return snapshot;
        }

        public override bool CompareWith(IAggregate other)
        {
            if (!base.CompareWith(other))
                return false;

            // The device list is compared in order with CompareDevices, so a reordered list counts
            // as changed.
            return CompareDevices(Devices, (other as IMappedDevice)?.Devices);
        }
    }
}
