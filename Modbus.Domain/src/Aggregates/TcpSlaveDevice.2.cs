/*
 * Represents a slave device polled over Modbus TCP. It holds the device's IP address, port, slave
 * id, polling and timing values, a comment, and its tag table. IsMasterSettings and
 * IsPollingEnabled both start true. Like the Modbus slave, it is stored as a default path plus a
 * CSV path and keeps its tags in ascending address order after batch adds. MappedSlaveDevice reads
 * its address, port, id, name, polling flag and comment to build the master's device entries.
 */
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using Modbus.Domain.Aggregates.Base;
using Modbus.Domain.ValueObjects;

namespace Modbus.Domain.Aggregates;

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

    public TcpSlaveDevice(Type controllerType)
    {
        ControllerType = controllerType;
    }
    
    public TcpSlaveDevice(Guid componentUId, string instanceName, string componentPath, Type controllerType)
            : base(componentUId, instanceName, componentPath, controllerType)
    {
    }

    #region File methods
    
    /// <summary>
    /// The second entry differs only in its extension, which becomes csv.
    /// </summary>
    public override ImmutableArray<string> GetFilePath()
    {
        var json = GetDefaultFilePath();
        var csv = Path.ChangeExtension(json, "csv");

        return ImmutableArray.Create(json, csv);
    }
    #endregion

    #region Tag list operations
    /// <summary>
    /// Filters out guids already present, adds the rest, and rebuilds the dictionary ordered by
    /// AddressInt once per batch. A null batch, or one with nothing new, leaves the dictionary
    /// untouched.
    /// </summary>
    public override void AddTags(IEnumerable<Tag> tagList)
    {
        if (tagList is null)
            return;
        var tags = tagList.Where(tag => !Tags.ContainsKey(tag.TagGuid)).ToList();
        if (tags.Count == 0)
            return;
        foreach (var tag in tags)
        {
            Tags.Add(tag.TagGuid, tag);
        }
        Tags = Tags.OrderBy(x => x.Value.AddressInt).ToDictionary();

    }
    #endregion
    
    #region Snapshot
    /// <summary>
    /// Settings go through the identity constructor and the object initializer. Each tag is then
    /// passed through new Tag(tag) and added one at a time with the inherited AddTag, not with the
    /// sorting AddTags above.
    /// </summary>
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
            StartAddress = StartAddress

        };
        foreach (var tag in GetAllTags())
        {
            snapshot.AddTag(new Tag(tag));
        }

        // The links are not constructor arguments, so they are copied after creation.
        snapshot.SetParentComponentUId(ParentComponentUId);
        snapshot.SetChildComponentUId(ChildComponentUId);
        return snapshot;
    }
    #endregion
}
