/*
 * Persists TcpServer aggregates as one JSON file at the model's default path. Everything else,
 * including the memory cache, reloading and deletion, comes from the base Repository.
 */
using Modbus.DAL.Contracts;
using Modbus.Domain.Aggregates;
using Modbus.Domain.Aggregates.Base;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Modbus.DAL.Repositories
{
    internal class TcpServerRepository(
        IMemoryStorage memoryStorage,
        IFileStorage fileStorage,
        ITargetRepository targetRepository,
        JsonConverter converter
    ) : Repository(memoryStorage, fileStorage, targetRepository, converter)
    {
        protected override IAggregate Deserialize(string data, Guid componentUid)
            => JsonSerializer.Deserialize<TcpServer>(data, JsonOptions)!;

        public override void SaveToFile(IAggregate aggregate)
        {
            // Rejecting other types keeps a mistaken call from writing a foreign aggregate into
            // this file.
            if (aggregate is not TcpServer model) throw new InvalidDataException(nameof(aggregate));

            var jsonReady = JsonSerializer.Serialize(model, JsonOptions);
            _fileStorage.Save(jsonReady, model.GetDefaultFilePath());
        }
    }
}
