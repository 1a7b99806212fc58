/*
 * Describes a Modbus slave that exposes a tag table, with protocol and watchdog switches, a slave
 * id and timing values stored as strings. Tags live in the inherited dictionary keyed by TagGuid.
 * After each add, the dictionary is rebuilt from the tags sorted by ascending register address.
 * The slave is stored as two files, a default path and a CSV path beside it. GetSnapshot copies
 * the settings and re-adds FastCopy clones of the tags through AddTags.
 */
using System.Collections.Immutable;
using Modbus.Domain.Aggregates.Base;
using Modbus.Domain.ValueObjects;

namespace Modbus.Domain.Aggregates;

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

    public ModbusSlave(Guid componentUId, string instanceName, string componentPath, Type controllerType)
            : base(componentUId, instanceName, componentPath, controllerType)
    {
    }
    
    #region File methods
    /// <summary>
    /// Returns the default path and the same path with a csv extension; for example, a default of
    /// dev/s1.json yields dev/s1.csv as the second entry.
    /// </summary>
    public override ImmutableArray<string> GetFilePath()
    {
        var json = GetDefaultFilePath();
        var csv = Path.ChangeExtension(json, "csv");

        return ImmutableArray.Create(json, csv);
    }
    #endregion
    
    #region Tag list operations
    public override void AddTag(Tag tag)
    {
        base.AddTag(tag);
        // The tags are rebuilt into a new dictionary from the AddressInt-ordered sequence;
        // unparsable addresses (-1) sort first.
        if (Tags.Count > 0)
            Tags = Tags.OrderBy(x => x.Value.AddressInt).ToDictionary();
    }

    public override void AddTags(IEnumerable<Tag> tagList)
    {
        if (tagList is null)
            return;
        // Tags whose TagGuid is already present are dropped silently. A guid repeated within
        // tagList itself reaches Tags.Add twice, which throws.
        var tags = tagList.Where(tag => !Tags.ContainsKey(tag.TagGuid)).ToList();
        // With nothing new there is no re-sort, and the dictionary instance stays the same.
        if (tags.Count == 0)
            return;
        foreach (var tag in tags)
        {
            Tags.Add(tag.TagGuid, tag);
        }
        // The sort runs once after the whole batch rather than once per tag.
        Tags = Tags.OrderBy(x => x.Value.AddressInt).ToDictionary();
    }
    #endregion
    #region Snapshot
    public override ModbusSlave GetSnapshot()
    {
        var snapshot = new ModbusSlave(ControllerType);
        snapshot.SetInstanceName(InstanceName);
        snapshot.SetComponentUID(ComponentUId);
        snapshot.SetComponentPath(ComponentPath);
        snapshot.SetParentComponentUId(ParentComponentUId);
        snapshot.SetChildComponentUId(ChildComponentUId);
        snapshot.IsProtocolEnabled = IsProtocolEnabled;
        snapshot.SlaveId = SlaveId;
        snapshot.ResponseDelayMs = ResponseDelayMs;
        snapshot.IsWatchdogEnabled = IsWatchdogEnabled;
        snapshot.WatchdogTimeoutMs = WatchdogTimeoutMs;
        snapshot.ByteWordOrder = ByteWordOrder;
        snapshot.StartAddress = StartAddress;
        snapshot.MaxRegistersCount = MaxRegistersCount;

        // FastCopy keeps each TagGuid, so the snapshot's tags share identity with the originals;
        // AddTags then files them in address order.
        var tags = GetAllTags();
        var list = new List<Tag>(tags.Count);
        foreach (var tag in tags)
        {
            list.Add(tag.FastCopy());
        }
        snapshot.AddTags(list);

        return snapshot;
    }
    #endregion
}
