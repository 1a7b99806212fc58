/*
 * Persists ModbusMasterSerial aggregates as one indented camelCase JSON file. The base Repository
 * handles the memory cache, loading, reloading and deletion, so only deserialization and file
 * writing are specific to this type.
 */
using Modbus.DAL.Contracts;
using Modbus.Domain.Aggregates;
using Modbus.Domain.Aggregates.Base;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Modbus.DAL.Repositories
{
    internal class ModbusMasterSerialRepository(
        IMemoryStorage memoryStorage,
        IFileStorage fileStorage,
        ITargetRepository targetRepository,
        JsonConverter converter
    ) : Repository(memoryStorage, fileStorage, targetRepository, converter)
    {
        protected override IAggregate Deserialize(string data, Guid componentUid)
            => JsonSerializer.Deserialize<ModbusMasterSerial>(data, JsonOptions);

        public override void SaveToFile(IAggregate aggregate)
        {
            // Any other aggregate type is rejected before anything is written, so this repository
            // never writes a different aggregate's shape into the file.
            if (aggregate is not ModbusMasterSerial model) throw new InvalidDataException(nameof(aggregate));

            var jsonReady = JsonSerializer.Serialize(model, JsonOptions);
            _fileStorage.Save(jsonReady, model.GetDefaultFilePath());
        }
    }
}
