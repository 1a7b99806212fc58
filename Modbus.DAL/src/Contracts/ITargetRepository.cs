using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using TargetParser;

namespace Modbus.DAL.Contracts
{
    /// <summary>
    /// Repository is a layer between storage and logic
    /// </summary>
    internal interface ITargetRepository
    {
        /// <summary>
        /// Create/Parse new target
        /// </summary>
        void Register(Guid componentId, Component target);

        /// <summary>
        /// Register component for tags parsing
        /// Tags must be registered before channels
        /// </summary>
        void RegisterTags(Guid componentId, IEnumerable<Component> target);

        /// <summary>
        /// Gets the components for tags
        /// </summary>
        IEnumerable<Component> GetForTags(Guid componentId);

        /// <summary>
        /// Gets the channels for tags
        /// </summary>
        IReadOnlyList<Channel> GetChannelsForTags(Guid componentId);

        /// <summary>
        /// Return target from memory
        /// </summary>
        /// <param name="componentId">id</param>
        /// <returns></returns>
        Component? Get(Guid componentId);

        /// <summary>
        /// Return target channels from memory
        /// </summary>
        /// <param name="componentId">id</param>
        /// <returns></returns>
        IReadOnlyList<Channel> GetChannels(Guid componentId);

        /// <summary>
        /// Return target channel from memory
        /// </summary>
        /// <param name="componentId">id</param>
        /// <param name="channelId">target channel id</param>
        /// <returns></returns>
        Channel? GetChannel(Guid componentId, int channelId);

        /// <summary>
        /// Delete target from memory
        /// </summary>
        /// <param name="componentId">id</param>
        void Unregister(Guid componentId);

        /// <summary>
        /// Clear all memory
        /// </summary>
        void Reset();

        /// <summary>
        /// Return connection group names by component
        /// </summary>
        /// <param name="componentId">Component id</param>
        /// <returns></returns>
        ImmutableArray<string> GetConnectionGroups(Guid componentId);
    }
}
