/*
 * Contract for keeping aggregates by Guid, with separate operations for the held copy and for
 * files. LoadFromFile returns an aggregate read from an ImmutableArray<string> path, while Load
 * takes the same arguments and returns nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Modbus.Domain.Aggregates.Base;

namespace Modbus.DAL.Contracts;

internal interface IRepository
{
    void Save(IAggregate model);
    void SaveToFile(IAggregate model);
    IAggregate Get(Guid id);
    IEnumerable<IAggregate> GetAll();
    IAggregate LoadFromFile(Guid id, ImmutableArray<string> filePath);
    void Load(Guid id, ImmutableArray<string> filePath);
    void ForceReload(Guid id);
    void Delete(Guid id);
    void Reset();
    void DeleteFromFile(Guid id);
    bool Exists(Guid id);
}
