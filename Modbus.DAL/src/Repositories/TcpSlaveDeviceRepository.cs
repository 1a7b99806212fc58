/*
 * Stores TCP slave devices as a JSON file plus a CSV tag list that has the same name but a csv
 * extension. Saving writes both files. Loading lets the base repository read the JSON, then reads
 * the CSV and adds the parsed tags to the device, matched against the channels the target
 * repository holds for tags of that id.
 */
using System;
using Modbus.DAL.Contracts;
using Modbus.Domain.Aggregates;
using Modbus.Domain.Aggregates.Base;
using System.Text;
using System.Text.Json;
using System.Collections.Immutable;
using System.IO;
using System.Text.Json.Serialization;
using Modbus.DAL.Serialization;

namespace Modbus.DAL.Repositories
{
    internal class TcpSlaveDeviceRepository : Repository
    {
        /// <summary>
        /// One serializer serves both SaveToFile and LoadFromFile, so exported and imported CSV use
        /// the same format.
        /// </summary>
        private readonly SlaveDeviceCsvTagSerializer _csvTagSerializer = new();

        public TcpSlaveDeviceRepository(IMemoryStorage memoryStorage,
            IFileStorage fileStorage,
            ITargetRepository targetRepository,
            JsonConverter converter)
            : base(memoryStorage, fileStorage, targetRepository, converter)
        {
        }
        
        protected override IAggregate Deserialize(string data, Guid componentUid)
        {
            return System.Text.Json.JsonSerializer.Deserialize<TcpSlaveDevice>(data, JsonOptions)!;
        }

        public override void SaveToFile(IAggregate aggregate)
        {
            // Any other aggregate type throws InvalidDataException before anything is written.
            if (aggregate is not TcpSlaveDevice device)
                throw new InvalidDataException("aggregate");

            string path = device.GetDefaultFilePath();

            string serializedJson = System.Text.Json.JsonSerializer.Serialize(device, JsonOptions);
            _fileStorage.Save(serializedJson, path);

            // For example, a default path "device.json" gives "device.csv" in the same folder.
            string pathCsv = Path.ChangeExtension(path, "csv");

            string serializedCsv = _csvTagSerializer.Export(device.GetAllTags());
            // The CSV is written with a UTF-8 byte order mark, and the same encoding is passed
            // when it is read back.
            _fileStorage.Save(serializedCsv, pathCsv, new UTF8Encoding(encoderShouldEmitUTF8Identifier: true));
        }

        public override IAggregate LoadFromFile(Guid id, ImmutableArray<string> fileNames)
        {
            // The cast throws InvalidCastException if the base returns another aggregate type.
            var device = (TcpSlaveDevice)base.LoadFromFile(id, fileNames);

            string pathCsv = Path.ChangeExtension(device.GetDefaultFilePath(), "csv");
            
            string csv = _fileStorage.Load(pathCsv, new UTF8Encoding(encoderShouldEmitUTF8Identifier: true));

            // The parsed tags depend on the channels registered for tags under this id, so those
            // must be in the target repository before loading.
            var tags = _csvTagSerializer.Import(csv, _targetRepository.GetChannelsForTags(id));

            device.AddTags(tags);

            return device;
        }
    }
}
