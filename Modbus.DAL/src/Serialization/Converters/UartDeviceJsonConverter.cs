/*
 * Converts a serial port device, with its transmission mode, baud rate, parity, data bits and stop
 * bits, to and from JSON. Read copies each string as found and keeps constructor defaults for keys
 * that are missing or null. Write turns each stored value into a name through
 * UartDeviceInputId.GetValueName, using the internal types of the component registered in the
 * target repository. Read does no reverse mapping, so after loading a file written here the device
 * holds the names Write produced.
 */
using Modbus.DAL.Contracts;
using Modbus.DAL.InputMapping;
using Modbus.Domain.Aggregates;
using System.Text.Json;

namespace Modbus.DAL.Serialization.Converters
{
    internal class UartDeviceJsonConverter(ITargetRepository targetRepository, Type controllerType) : BaseComponentJsonConverter<UartDevice>(targetRepository, controllerType)
    {
        public override UartDevice Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            using (var doc = JsonDocument.ParseValue(ref reader))
            {
                var root = doc.RootElement;

                // The device is created with the converter's controller type before any property
                // is read, so every setting below is optional.
                var uartSerialPort = new UartDevice(_controllerType);
                if (root.TryGetProperty("Protocol", out var tempProp))
                {
                    // The Protocol key feeds TransmissionMode, the one setting this converter
                    // handles beyond the plain serial port settings.
                    var protocol = tempProp.GetString();
                    if (protocol is not null)
                        uartSerialPort.TransmissionMode = protocol;
                }

                if (root.TryGetProperty("BaudRate", out tempProp))
                {
                    var baudrate = tempProp.GetString();
                    if (baudrate is not null)
                        uartSerialPort.BaudRate = baudrate;
                }

                if (root.TryGetProperty("Parity", out tempProp))
                {
                    var parity = tempProp.GetString();
                    if (parity is not null)
                        uartSerialPort.Parity = parity;
                }

                if (root.TryGetProperty("DataBits", out tempProp))
                {
                    var databits = tempProp.GetString();
                    if (databits is not null)
                        uartSerialPort.DataBits = databits;
                }

                if (root.TryGetProperty("StopBits", out tempProp))
                {
                    var stopbits = tempProp.GetString();
                    if (stopbits is not null)
                        uartSerialPort.StopBits = stopbits;
                }

                // Any GUID that parses, including the empty one, is set as the parent id.
                if (root.TryGetProperty("UUID", out tempProp) && Guid.TryParse(tempProp.GetString(), out var uid))
                    uartSerialPort.SetParentComponentUId(uid);

                return uartSerialPort;
            }
        }
        public override void Write(Utf8JsonWriter writer, UartDevice value, JsonSerializerOptions options)
        {
            // Retreives enum description from enum
            var internalTypes = _targetRepository.Get(value.ComponentUId)?.InternalTypes;

            writer.WriteStartObject();

            //Protocol
            writer.WriteString("Protocol", UartDeviceInputId.GetValueName(UartDeviceInputId.InputId.TransmissionMode, value.TransmissionMode, internalTypes));

            //Baud
            writer.WriteString("BaudRate", UartDeviceInputId.GetValueName(UartDeviceInputId.InputId.Baudrate, value.BaudRate, internalTypes));

            //Parity
            writer.WriteString("Parity", UartDeviceInputId.GetValueName(UartDeviceInputId.InputId.Parity, value.Parity, internalTypes));

            //Data Bits
            writer.WriteString("DataBits", UartDeviceInputId.GetValueName(UartDeviceInputId.InputId.NumDataBits, value.DataBits, internalTypes));

            //Stop Bits
            writer.WriteString("StopBits", UartDeviceInputId.GetValueName(UartDeviceInputId.InputId.NumStopBits, value.StopBits, internalTypes));

            // The parent id is only written when set, so a file without UUID reads back with no
            // parent.
            if (value.ParentComponentUId.HasValue)
                writer.WriteString("UUID", value.ParentComponentUId.ToString());

            writer.WriteEndObject();
        }
    }
}
