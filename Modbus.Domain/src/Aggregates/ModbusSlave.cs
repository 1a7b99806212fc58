/*
 * Holds a slave's protocol settings together with its tag table, which it keeps ordered by parsed
 * register address. AddTag and AddTags both rebuild the Tags dictionary sorted by AddressInt after
 * inserting. GetSnapshot copies the identity and protocol settings first and adds FastCopy copies
 * of the tags last.
 */
using Modbus.Domain.ValueObjects;
using Modbus.Domain.Aggregates.Base;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;

namespace Modbus.Domain.Aggregates
{
    internal class ModbusSlave : TagAggregateBase
    {
        public bool IsProtocolEnabled { get; set; }
        public bool IsWatchdogEnabled { get; set; }
        public string SlaveId { get; set; } = string.Empty;
        public string ResponseDelayMs { get; set; } = string.Empty;
        public string WatchdogTimeoutMs { get; set; } = string.Empty;

        public ModbusSlave(Type controllerType)
        {
            ControllerType = controllerType;
        }

        public ModbusSlave(Guid componentUId, string instanceName, string componentPath, Type controllerType) :
            base(componentUId, instanceName, componentPath, controllerType)
        {
        }

        public override ImmutableArray<string> GetFilePath()
        {
            // Returns the default path and the same path with its extension changed to .csv; if
            // the default already ends in .csv, both entries are equal.
            var jsonPath = GetDefaultFilePath();
            var csvPath = Path.ChangeExtension(jsonPath, "csv");
            return ImmutableArray.Create(jsonPath, csvPath);
        }

        public override void AddTag(Tag tag)
        {
            base.AddTag(tag);

            // Tags is rebuilt as a new dictionary filled in ascending AddressInt order. OrderBy is
            // stable, so tags with equal addresses keep their relative order, and tags with an
            // invalid address (-1) come first.
            if (Tags.Count > 0)
                Tags = Tags.OrderBy(x=> x.Value.AddressInt).ToDictionary(x=> x.Key, x=> x.Value);
        }

        public override void AddTags(IEnumerable<Tag> tagList)
        {
            if (tagList is null)
                return;
            // Tags whose TagGuid is already present are skipped silently. Two tags in tagList that
            // share a TagGuid both pass this filter, and the second one makes Dictionary.Add
            // throw.
            var newTags = tagList.Where(tag => !Tags.ContainsKey(tag.TagGuid)).ToList();
            if (newTags.Count == 0)
                return;

            foreach (var tag in newTags)
                Tags.Add(tag.TagGuid, tag);

            Tags = Tags.OrderBy(x => x.Value.AddressInt).ToDictionary(x => x.Key, x => x.Value);
        }

        public override ModbusSlave GetSnapshot()
        {
            var snapshot = new ModbusSlave(ControllerType);

            snapshot.SetInstanceName(InstanceName);
            snapshot.SetComponentUId(ComponentUId);
            snapshot.SetComponentPath(ComponentPath);
            snapshot.SetParentComponentUId(ParentComponentUId);
            snapshot.AddChildComponentUId(ChildComponentUIdList);

            snapshot.IsProtocolEnabled = IsProtocolEnabled;
            snapshot.SlaveId = SlaveId;
            snapshot.ResponseDelayMs = ResponseDelayMs;
            snapshot.IsWatchdogEnabled = IsWatchdogEnabled;
            snapshot.WatchdogTimeoutMs = WatchdogTimeoutMs;
            snapshot.ByteWordOrder = ByteWordOrder;

            // StartAddress and MaxRegistersCount must be set before the tags are added,
            // because the tag are using the current values to figure out
            // whether a tag falls out of Modbus address space.
            snapshot.StartAddress = StartAddress;
            snapshot.MaxRegistersCount = MaxRegistersCount;

            var myTags = GetAllTags();
            var tags = new List<Tag>(myTags.Count);
            // FastCopy keeps each TagGuid, so the snapshot's Tags keys match the original's.
            foreach (var tag in myTags)
                tags.Add(tag.FastCopy());
            snapshot.AddTags(tags);

            return snapshot;
        }
    }
}
