/*
 * Describes a device reached over TCP, holding its polling and connection settings as strings and
 * inheriting from the tag base a Guid-keyed tag dictionary. A bulk add keeps the tags in ascending
 * address order. The device saves to two files, the default JSON path and a CSV file of the same
 * name. Its snapshot copies every setting, rebuilds each tag as a new Tag instance, and then
 * copies the parent and child identifiers.
 */
using Modbus.Domain.Aggregates.Base;
using Modbus.Domain.Enums;
using Modbus.Domain.ValueObjects;
using System.Collections.Immutable;
using System.IO;

namespace Modbus.Domain.Aggregates
{
    internal class TcpSlaveDevice : TagAggregateBase, IDevice
    {
        public bool IsPollingEnabled { get; set; } = true;
        public string SlaveId { get; set; } = string.Empty;
        public string IpAddress { get; set; } = string.Empty;
        public bool IsMasterSettings { get; set; } = true;
        public string PollPeriod { get; set; } = string.Empty;
        public string Port { get; set; } = string.Empty;
        public string ResponseTimeout { get; set; } = string.Empty;
        public string RetryCount { get; set; } = string.Empty;
        public string Comment { get; set; } = string.Empty;

        public TagMapMode TagMapMode { get; set; }
        public Guid? ExternalDevice { get; set; }

        /// <summary>
        /// This constructor sets no name or path, so Link stays Guid.Empty and
        /// ChildComponentUIdList stays null until the setters are called.
        /// </summary>
        public TcpSlaveDevice(Type controllerType)
        {
            ControllerType = controllerType;
        }

        public TcpSlaveDevice(Guid componentUId, string instanceName, string componentPath, Type controllerType)
            : base(componentUId, instanceName, componentPath, controllerType)
        {
        }

        public override ImmutableArray<string> GetFilePath()
        {
            string jsonPath = GetDefaultFilePath();
            // Only the extension changes, so "Devices/Plc1.json" becomes "Devices/Plc1.csv" and
            // both files share a folder and stem.
            string csvPath = Path.ChangeExtension(jsonPath, ".csv");
            return [jsonPath, csvPath];
        }

        public override void AddTags(IEnumerable<Tag>? tagList)
        {
            if (tagList == null) return;
            // Tags whose Guid is already stored are dropped here, and if nothing new remains the
            // dictionary is left untouched and unsorted.
            var list = tagList.Where(tag => !Tags.ContainsKey(tag.TagGuid)).ToList();
            if (list.Count == 0) return;
            foreach (var tag in list)
                Tags.Add(tag.TagGuid, tag);
            // The dictionary is rebuilt in ascending AddressInt order, so GetAllTags returns
            // addresses in order after a bulk add, while single AddTag calls only append.
            Tags = Tags.OrderBy(x => x.Value.AddressInt).ToDictionary();
        }

        public override TcpSlaveDevice GetSnapshot()
        {
            var snapshot = new TcpSlaveDevice(ComponentUId, InstanceName, ComponentPath, ControllerType)
            {
                IsPollingEnabled = IsPollingEnabled,
                IsMasterSettings = IsMasterSettings,
                SlaveId = SlaveId,
                IpAddress = IpAddress,
                PollPeriod = PollPeriod,
                Port = Port,
                ResponseTimeout = ResponseTimeout,
                RetryCount = RetryCount,
                ByteWordOrder = ByteWordOrder,
                Comment = Comment,
                MaxRegistersCount = MaxRegistersCount,
                StartAddress = StartAddress,
                TagMapMode = TagMapMode,
                ExternalDevice = ExternalDevice
            };
            // Each tag goes through AddTag as a new Tag instance, so the snapshot keeps the order
            // that GetAllTags returned and skips duplicate Guids.
            foreach (var tag in GetAllTags())
                snapshot.AddTag(new Tag(tag));
            snapshot.SetParentComponentUId(ParentComponentUId);
            // A null child list leaves the snapshot's list null; otherwise its ids are added one
            // by one into a list the snapshot owns.
            snapshot.AddChildComponentUId(ChildComponentUIdList);
            return snapshot;
        }
    }
}
