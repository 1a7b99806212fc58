/*
 * Keeps, per component id, the parsed target component and a separate list of tag components, and
 * answers channel lookups from them for the converters and repositories. One lock on _store guards
 * both dictionaries, and an empty id is never stored.
 */
using Modbus.DAL.Contracts;
using Modbus.DAL.Properties;
using System.Collections.Immutable;
using TargetParser;

namespace Modbus.DAL.Repositories;

internal class TargetRepository : ITargetRepository
{
    private readonly Dictionary<Guid, Component> _store = new();
    private readonly Dictionary<Guid, IEnumerable<Component>> _tagComponentStore = new();
    public void Register(Guid componentId, Component target)
    {
        if (componentId == Guid.Empty)
            return;

        lock (_store)
            _store[componentId] = target;
    }

    public void RegisterTags(Guid componentId, IEnumerable<Component> target)
    {
        if (componentId == Guid.Empty)
            return;

        lock (_store)
            _tagComponentStore[componentId] = target;
    }

    public Component? Get(Guid componentId)
    {
        lock (_store)
            return _store.GetValueOrDefault(componentId);
    }

    public IEnumerable<Component> GetForTags(Guid componentId)
    {
        lock (_store)
            return _tagComponentStore.TryGetValue(componentId, out var store) ? store : Array.Empty<Component>();
    }

    public IReadOnlyList<Channel> GetChannels(Guid componentId)
    {
        var component = Get(componentId);
        // Only the first input/output configuration is used and its channels are copied into a new
        // list; an unknown component or one without configurations gives an empty list.
        var channels = component?.InputOutputConfigs.FirstOrDefault()?.Channels.ToList();
        return channels ?? new List<Channel>();
    }

    public Channel GetChannel(Guid componentId, int channelId)
    {
        var channels = GetChannels(componentId);
        var chanIdString = channelId.ToString();
        // Channel ids are strings, so the number is compared in its decimal form, e.g. 4 matches
        // Id "4"; no match throws.
        return channels.FirstOrDefault(c => c.Id == chanIdString) ??
               throw new InvalidOperationException(string.Format(ExceptionMessages.ChannelNotFound, chanIdString, componentId));
    }

    public IReadOnlyList<Channel> GetChannelsForTags(Guid componentId)
    {
        // Each tag component contributes the first channel of its first configuration, and
        // components with none are dropped.
        return GetForTags(componentId).Select(x => x.InputOutputConfigs.FirstOrDefault()?.Channels.FirstOrDefault())
            .OfType<Channel>()
            .ToList();
    }

    public ImmutableArray<string> GetConnectionGroups(Guid componentId)
    {
        // The connector VisualIds of the registered target; an unknown component gives none.
        return Get(componentId)?.Connectors.Select(c => c.VisualId).ToImmutableArray() ?? [];
    }

    public void Unregister(Guid componentId)
    {
        lock (_store)
        {
            _store.Remove(componentId, out _);
            _tagComponentStore.Remove(componentId, out _);
        }
    }
    public void Reset()
    {
        lock (_store)
        {
            _store.Clear();
            _tagComponentStore.Clear();
        }
    }
}
