/*
 * Contract mapping a component Guid to TargetParser data. Register and Get handle a single
 * Component, while RegisterTags and GetForTags handle a collection, and each side has its own
 * channel lookup. Unregister and Reset drop entries.
 */
using System;
using System.Collections.Generic;
using TargetParser;

namespace Modbus.DAL.Contracts;

internal interface ITargetRepository
{
    void Register(Guid componentId, Component target);
    void RegisterTags(Guid componentId, IEnumerable<Component> target);
    IEnumerable<Component> GetForTags(Guid componentId);
    IReadOnlyList<TargetParser.Channel> GetChannelsForTags(Guid componentId);
    Component Get(Guid componentId);
    IReadOnlyList<TargetParser.Channel> GetChannels(Guid componentId);
    TargetParser.Channel GetChannel(Guid componentId, int channelId);
    void Unregister(Guid componentId);
    void Reset();
}
