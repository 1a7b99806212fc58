/*
 * Contract for keeping aggregates keyed by Guid: save, load, list, delete, test existence and
 * reset the store.
 */
using System;
using System.Collections.Generic;
using Modbus.Domain.Aggregates.Base;

namespace Modbus.DAL.Contracts;

internal interface IMemoryStorage
{
    void Save(Guid id, IAggregate aggregate);
    IAggregate Load(Guid id);
    IEnumerable<IAggregate> GetAll();
    void Delete(Guid id);
    bool Exists(Guid id);
    void Reset();
}
