/*
 * Keeps target Component descriptions in memory in two independent dictionaries keyed by component
 * Guid. One holds a Component per component for its own channels; the other holds the Components
 * whose channels are offered to that component's tags. Registering again for an id replaces the
 * earlier entry, and Unregister and Reset clear both maps together.
 */
using Modbus.DAL.Contracts;
using Modbus.DAL.Properties;
using TargetParser;

namespace Modbus.DAL.Repositories
{
    internal class TargetRepository : ITargetRepository
    {
        private readonly Dictionary<Guid, Component> _store = new();

        private readonly Dictionary<Guid, IEnumerable<Component>> _tagComponentStore = new();

        public void Register(Guid componentId, Component target)
            => _store[componentId] = target;

        //So that a tag gets the right channels assigned, for input adressing
        public void RegisterTags(Guid componentId, IEnumerable<Component> target)
        => _tagComponentStore[componentId] = target;

        public Component? Get(Guid componentId)
            => _store.TryGetValue(componentId, out var c) ? c : null;

        public IEnumerable<Component> GetForTags(Guid componentId)
            => _tagComponentStore.TryGetValue(componentId, out var c) ? c : [];

        public IReadOnlyList<Channel> GetChannels(Guid componentId)
        {
            // An unregistered id yields an empty list instead of an error.
            var comp = Get(componentId);

            //The InputOutputConfigs first value always contains the standard channels, (for comm components).
            var inputOutputConfiguration = comp?.InputOutputConfigs.FirstOrDefault();

            var channels = inputOutputConfiguration?.Channels
                                                    .ToList();

            return channels ?? [];
        }
        public Channel GetChannel(Guid componentId, int channelId)
        {
            var chanIdString = channelId.ToString();
            // Channel ids are strings, so the int is compared by its text: channelId 3 matches Id
            // "3". When nothing matches, ChannelNotFound is thrown.
            var channel = GetChannels(componentId).FirstOrDefault(c => c.Id == chanIdString);

            return channel ?? throw new InvalidOperationException(string.Format(ExceptionMessages.ChannelNotFound, chanIdString, componentId));
        }

        public IReadOnlyList<Channel> GetChannelsForTags(Guid componentId)
        {
            // Each tag component contributes at most the first channel of its first configuration.
            // Components lacking either are dropped by OfType, so the result can be shorter than
            // the registered list.
            return GetForTags(componentId)
                .Select(x => x.InputOutputConfigs.FirstOrDefault()?.Channels.FirstOrDefault())
                .OfType<Channel>()
                .ToList();
        }

        public void Unregister(Guid componentId)
        {
            _store.Remove(componentId, out _);
            _tagComponentStore.Remove(componentId, out _);
        }

        public void Reset()
        {
            _store.Clear();
            _tagComponentStore.Clear();
        }
    }
}
