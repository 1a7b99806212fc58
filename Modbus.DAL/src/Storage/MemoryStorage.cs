/*
 * Keeps aggregates in a Guid-keyed dictionary and takes every read and write under a lock on that
 * dictionary, so callers on different threads see a consistent map.
 */
using Modbus.DAL.Contracts;
using Modbus.Domain.Aggregates.Base;

namespace Modbus.DAL.Storage
{
    internal class MemoryStorage : IMemoryStorage
    {
        private readonly Dictionary<Guid, IAggregate> _storage = [];

        public void Add(Guid id, IAggregate aggregate)
        {
            // An empty Guid is silently ignored, and adding an existing id replaces the stored
            // aggregate.
            if (id != Guid.Empty)
            {
                lock (_storage)
                {
                    _storage[id] = aggregate;
                }
            }
        }

        public IAggregate? Get(Guid id)
        {
            lock (_storage)
            {
                return _storage.GetValueOrDefault(id);
            }
        }

        public IList<IAggregate> GetAll()
        {
            lock (_storage)
            {
                // Returns a new list copied under the lock, so later adds or deletes do not change
                // it.
                return [.. _storage.Values];
            }
        }

        public void Delete(Guid id)
        {
            lock (_storage)
            {
                _storage.Remove(id);
            }
        }

        public bool Exists(Guid id)
        {
            lock (_storage)
            {
                return _storage.ContainsKey(id);
            }
        }

        public void Reset()
        {
            lock (_storage)
            {
                _storage.Clear();
            }
        }
    }
}
