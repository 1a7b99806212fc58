using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Modbus.Domain.Aggregates.Base;

namespace Modbus.DAL.Contracts
{
    /// <summary>
    /// Repository is a layer between storage and logic
    /// </summary>
    internal interface IRepository
    {
        /// <summary>
        /// Save/Update aggregate in ram and file
        /// </summary>
        /// <param name="model"></param>
        void Save(IAggregate model);

        /// <summary>
        /// Save/Update aggregate to file
        /// </summary>
        /// <param name="model"></param>
        void SaveToFile(IAggregate model);

        /// <summary>
        /// Return aggregate from ram memory
        /// </summary>
        /// <param name="id">id</param>
        /// <returns></returns>
        IAggregate? Get(Guid id);

        /// <summary>
        /// Return all aggregates in ram
        /// </summary>
        /// <returns></returns>
        IList<IAggregate> GetAll();

        /// <summary>
        /// Load aggregate from file
        /// </summary>
        /// <param name="id">id</param>
        /// <param name="filePath">filepath</param>
        /// <returns></returns>
        IAggregate LoadFromFile(Guid id, ImmutableArray<string> filePath);

        /// <summary>
        /// Load from file and store value to ram if not already
        /// </summary>
        /// <param name="id">id</param>
        /// <param name="filePath">filepath</param>
        /// <returns></returns>
        void Load(Guid id, ImmutableArray<string> filePath);

        /// <summary>
        /// Reload aggregate
        /// </summary>
        /// <param name="id">id</param>
        void ForceReload(Guid id);

        /// <summary>
        /// Delete aggregate from ram
        /// </summary>
        /// <param name="id">id</param>
        void Delete(Guid id);

        /// <summary>
        /// Clear all ram memory
        /// </summary>
        void Reset();

        /// <summary>
        /// Delete aggregate file
        /// </summary>
        /// <param name="id">Aggregate id</param>
        void DeleteFromFile(Guid id);

        /// <summary>
        /// Checks if an item (aggregate) already exists in memory
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        bool Exists(Guid id);
    }
}
