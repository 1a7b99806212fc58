/*
 * Loads and saves a serial Modbus master as a single JSON file through the base repository, using
 * the converter supplied at construction.
 */
using Modbus.DAL.Contracts;
using Modbus.Domain.Aggregates;
using Modbus.Domain.Aggregates.Base;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Modbus.DAL.Repositories
{
    internal class ModbusMasterSerialRepository(IMemoryStorage memoryStorage, IFileStorage fileStorage, ITargetRepository targetRepository, JsonConverter converter)
        : Repository(memoryStorage, fileStorage, targetRepository, converter)
    {
        protected override IAggregate Deserialize(string data, Guid componentUid)
        {
            // The component id is not needed here because the base loader assigns it after
            // deserializing.
            return JsonSerializer.Deserialize<ModbusMasterSerial>(data, JsonOptions);
        }
        public override void SaveToFile(IAggregate aggregate)
        {
            // Any other aggregate type is rejected with an InvalidDataException whose message is
            // the parameter name.
            if (aggregate is not ModbusMasterSerial serialAggregate)
                throw new InvalidDataException(nameof(aggregate));

            string jsonString = JsonSerializer.Serialize(serialAggregate, JsonOptions);
            _fileStorage.Save(jsonString, serialAggregate.GetDefaultFilePath());
        }
    }
}
