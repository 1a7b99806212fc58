/*
 * Stores a ModbusSlave as two files that share a base name: the aggregate as JSON and its tags as
 * CSV. Loading builds the aggregate from the JSON through the base LoadFromFile. It then imports
 * the CSV against the channels registered for this id's tags in the target repository, attaches
 * the tags, and only then caches the aggregate in memory.
 */
using Modbus.DAL.Contracts;
using Modbus.DAL.Serialization;
using Modbus.Domain.Aggregates;
using Modbus.Domain.Aggregates.Base;
using Modbus.Domain.ValueObjects;
using System.Collections.Immutable;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.IO;

namespace Modbus.DAL.Repositories
{
    internal class ModbusSlaveRepository(
        IMemoryStorage memoryStorage,
        IFileStorage fileStorage,
        ITargetRepository targetRepository,
        JsonConverter converter
    ) : Repository(memoryStorage, fileStorage, targetRepository, converter)
    {
        private readonly SlaveCsvTagSerializer _csvTagSerializer = new();

        protected override IAggregate Deserialize(string data, Guid componentUid)
            => JsonSerializer.Deserialize<ModbusSlave>(data, JsonOptions)!;

        public override void SaveToFile(IAggregate aggregate)
        {
            if (aggregate is not ModbusSlave model) throw new InvalidDataException(nameof(aggregate));

            var jsonFileName = model.GetDefaultFilePath();
            string jsonReady = JsonSerializer.Serialize(model, JsonOptions);
            _fileStorage.Save(jsonReady, jsonFileName);

            // The CSV path mirrors the JSON path, so "cfg/slave1.json" becomes "cfg/slave1.csv".
            // Load derives the name the same way, so the two must stay in step.
            var csvFileName = Path.ChangeExtension(jsonFileName, "csv");
            string csvReady = _csvTagSerializer.Export(model.GetAllTags());

            // The CSV is written as UTF-8 with a byte order mark, and Load reads it back with the
            // same encoding.
            _fileStorage.Save(csvReady, csvFileName, new UTF8Encoding(encoderShouldEmitUTF8Identifier: true));
        }

        public override void Load(Guid id, ImmutableArray<string> fileNames)
        {
            ModbusSlave aggregate = (ModbusSlave)LoadFromFile(id, fileNames);

            var csvFileName = Path.ChangeExtension(aggregate.GetDefaultFilePath(), "csv");
            var csvTagsFile = _fileStorage.Load(csvFileName, new UTF8Encoding(encoderShouldEmitUTF8Identifier: true));

            // Tags resolve their channels from components registered with RegisterTags for this
            // id. If none were registered, the serializer receives an empty channel list.
            IReadOnlyCollection<Tag> tags = _csvTagSerializer.Import(csvTagsFile, _targetRepository.GetChannelsForTags(id));
            aggregate.AddTags(tags);

            // Caching happens only after the tags are attached, unlike the base Load, so the
            // cached slave already carries its tags.
            _memoryStorage.Save(id, aggregate);
        }
    }
}
