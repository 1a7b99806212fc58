/*
 * Stores UART settings as JSON. When read, parity, baud rate, data bits and stop bits are turned
 * from stored value names into display names through UartInputId. The lookup uses the internal
 * types of the component registered under componentUid, then the built-in table. Saving writes the
 * aggregate's JSON to its default path.
 */
using System;
using Modbus.DAL.Contracts;
using Modbus.Domain.Aggregates.Base;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Modbus.DAL.InputMapping;
using Modbus.Domain.Aggregates;

namespace Modbus.DAL.Repositories
{
    internal class UartRepository : Repository
    {
        public UartRepository(IMemoryStorage memoryStorage,
            IFileStorage fileStorage,
            ITargetRepository targetRepository,
            JsonConverter converter)
            : base(memoryStorage, fileStorage, targetRepository, converter)
        {
        }

        protected override IAggregate Deserialize(string data, Guid componentUid)
        {
            Uart device = System.Text.Json.JsonSerializer.Deserialize<Uart>(data, JsonOptions)!;
            if (device != null)
            {
                // Null when no component is registered under componentUid; the built-in table then
                // decides every name.
                System.Collections.Immutable.ImmutableArray<TargetParser.InternalType>? internalTypes = _targetRepository.Get(componentUid)?.InternalTypes;
                device.Parity = UartInputId.GetDisplayName(UartInputId.InputId.Parity, device.Parity, internalTypes);
                // For example, "UART_BODRATES.BODRATE_115200" becomes "115200", and a value
                // matched nowhere becomes an empty string.
                device.BaudRate = UartInputId.GetDisplayName(UartInputId.InputId.Baudrate, device.BaudRate, internalTypes);
                device.DataBits = UartInputId.GetDisplayName(UartInputId.InputId.NumDataBits, device.DataBits, internalTypes);
                device.StopBits = UartInputId.GetDisplayName(UartInputId.InputId.NumStopBits, device.StopBits, internalTypes);
            }
            return device;
        }

        public override void SaveToFile(IAggregate aggregate)
        {
            // Any aggregate that is not a Uart throws InvalidDataException.
            if (aggregate is not Uart uart)
                throw new InvalidDataException("aggregate");

            // The current property values are serialized with the shared JsonOptions, and only the
            // JSON file is written.
            string serializedJson = System.Text.Json.JsonSerializer.Serialize(uart, JsonOptions);
            _fileStorage.Save(serializedJson, uart.GetDefaultFilePath());
        }
    }
}
