/*
 * Stores UART device settings as JSON. When read, each stored serial setting (parity, baud rate,
 * data bits, stop bits, transmission mode) is replaced by its display name through
 * UartDeviceInputId. The lookup uses the internal types of the component registered under
 * componentUid, then the built-in table. Saving writes the aggregate's JSON to its default path.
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
    internal class UartDeviceRepository : Repository
    {
        public UartDeviceRepository(IMemoryStorage memoryStorage,
            IFileStorage fileStorage,
            ITargetRepository targetRepository,
            JsonConverter converter)
            : base(memoryStorage, fileStorage, targetRepository, converter)
        {
        }
        
        protected override IAggregate Deserialize(string data, Guid componentUid)
        {
            UartDevice device = System.Text.Json.JsonSerializer.Deserialize<UartDevice>(data, JsonOptions)!;
            if (device != null)
            {
                // If no component is registered under componentUid, internalTypes is null and only
                // the built-in table is used.
                System.Collections.Immutable.ImmutableArray<TargetParser.InternalType>? internalTypes = _targetRepository.Get(componentUid)?.InternalTypes;
                // For example, a stored Parity of "UART_PARITIES.PARITY_EVEN" becomes "Even". A
                // value unknown to both sources becomes an empty string.
                device.Parity = UartDeviceInputId.GetDisplayName(UartDeviceInputId.InputId.Parity, device.Parity, internalTypes);
                device.BaudRate = UartDeviceInputId.GetDisplayName(UartDeviceInputId.InputId.Baudrate, device.BaudRate, internalTypes);
                device.DataBits = UartDeviceInputId.GetDisplayName(UartDeviceInputId.InputId.NumDataBits, device.DataBits, internalTypes);
                device.StopBits = UartDeviceInputId.GetDisplayName(UartDeviceInputId.InputId.NumStopBits, device.StopBits, internalTypes);
                device.TransmissionMode = UartDeviceInputId.GetDisplayName(UartDeviceInputId.InputId.TransmissionMode, device.TransmissionMode, internalTypes);
            }
            return device;
        }

        public override void SaveToFile(IAggregate aggregate)
        {
            // Any other aggregate type throws InvalidDataException and nothing is saved.
            if (aggregate is not UartDevice uartDevice)
                throw new InvalidDataException("aggregate");

            // The JSON is produced from the aggregate's current property values with the shared
            // JsonOptions; this device type has no CSV file.
            string serializedJson = System.Text.Json.JsonSerializer.Serialize(uartDevice, JsonOptions);
            _fileStorage.Save(serializedJson, uartDevice.GetDefaultFilePath());
        }
    }
}
