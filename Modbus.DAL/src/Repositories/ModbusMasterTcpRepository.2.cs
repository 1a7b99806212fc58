/*
 * Persists ModbusMasterTcp aggregates as a single JSON file at the model's default path. The
 * in-memory cache, loading, reloading and deletion all come from the base Repository, so only the
 * concrete type used for reading and writing is chosen here.
 */
using Modbus.DAL.Contracts;
using Modbus.Domain.Aggregates;
using Modbus.Domain.Aggregates.Base;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Modbus.DAL.Repositories
{
    internal class ModbusMasterTcpRepository(
        IMemoryStorage memoryStorage,
        IFileStorage fileStorage,
        ITargetRepository targetRepository,
        JsonConverter converter
    ) : Repository(memoryStorage, fileStorage, targetRepository, converter)
    {
        protected override IAggregate Deserialize(string data, Guid componentUid)
            => JsonSerializer.Deserialize<ModbusMasterTcp>(data, JsonOptions);

        public override void SaveToFile(IAggregate aggregate)
        {
            // The type check comes before serialization, so a wrong aggregate throws and nothing
            // reaches the file storage.
            if (aggregate is not ModbusMasterTcp model) throw new InvalidDataException(nameof(aggregate));

            var jsonReady = JsonSerializer.Serialize(model, JsonOptions);
            _fileStorage.Save(jsonReady, model.GetDefaultFilePath());
        }
    }
}
