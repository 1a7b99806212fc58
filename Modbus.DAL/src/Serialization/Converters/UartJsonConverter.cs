/*
 * Converts a serial port's baud rate, parity, data bits and stop bits to and from JSON. Read
 * copies each string value onto a new Uart as written and keeps defaults for missing or null keys.
 * Write maps each stored value to a name with UartInputId.GetValueName and the internal types of
 * the component registered in the target repository.
 */
using Modbus.DAL.Contracts;
using Modbus.DAL.InputMapping;
using Modbus.Domain.Aggregates;
using System.Text.Json;

namespace Modbus.DAL.Serialization.Converters
{
    internal class UartJsonConverter(ITargetRepository targetRepository, Type controllerType) : BaseComponentJsonConverter<Uart>(targetRepository, controllerType)
    {
        public override Uart Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            using (var doc = JsonDocument.ParseValue(ref reader))
            {
                var root = doc.RootElement;

                // The Uart is created from the converter's controller type, and every setting
                // below is optional in the file.
                var uartSlave = new Uart(_controllerType);
                if (root.TryGetProperty("BaudRate", out var tempProp))
                {
                    var baudrate = tempProp.GetString();
                    if (baudrate is not null)
                        uartSlave.BaudRate = baudrate;
                }

                if (root.TryGetProperty("Parity", out tempProp))
                {
                    var parity = tempProp.GetString();
                    if (parity is not null)
                        uartSlave.Parity = parity;
                }

                if (root.TryGetProperty("DataBits", out tempProp))
                {
                    var databits = tempProp.GetString();
                    if (databits is not null)
                        uartSlave.DataBits = databits;
                }

                if (root.TryGetProperty("StopBits", out tempProp))
                {
                    var stopbits = tempProp.GetString();
                    if (stopbits is not null)
                        uartSlave.StopBits = stopbits;
                }

                // Any parseable GUID, the empty one included, becomes the parent id.
                if (root.TryGetProperty("UUID", out tempProp) && Guid.TryParse(tempProp.GetString(), out var uid))
                    uartSlave.SetParentComponentUId(uid);

                return uartSlave;
            }
        }
        public override void Write(Utf8JsonWriter writer, Uart value, JsonSerializerOptions options)
        {
            // Retreives enum description from enum
            var internalTypes = _targetRepository.Get(value.ComponentUId)?.InternalTypes;

            writer.WriteStartObject();
            //Baud
            writer.WriteString("BaudRate", UartInputId.GetValueName(UartInputId.InputId.Baudrate, value.BaudRate, internalTypes));

            //Parity
            writer.WriteString("Parity", UartInputId.GetValueName(UartInputId.InputId.Parity, value.Parity, internalTypes));

            //Data Bits
            writer.WriteString("DataBits", UartInputId.GetValueName(UartInputId.InputId.NumDataBits, value.DataBits, internalTypes));

            //Stop Bits
            writer.WriteString("StopBits", UartInputId.GetValueName(UartInputId.InputId.NumStopBits, value.StopBits, internalTypes));

            // Without a parent id the UUID key is left out, and Read then leaves the parent unset.
            if (value.ParentComponentUId.HasValue)
                writer.WriteString("UUID", value.ParentComponentUId.ToString());

            writer.WriteEndObject();
        }
    }
}
