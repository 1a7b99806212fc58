/*
 * Loads and saves a TCP Modbus master as one JSON file at its default path, relying on the base
 * repository and the converter passed in.
 */
using Modbus.DAL.Contracts;
using Modbus.Domain.Aggregates;
using Modbus.Domain.Aggregates.Base;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Modbus.DAL.Repositories
{
    internal class ModbusMasterTcpRepository(IMemoryStorage memoryStorage, IFileStorage fileStorage, ITargetRepository targetRepository, JsonConverter converter)
        : Repository(memoryStorage, fileStorage, targetRepository, converter)
    {
        protected override IAggregate Deserialize(string data, Guid componentUid)
        {
            // The id is ignored here; the base LoadFromFile sets the id, instance name and path
            // after this returns.
            return JsonSerializer.Deserialize<ModbusMasterTcp>(data, JsonOptions);
        }
        public override void SaveToFile(IAggregate aggregate)
        {
            // An aggregate of any other type is rejected before serializing.
            if (aggregate is not ModbusMasterTcp tcpAggregate)
                throw new InvalidDataException(nameof(aggregate));

            string jsonString = JsonSerializer.Serialize(tcpAggregate, JsonOptions);
            _fileStorage.Save(jsonString, tcpAggregate.GetDefaultFilePath());
        }
    }
}
