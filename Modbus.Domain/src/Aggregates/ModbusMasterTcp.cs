/*
 * Holds a TCP master's protocol settings and the list of slave devices it maps, as
 * MappedSlaveDevice summaries. GetSnapshot copies the settings into a new instance for later
 * comparison. CompareWith runs the base field comparison and then checks the device list entry by
 * entry, so an edit to either shows up as a difference.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Modbus.Domain.ValueObjects;
using Modbus.Domain.Aggregates.Base;

namespace Modbus.Domain.Aggregates
{
    internal class ModbusMasterTcp : AggregateBase, IMappedDevice
    {
        public bool IsProtocolEnabled { get; set; }
        public bool UseParallelPoll { get; set; }
        public string ResponseTimeout { get; set; } = string.Empty;
        public string InterrequestPause { get; set; } = string.Empty;
        public string RetryCount { get; set; } = string.Empty;
        /// <summary>
        /// Get-only: callers change the list's contents, never the list itself, and snapshots fill
        /// their own list with AddRange.
        /// </summary>
        [DoNotCompare] public List<MappedSlaveDevice> Devices { get; } = new List<MappedSlaveDevice>();

        public ModbusMasterTcp(Type controllerType)
        {
            ControllerType = controllerType;
        }

        public ModbusMasterTcp(Guid componentUId, string instanceName, string componentPath, Type controllerType) :
            base(componentUId, instanceName, componentPath, controllerType)
        {
        }

        public override ModbusMasterTcp GetSnapshot()
        {
            var snapshot = new ModbusMasterTcp(ControllerType);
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
            // AddRange copies references, so the original and the snapshot share MappedSlaveDevice
            // objects, and an UpdateParameters call on one shows in both.
            snapshot.Devices.AddRange(Devices);

            return snapshot;
        }

        /// <summary>
        /// Pairs entries by position and compares settings only, not Id; lists of different length
        /// are reported as different at once.
        /// </summary>
        protected bool CompareDevices(List<MappedSlaveDevice> list1, List<MappedSlaveDevice> list2)
        {
            if (list1.Count != list2.Count)
                return false;

            for (var i = 0; i < list1.Count; i++)
                if (!list1[i].AreDevicesEqual(list2[i]))
                    return false;
            return true;
        }

        public override bool CompareWith(IAggregate other)
        {
            if (!base.CompareWith(other))
                return false;

            return CompareDevices(Devices, (other as IMappedDevice)?.Devices);
        }
    }
}
