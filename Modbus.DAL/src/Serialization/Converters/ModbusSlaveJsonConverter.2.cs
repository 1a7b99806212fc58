/*
 * Converts a Modbus slave aggregate to and from JSON for System.Text.Json. Read first collects
 * every scalar setting into locals, throwing if a required key is missing or has the wrong JSON
 * type, and only then builds the aggregate and applies the values. Word and byte order travel as
 * lower-case enum names, and Interfaces holds at most one child ID. Write sends the slave ID,
 * answer delay and watchdog timeout through WriteComplexObject with the component's channels, and
 * writes the rest directly.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

using Modbus.DAL.Contracts;
using Modbus.Domain.Aggregates;
using Modbus.Domain.Enums;

using TargetParser;

namespace Modbus.DAL.Serialization.Converters;
internal class ModbusSlaveJsonConverter : BaseComponentJsonConverter<ModbusSlave>
{
    public ModbusSlaveJsonConverter(ITargetRepository targetRepository, Type controllerType) : base(targetRepository, controllerType)
    {
    }
    public override ModbusSlave Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        using var doc = JsonDocument.ParseValue(ref reader);
        var root = doc.RootElement;

        bool isprotocolEnabled = root.GetProperty("Enable").GetBoolean();
        // Every key read here is required; GetInt32 also throws if MaxCountRegisters is not an
        // integer that fits in an int.
        string? slaveId = root.GetProperty("SlaveId").GetProperty("Value").GetString();
        string? answerDelayMs = root.GetProperty("AnswerDelay").GetProperty("Value").GetString();
        bool watchdogEnable = root.GetProperty("WatchdogEnable").GetBoolean();
        string? watchdogTimeoutMs = root.GetProperty("WatchdogTimeout").GetProperty("Value").GetString();
        // Parsing ignores case, so the lower-case names Write produces are accepted; an unknown or
        // null name makes TryParse return false and leaves the out value null.
        Enum.TryParse(typeof(WordOrder), root.GetProperty("WordOrder").GetString(), true, out var wordOrder);
        Enum.TryParse(typeof(ByteOrder), root.GetProperty("ByteOrder").GetString(), true, out var byteOrder);
        string? startAddress = root.GetProperty("StartAddress").GetString();
        int maxCountRegisters = root.GetProperty("MaxCountRegisters").GetInt32();

        ModbusSlave aggregate = new(_controllerType);
        aggregate.IsProtocolEnabled = isprotocolEnabled;
        if (slaveId != null)
        {
            aggregate.SlaveId = slaveId;
        }

        if (answerDelayMs != null)
        {
            aggregate.ResponseDelayMs = answerDelayMs;
        }

        aggregate.IsWatchdogEnabled = watchdogEnable;
        if (watchdogTimeoutMs != null)
        {
            aggregate.WatchdogTimeoutMs = watchdogTimeoutMs;
        }

        // Both orders go through one setter, so if either fails to parse both keep the aggregate's
        // defaults.
        if (wordOrder != null &&
            byteOrder != null)
        {
            aggregate.SetByteWordOrder((ByteOrder)byteOrder, (WordOrder)wordOrder);
        }

        // A JSON null start address leaves the default; MaxRegistersCount below is always assigned
        // because its key is required.
        if (startAddress != null)
        {
            aggregate.StartAddress = startAddress;
        }

        aggregate.MaxRegistersCount = maxCountRegisters;

        if (root.TryGetProperty("Interfaces", out var interfacesProperty) &&
            interfacesProperty.ValueKind == JsonValueKind.Array &&
            interfacesProperty.GetArrayLength() > 0)
        {
            var interfaceValue = interfacesProperty[0].GetString();
            // Only the first interface entry is considered, and a blank or non-GUID value sets no
            // child.
            if (!string.IsNullOrWhiteSpace(interfaceValue) && Guid.TryParse(interfaceValue, out var interfaceUid))
            {
                aggregate.SetChildComponentUId(interfaceUid);
            }
        }

        return aggregate;
    }

    public override void Write(Utf8JsonWriter writer, ModbusSlave value, JsonSerializerOptions options)
    {
        // The same channel list, looked up by this component's ID, feeds each WriteComplexObject
        // call; only the key and trailing number change per setting.
        IReadOnlyList<Channel> inputs = _targetRepository.GetChannels(value.ComponentUId);

        writer.WriteStartObject();
        WriteComplexObject(writer, inputs, value.SlaveId, "SlaveId", 1);
        WriteComplexObject(writer, inputs, value.ResponseDelayMs, "AnswerDelay", 5);
        WriteComplexObject(writer, inputs, value.WatchdogTimeoutMs, "WatchdogTimeout", 3);
        writer.WriteBoolean("Enable", value.IsProtocolEnabled);
        writer.WriteBoolean("WatchdogEnable", value.IsWatchdogEnabled);
        // The enum name is lowered, for example a member named Abc is written as abc, and Read's
        // case-insensitive parse maps it back.
        writer.WriteString("WordOrder", value.GetWordOrder().ToString().ToLower());
        writer.WriteString("ByteOrder", value.GetByteOrder().ToString().ToLower());
        // StartAddress is a plain string here, not a Value object, matching how Read fetches it.
        writer.WriteString("StartAddress", value.StartAddress);
        writer.WriteNumber("MaxCountRegisters", value.MaxRegistersCount);
        // With no child component an empty array is written, which Read handles as no interface.
        writer.WriteStartArray("Interfaces");
        if (value.ChildComponentUId is not null)
        {
            writer.WriteStringValue(value.ChildComponentUId.Value);
        }

        writer.WriteEndArray();

        writer.WriteEndObject();
    }
}
