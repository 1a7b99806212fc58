/*
 * Reads and writes a TCP master's settings in the same shape as the serial master, plus an
 * EnableParallelPoll flag. Read parses the value into a JsonDocument, builds the aggregate from
 * the two required flags and copies the Value text of Timeout, RetryCount and InterRequestPause.
 * It then adds slave devices and child interfaces from GUID string arrays. Write looks up the
 * component's channels and wraps the settings under channel ids 2, 4 and 5. These differ from the
 * serial master's 2, 3 and 4, so the ids cannot be shared between the two converters.
 */
using Modbus.DAL.Contracts;
using Modbus.DAL.InputMapping;
using Modbus.Domain.Aggregates;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Modbus.DAL.Serialization.Converters
{
    internal class ModbusMasterTcpJsonConverter : BaseComponentJsonConverter<ModbusMasterTcp>
    {
        public ModbusMasterTcpJsonConverter(ITargetRepository targetRepository, Type controllerType)
            : base(targetRepository, controllerType)
        {
        }

        public override ModbusMasterTcp Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            using (JsonDocument doc = JsonDocument.ParseValue(ref reader))
            {
                JsonElement rootElement = doc.RootElement;

                // EnableParallelPoll is required here: an object written by the serial master
                // converter, which has no such flag, throws KeyNotFoundException before any
                // setting is read.
                ModbusMasterTcp aggregate = new ModbusMasterTcp(_controllerType)
                {
                    IsProtocolEnabled = rootElement.GetProperty("Enable").GetBoolean(),
                    UseParallelPoll = rootElement.GetProperty("EnableParallelPoll").GetBoolean(),
                };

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

                // Entries that are blank or fail Guid.TryParse are skipped without error; an
                // absent or empty array leaves Devices as the constructor made it.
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
                                   ModbusMasterTcp aggregate,
                                   JsonSerializerOptions options)
        {
            // Channel descriptions come from the target repository by ComponentUId; when none has
            // the requested id, the setting is written with Value only, and Read still finds it.
            var channels = _targetRepository.GetChannels(aggregate.ComponentUId);

            writer.WriteStartObject();
            writer.WriteBoolean("Enable", aggregate.IsProtocolEnabled);

            WriteComplexObject(writer, channels, aggregate.ResponseTimeout, "Timeout", (int)ModbusMasterTcpInputId.ResponseTimeout);
            WriteComplexObject(writer, channels, aggregate.RetryCount, "RetryCount", (int)ModbusMasterTcpInputId.RetryCount);
            WriteComplexObject(writer, channels, aggregate.InterrequestPause, "InterRequestPause", (int)ModbusMasterTcpInputId.InterrequestPause);

            // Written after the settings; Read looks properties up by name, so their order within
            // the object does not matter.
            writer.WriteBoolean("EnableParallelPoll", aggregate.UseParallelPoll);

            writer.WriteStartArray("SlaveDevices");
            foreach (var module in aggregate.Devices)
            {
                writer.WriteStringValue(module.Id);
            }
            writer.WriteEndArray();

            // A null child list still yields an empty Interfaces array.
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
