/*
 * Stores TcpSlaveDevice aggregates as a JSON file with a CSV file of tags beside it, using
 * SlaveDeviceCsvTagSerializer. Load first builds the aggregate from the JSON through the base
 * LoadFromFile. It then imports the CSV using the channels registered for this id's tags and
 * caches the aggregate once the tags are attached. SerialSlaveDeviceRepository inherits all of
 * this behaviour.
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
    internal class TcpSlaveDeviceRepository(
        IMemoryStorage memoryStorage,
        IFileStorage fileStorage,
        ITargetRepository targetRepository,
        JsonConverter converter)
    : Repository(memoryStorage, fileStorage, targetRepository, converter)
    {
        private readonly SlaveDeviceCsvTagSerializer _csvTagSerializer = new();

        protected override IAggregate Deserialize(string data, Guid componentUid)
            => JsonSerializer.Deserialize<TcpSlaveDevice>(data, JsonOptions)!;

        public override void SaveToFile(IAggregate aggregate)
        {
            if (aggregate is not TcpSlaveDevice model) throw new InvalidDataException(nameof(aggregate));

            var jsonFileName = model.GetDefaultFilePath();
            string jsonReady = JsonSerializer.Serialize(model, JsonOptions);
            _fileStorage.Save(jsonReady, jsonFileName);

            // Only the extension is swapped: "dev/plc.json" becomes "dev/plc.csv", the same name
            // that Load derives later.
            var csvFileName = Path.ChangeExtension(jsonFileName, "csv");
            string csvReady = _csvTagSerializer.Export(model.GetAllTags());
            // The CSV is written as UTF-8 with a byte order mark, and Load reads it with the same
            // encoding.
            _fileStorage.Save(csvReady, csvFileName, new UTF8Encoding(encoderShouldEmitUTF8Identifier: true));
        }

        public override void Load(Guid id, ImmutableArray<string> fileNames)
        {
            TcpSlaveDevice aggregate = (TcpSlaveDevice)LoadFromFile(id, fileNames);

            var csvFileName = Path.ChangeExtension(aggregate.GetDefaultFilePath(), "csv");
            var csvTagsFile = _fileStorage.Load(csvFileName, new UTF8Encoding(encoderShouldEmitUTF8Identifier: true));

            // If no tag components were registered for this id, the serializer gets an empty
            // channel list.
            IReadOnlyCollection<Tag> tags = _csvTagSerializer.Import(csvTagsFile, _targetRepository.GetChannelsForTags(id));
            aggregate.AddTags(tags);

            _memoryStorage.Save(id, aggregate);
        }
    }
}
