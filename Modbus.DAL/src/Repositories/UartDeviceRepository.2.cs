/*
 * Persists UartDevice aggregates as JSON. After reading, the parity, baud rate, data bits, stop
 * bits and transmission mode are each replaced by what
 * InputMapping.UartChannelConfig.GetDisplayName returns for them. That call uses the internal
 * types of the target Component registered under the same id. Writing stores the values exactly as
 * they stand in the model.
 */
using Modbus.DAL.Contracts;
using Modbus.Domain.Aggregates;
using Modbus.Domain.Aggregates.Base;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Modbus.DAL.Repositories
{
    internal class UartDeviceRepository(
        IMemoryStorage memoryStorage,
        IFileStorage fileStorage,
        ITargetRepository targetRepository,
        JsonConverter converter
    ) : Repository(memoryStorage, fileStorage, targetRepository, converter)
    {
        protected override IAggregate Deserialize(string data, Guid componentUid)
        {
            UartDevice? aggregate = JsonSerializer.Deserialize<UartDevice>(data, JsonOptions);

            if (aggregate is not null)
            {
                // This is null when no target was registered for componentUid, and that null is
                // passed on to GetDisplayName unchanged.
                var internalTypes = _targetRepository.Get(componentUid)?.InternalTypes;

                aggregate.Parity = InputMapping.UartChannelConfig.GetDisplayName(InputMapping.UartChannelConfig.InputId.Parity, aggregate.Parity, internalTypes);
                aggregate.BaudRate = InputMapping.UartChannelConfig.GetDisplayName(InputMapping.UartChannelConfig.InputId.Baudrate, aggregate.BaudRate, internalTypes);
                aggregate.DataBits = InputMapping.UartChannelConfig.GetDisplayName(InputMapping.UartChannelConfig.InputId.NumDataBits, aggregate.DataBits, internalTypes);
                aggregate.StopBits = InputMapping.UartChannelConfig.GetDisplayName(InputMapping.UartChannelConfig.InputId.NumStopBits, aggregate.StopBits, internalTypes);
                aggregate.TransmissionMode = InputMapping.UartChannelConfig.GetDisplayName(InputMapping.UartChannelConfig.InputId.TransmissionMode, aggregate.TransmissionMode, internalTypes);
            };

            // A null result is returned as is, and the base LoadFromFile turns it into a
            // deserialization error.
            return aggregate;
        }

        public override void SaveToFile(IAggregate aggregate)
        {
            if (aggregate is not UartDevice model) throw new InvalidDataException(nameof(aggregate));

            var jsonReady = JsonSerializer.Serialize(model, JsonOptions);
            _fileStorage.Save(jsonReady, model.GetDefaultFilePath());
        }
    }
}
