/*
 * Reads and writes a serial master's settings. Read buffers the whole JSON value into a
 * JsonDocument and takes the enable flag and the Value text of the Timeout, RetryCount and
 * InterRequestPause objects. It then adds slave devices and child interfaces from arrays of GUID
 * strings. Write fetches the component's channel descriptions from the target repository and emits
 * the same shape, wrapping the three settings under channel ids 2, 3 and 4 so each carries its
 * type and limits. Property names must match between Read and Write for a saved object to load
 * back.
 */
using Modbus.DAL.Contracts;
using Modbus.DAL.InputMapping;
using Modbus.Domain.Aggregates;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Modbus.DAL.Serialization.Converters
{
    internal class ModbusMasterSerialJsonConverter : BaseComponentJsonConverter<ModbusMasterSerial>
    {
        public ModbusMasterSerialJsonConverter(ITargetRepository targetRepository, Type controllerType) : base(targetRepository, controllerType)
        {
        }

        /// <summary>
        /// Enable and the three setting objects are required: a missing one makes GetProperty throw
        /// KeyNotFoundException, and a value of the wrong JSON kind makes GetBoolean or GetString
        /// throw InvalidOperationException.
        /// </summary>
        public override ModbusMasterSerial Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            using (JsonDocument doc = JsonDocument.ParseValue(ref reader))
            {
                JsonElement rootElement = doc.RootElement;

                ModbusMasterSerial aggregate = new ModbusMasterSerial(_controllerType)
                {
                    IsProtocolEnabled = rootElement.GetProperty("Enable").GetBoolean(),
                };

                // A JSON null Value gives null here, which leaves the setting as the constructor
                // made it; Write produces such a null when the setting itself is null.
                string? timeout = rootElement.GetProperty("Timeout").GetProperty("Value").GetString();
                if (timeout != null)
                {
                    aggregate.ResponseTimeout = timeout;
                }

                string? retryCount = rootElement.GetProperty("RetryCount").GetProperty("Value").GetString();
                if (retryCount != null)
                {
                    aggregate.RetryCount = retryCount;
                }

                string? interRequestPause = rootElement.GetProperty("InterRequestPause").GetProperty("Value").GetString();
                if (interRequestPause != null)
                {
                    aggregate.InterrequestPause = interRequestPause;
                }

                // A missing, non-array or empty SlaveDevices is skipped; blank or non-GUID entries
                // are dropped, so ["", "abc", "<guid>"] adds one device, while a numeric entry
                // throws in GetString.
                if (rootElement.TryGetProperty("SlaveDevices", out var slaveDeviceIdElement) &&
                    slaveDeviceIdElement.ValueKind == JsonValueKind.Array
                    && slaveDeviceIdElement.GetArrayLength() > 0)
                {
                    for (int i = 0; i < slaveDeviceIdElement.GetArrayLength(); i++)
                    {
                        var value = rootElement.GetProperty("SlaveDevices")[i];
                        string? id = value.GetString();
                        if (!string.IsNullOrWhiteSpace(id) && Guid.TryParse(id, out var uidSlave))
                        {
                            aggregate.Devices.Add(new Domain.ValueObjects.MappedSlaveDevice(uidSlave));
                        }
                    }
                }

                // Interfaces follows the same rules, and each GUID is registered as a child
                // component.
                if (rootElement.TryGetProperty("Interfaces", out var interfacesElement) &&
                    interfacesElement.ValueKind == JsonValueKind.Array
                    && interfacesElement.GetArrayLength() > 0)
                {
                    for (int i = 0; i < interfacesElement.GetArrayLength(); i++)
                    {
                        var value = rootElement.GetProperty("Interfaces")[i];
                        string? id = value.GetString();
                        if (!string.IsNullOrWhiteSpace(id) && Guid.TryParse(id, out var uidInterface))
                        {
                            aggregate.AddChildComponentUId(uidInterface);
                        }
                    }
                }

                return aggregate;
            }
        }

        public override void Write(Utf8JsonWriter writer,
                                   ModbusMasterSerial aggregate,
                                   JsonSerializerOptions options)
        {
            var channels = _targetRepository.GetChannels(aggregate.ComponentUId);

            writer.WriteStartObject();
            writer.WriteBoolean("Enable", aggregate.IsProtocolEnabled);

            WriteComplexObject(writer, channels, aggregate.ResponseTimeout, "Timeout", (int)ModbusMasterSerialInputId.ResponseTimeout);
            WriteComplexObject(writer, channels, aggregate.RetryCount, "RetryCount", (int)ModbusMasterSerialInputId.RetryCount);
            WriteComplexObject(writer, channels, aggregate.InterrequestPause, "InterRequestPause", (int)ModbusMasterSerialInputId.InterrequestPause);

            // Both arrays are always written, empty when there is nothing to list, and Read
            // accepts an empty array.
            writer.WriteStartArray("SlaveDevices");
            foreach (var module in aggregate.Devices)
            {
                writer.WriteStringValue(module.Id);
            }
            writer.WriteEndArray();

            writer.WriteStartArray("Interfaces");
            if (aggregate.ChildComponentUIdList != null)
            {
                foreach (var childId in aggregate.ChildComponentUIdList)
                {
                    writer.WriteStringValue(childId);
                }
            }
            writer.WriteEndArray();

            writer.WriteEndObject();

        }
    }
}
