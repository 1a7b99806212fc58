/*
 * Persists Uart aggregates as JSON. After reading, parity, baud rate, data bits and stop bits are
 * mapped through InputMapping.UartChannelConfig.GetDisplayName, using the internal types of the
 * target registered for the component id. Unlike UartDeviceRepository, there is no transmission
 * mode to map.
 */
using Modbus.DAL.Contracts;
using Modbus.Domain.Aggregates;
using Modbus.Domain.Aggregates.Base;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Modbus.DAL.Repositories
{
    internal class UartRepository(
        IMemoryStorage memoryStorage,
        IFileStorage fileStorage,
        ITargetRepository targetRepository,
        JsonConverter converter
    ) : Repository(memoryStorage, fileStorage, targetRepository, converter)
    {
        protected override IAggregate Deserialize(string data, Guid componentUid)
        {
            Uart? aggregate = JsonSerializer.Deserialize<Uart>(data, JsonOptions);

            if (aggregate is not null)
            {
                // The target must be registered under the same id before Load; otherwise
                // internalTypes is null.
                var internalTypes = _targetRepository.Get(componentUid)?.InternalTypes;

                aggregate.Parity = InputMapping.UartChannelConfig.GetDisplayName(InputMapping.UartChannelConfig.InputId.Parity, aggregate.Parity, internalTypes);
                aggregate.BaudRate = InputMapping.UartChannelConfig.GetDisplayName(InputMapping.UartChannelConfig.InputId.Baudrate, aggregate.BaudRate, internalTypes);
                aggregate.DataBits = InputMapping.UartChannelConfig.GetDisplayName(InputMapping.UartChannelConfig.InputId.NumDataBits, aggregate.DataBits, internalTypes);
                aggregate.StopBits = InputMapping.UartChannelConfig.GetDisplayName(InputMapping.UartChannelConfig.InputId.NumStopBits, aggregate.StopBits, internalTypes);
            };

            // Null is passed back, and LoadFromFile reports it as a deserialization error.
            return aggregate;
        }

        public override void SaveToFile(IAggregate aggregate)
        {
            if (aggregate is not Uart model) throw new InvalidDataException(nameof(aggregate));

            var jsonReady = JsonSerializer.Serialize(model, JsonOptions);
            _fileStorage.Save(jsonReady, model.GetDefaultFilePath());
        }
    }
}
