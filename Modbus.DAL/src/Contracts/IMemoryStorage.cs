using System;
using System.Collections.Generic;
using Modbus.Domain.Aggregates.Base;

namespace Modbus.DAL.Contracts
{
    /// <summary>
    /// Way to read and write/Ram
    /// </summary>
    internal interface IMemoryStorage
    {
        /// <summary>
        /// Add new aggregate to memo
        /// </summary>
        /// <param name="id"></param>
        /// <param name="aggregate"></param>
        void Add(Guid id, IAggregate aggregate);

        /// <summary>
        /// Return aggregat from ram memory
        /// </summary>
        /// <param name="id">aggregate id</param>
        /// <returns></returns>
        IAggregate Get(Guid id);

        /// <summary>
        /// Return aggregat from ram memory
        /// </summary>
        /// <returns></returns>
        IList<IAggregate> GetAll();

        /// <summary>
        /// Delete from memory
        /// </summary>
        /// <param name="id">aggregate id</param>
        void Delete(Guid id);

        /// <summary>
        /// Checks if an item already exists.
        /// </summary>
        /// <param name="id">aggregate id</param>
        /// <returns></returns>
        bool Exists(Guid id);

        /// <summary>
        /// Clears all storage
        /// </summary>
        void Reset();
    }
}
