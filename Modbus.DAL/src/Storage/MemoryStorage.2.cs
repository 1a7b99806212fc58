/*
 * Keeps aggregates in a Guid-keyed dictionary that lives as long as the instance. Lookups of
 * unknown ids return null or false, and removing one does nothing.
 */
using Modbus.DAL.Contracts;
using Modbus.Domain.Aggregates.Base;
using System;
using System.Collections.Generic;

namespace Modbus.DAL.Storage;

/// <summary>
/// Хранилище данных в памяти
/// </summary>
internal class MemoryStorage : IMemoryStorage
{
    private readonly Dictionary<Guid, IAggregate> _storage = [];

    ///<inheritdoc/>
    public void Save(Guid id, IAggregate aggregate)
    {
        // Saving under an existing id replaces the stored aggregate.
        _storage[id] = aggregate;
    }

    ///<inheritdoc/>
    public IAggregate? Load(Guid id)
    {
        return _storage.TryGetValue(id, out IAggregate? aggregate) ? aggregate : null;
    }

    ///<inheritdoc/>
    public IEnumerable<IAggregate> GetAll()
    {
        // Returns the dictionary's live value collection. Saving, deleting or resetting while a
        // caller enumerates it makes that enumeration throw InvalidOperationException.
        return _storage.Values;
    }

    ///<inheritdoc/>
    public void Delete(Guid id)
    {
        // Deleting an unknown id is ignored.
        _ = _storage.Remove(id);
    }

    ///<inheritdoc/>
    public bool Exists(Guid id)
    {
        return _storage.ContainsKey(id);
    }

    ///<inheritdoc/>
    public void Reset()
    {
        _storage.Clear();
    }
}
