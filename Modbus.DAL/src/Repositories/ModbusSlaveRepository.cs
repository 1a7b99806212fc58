/*
 * Stores a Modbus slave as a JSON settings file plus a CSV tag list with the same base name. On
 * load, the base repository reads the JSON first, then the CSV tags are imported against the tag
 * channels registered for that slave.
 */
using Modbus.DAL.Contracts;
using Modbus.DAL.Serialization;
using Modbus.Domain.Aggregates;
using Modbus.Domain.Aggregates.Base;
using Modbus.Domain.ValueObjects;
using System.Collections.Immutable;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Modbus.DAL.Repositories
{
    internal class ModbusSlaveRepository(IMemoryStorage memoryStorage, IFileStorage fileStorage, ITargetRepository targetRepository, JsonConverter converter)
        : Repository(memoryStorage, fileStorage, targetRepository, converter)
    {
        private readonly SlaveCsvTagSerializer _csvTagSerializer = new();
        protected override IAggregate Deserialize(string data, Guid componentUid)
        {
            return JsonSerializer.Deserialize<ModbusSlave>(data, JsonOptions);
        }
        public override void SaveToFile(IAggregate aggregate)
        {
            if (aggregate is not ModbusSlave slaveAggregate)
                throw new InvalidDataException(nameof(aggregate));
            var path = slaveAggregate.GetDefaultFilePath();
            // Json
            var jsonString = JsonSerializer.Serialize(slaveAggregate, JsonOptions);
            _fileStorage.Save(jsonString, path);

            // Only the extension changes, so a path ending Slave1.json gives Slave1.csv, and the
            // file is written as UTF-8 with a byte order mark.
            var csvPath = Path.ChangeExtension(path, "csv");
            var csvString = _csvTagSerializer.Export(slaveAggregate.GetAllTags());
            _fileStorage.Save(csvString, csvPath, encoding: new UTF8Encoding(true));
        }
        public override IAggregate LoadFromFile(Guid id, ImmutableArray<string> fileNames)
        {
            var modbusSlaveAggregate = (ModbusSlave)base.LoadFromFile(id, fileNames);
            // CSV
            var csvFileName = Path.ChangeExtension(modbusSlaveAggregate.GetDefaultFilePath(), "csv");
            var csvData = _fileStorage.Load(csvFileName, encoding: new UTF8Encoding(true));
            // The channels come from components registered through RegisterTags for this id; with
            // none registered, the import gets an empty list.
            IReadOnlyCollection<Tag> tags = _csvTagSerializer.Import(csvData, _targetRepository.GetChannelsForTags(id));
            modbusSlaveAggregate.AddTags(tags);

            return modbusSlaveAggregate;
        }
    }
}
