/*
 * Loads and saves a TCP server's settings as a single JSON file at its default path, with the base
 * repository doing the caching and file lookup.
 */
using Modbus.DAL.Contracts;
using Modbus.Domain.Aggregates;
using Modbus.Domain.Aggregates.Base;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Modbus.DAL.Repositories
{
    internal class TcpServerRepository(IMemoryStorage memoryStorage, IFileStorage fileStorage, ITargetRepository targetRepository, JsonConverter converter)
        : Repository(memoryStorage, fileStorage, targetRepository, converter)
    {
        protected override IAggregate Deserialize(string data, Guid componentUid)
        {
            // The component id is applied later by the base loader, not here.
            return JsonSerializer.Deserialize<TcpServer>(data, JsonOptions);
        }
        public override void SaveToFile(IAggregate aggregate)
        {
            // Any aggregate that is not a TCP server is rejected.
            if (aggregate is not TcpServer tcpServerAggregate)
                throw new InvalidDataException(nameof(aggregate));

            string jsonString = JsonSerializer.Serialize(tcpServerAggregate, JsonOptions);
            _fileStorage.Save(jsonString, tcpServerAggregate.GetDefaultFilePath());
        }
    }
}
