/*
 * Reads and writes the settings of the slave that the controller itself acts as. Read parses every
 * field first, failing on any missing required property, then builds the aggregate and applies
 * only the values that came through. Write wraps SlaveId, AnswerDelay and WatchdogTimeout under
 * channel ids 1, 5 and 3 with their type and limits. The flags, word and byte order, start address
 * and register count are written as plain values.
 */
using Modbus.DAL.Contracts;
using Modbus.DAL.InputMapping;
using Modbus.Domain.Aggregates;
using Modbus.Domain.Enums;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Modbus.DAL.Serialization.Converters
{
    internal class ModbusSlaveJsonConverter : BaseComponentJsonConverter<ModbusSlave>
    {
        public ModbusSlaveJsonConverter(ITargetRepository targetRepository, Type controllerType)
            : base(targetRepository, controllerType)
        {
        }

        public override ModbusSlave Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            using (JsonDocument doc = JsonDocument.ParseValue(ref reader))
            {
                JsonElement rootElement = doc.RootElement;
                // Enable, SlaveId, AnswerDelay, WatchdogEnable, WatchdogTimeout, WordOrder,
                // ByteOrder, StartAddress and MaxCountRegisters are all required; GetProperty
                // throws KeyNotFoundException at the first one that is missing.
                bool enable = rootElement.GetProperty("Enable").GetBoolean();

                string? slaveId = rootElement.GetProperty("SlaveId").GetProperty("Value").GetString();
                string? responseDelayMs = rootElement.GetProperty("AnswerDelay").GetProperty("Value").GetString();

                bool watchdogEnable = rootElement.GetProperty("WatchdogEnable").GetBoolean();
                string? watchdogTimeoutMs = rootElement.GetProperty("WatchdogTimeout").GetProperty("Value").GetString();

                // Parsing ignores case, so the lowercase names that Write emits are accepted; an
                // unknown or null name yields false and a null result rather than an exception.
                Enum.TryParse(typeof(WordOrder), rootElement.GetProperty("WordOrder").GetString(), true, out object? wordOrder);
                Enum.TryParse(typeof(ByteOrder), rootElement.GetProperty("ByteOrder").GetString(), true, out object? byteOrder);

                string? startAddress = rootElement.GetProperty("StartAddress").GetString();
                // GetInt32 throws if the value is not a JSON number or does not fit an int, for
                // example 3000000000.
                int maxRegisterCounts = rootElement.GetProperty("MaxCountRegisters").GetInt32();

                ModbusSlave aggregate = new ModbusSlave(_controllerType)
                {
                    IsProtocolEnabled = enable,
                };

                if (slaveId != null)
                {
                    aggregate.SlaveId = slaveId;
                }

                if (responseDelayMs != null)
                {
                    aggregate.ResponseDelayMs = responseDelayMs;
                }

                aggregate.IsWatchdogEnabled = watchdogEnable;

                if (watchdogTimeoutMs != null)
                {
                    aggregate.WatchdogTimeoutMs = watchdogTimeoutMs;
                }

                // Both orders are applied together through one call, so if either fails to parse,
                // neither changes and the aggregate keeps its constructor values.
                if (wordOrder != null && byteOrder != null)
                {
                    aggregate.SetByteWordOrder((ByteOrder)byteOrder, (WordOrder)wordOrder);
                }

                if (startAddress != null)
                {
                    aggregate.StartAddress = startAddress;
                }

                aggregate.MaxRegistersCount = maxRegisterCounts;

                // Each valid GUID becomes a child component; blank or non-GUID strings are
                // skipped.
                if (rootElement.TryGetProperty("Interfaces", out var interfacesElement) &&
                    interfacesElement.ValueKind == JsonValueKind.Array
                    && interfacesElement.GetArrayLength() > 0)
                {
                    for (int i = 0; i < interfacesElement.GetArrayLength(); i++)
                    {
                        string? id = rootElement.GetProperty("Interfaces")[i].GetString();
                        if (!string.IsNullOrWhiteSpace(id) && Guid.TryParse(id, out var uid))
                        {
                            aggregate.AddChildComponentUId(uid);
                        }
                    }
                }

                return aggregate;
            }
        }

        public override void Write(Utf8JsonWriter writer,
                                   ModbusSlave aggregate,
                                   JsonSerializerOptions options)
        {
            var channels = _targetRepository.GetChannels(aggregate.ComponentUId);

            writer.WriteStartObject();

            WriteComplexObject(writer, channels, aggregate.SlaveId, "SlaveId", (int)ModbusSlaveInputId.SlaveId);

            WriteComplexObject(writer, channels, aggregate.ResponseDelayMs, "AnswerDelay", (int)ModbusSlaveInputId.ResponseDelay);
            WriteComplexObject(writer, channels, aggregate.WatchdogTimeoutMs, "WatchdogTimeout", (int)ModbusSlaveInputId.WatchdogMs);

            writer.WriteBoolean("Enable", aggregate.IsProtocolEnabled);

            writer.WriteBoolean("WatchdogEnable", aggregate.IsWatchdogEnabled);

            writer.WriteString("WordOrder", aggregate.GetWordOrder().ToString().ToLower());
            writer.WriteString("ByteOrder", aggregate.GetByteOrder().ToString().ToLower());

            // StartAddress is a bare string, not a channel object, matching how Read takes it with
            // GetString.
            writer.WriteString("StartAddress", aggregate.StartAddress);
            writer.WriteNumber("MaxCountRegisters", aggregate.MaxRegistersCount);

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
