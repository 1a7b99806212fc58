/*
 * Converts a serial Modbus master aggregate to and from a JSON object for System.Text.Json, using
 * the target repository and controller type held by the base converter. Read buffers the whole
 * JSON value into a document, builds a new aggregate for the controller type and copies fields in
 * by name, so key order in the input does not matter. Write fetches the component's channels and
 * passes them, with each setting, to the base WriteComplexObject helper. It then emits the slave
 * device list and at most one interface ID.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

using Modbus.DAL.Contracts;
using Modbus.Domain.Aggregates;
using Modbus.Domain.ValueObjects;

using TargetParser;

namespace Modbus.DAL.Serialization.Converters;

internal class ModbusMasterSerialJsonConverter : BaseComponentJsonConverter<ModbusMasterSerial>
{
    public ModbusMasterSerialJsonConverter(ITargetRepository targetRepository, Type controllerType) : base(targetRepository, controllerType)
    {
    }
    public override ModbusMasterSerial Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)
    {
        // ParseValue consumes the complete value from the reader, which a converter must do; the
        // using releases the document's pooled buffers once every field has been copied out.
        using var doc = JsonDocument.ParseValue(ref reader);
        var root = doc.RootElement;

        ModbusMasterSerial aggregate = new(_controllerType);

        // Enable, Timeout, RetryCount and InterRequestPause are required: GetProperty throws on a
        // missing key, and GetBoolean throws if Enable is not true or false.
        bool isProtocolEnabled = root.GetProperty("Enable").GetBoolean();
        aggregate.IsProtocolEnabled = isProtocolEnabled;

        var responseTimeout = root.GetProperty("Timeout").GetProperty("Value").GetString();
        // A JSON null Value gives null here, so the aggregate keeps its default instead of taking
        // null.
        if (responseTimeout != null)
        {
            aggregate.ResponseTimeout = responseTimeout;
        }

        var retryCount = root.GetProperty("RetryCount").GetProperty("Value").GetString();
        if (retryCount != null)
        {
            aggregate.RetryCount = retryCount;
        }

        var interrequestPause = root.GetProperty("InterRequestPause").GetProperty("Value").GetString();
        if (interrequestPause != null)
        {
            aggregate.InterrequestPause = interrequestPause;
        }

        if (root.TryGetProperty("SlaveDevices", out var slaveDevicesProperty) &&
            slaveDevicesProperty.ValueKind == JsonValueKind.Array &&
            slaveDevicesProperty.GetArrayLength() > 0)
        {
            for (int i = 0; i < slaveDevicesProperty.GetArrayLength(); i++)
            {
                var slaveValue = slaveDevicesProperty[i].GetString();
                // Blank or non-GUID entries are skipped without error; for example ["", "x",
                // "<guid>"] adds one device, while a non-string entry makes GetString throw.
                if (!string.IsNullOrWhiteSpace(slaveValue) && Guid.TryParse(slaveValue, out var slaveUid))
                {
                    aggregate.Devices.Add(new MappedSlaveDevice(slaveUid));
                }
            }
        }

        if (root.TryGetProperty("Interfaces", out var interfacesProperty) &&
            interfacesProperty.ValueKind == JsonValueKind.Array &&
            interfacesProperty.GetArrayLength() > 0)
        {
            // Only the first interface is read and further entries are ignored, which matches
            // Write emitting at most one.
            var interfaceValue = interfacesProperty[0].GetString();
            if (!string.IsNullOrWhiteSpace(interfaceValue) && Guid.TryParse(interfaceValue, out var interfaceUid))
            {
                aggregate.SetChildComponentUId(interfaceUid);
            }
        }

        return aggregate;
    }

    public override void Write(
        Utf8JsonWriter writer,
        ModbusMasterSerial value,
        JsonSerializerOptions options)
    {
        IReadOnlyList<Channel> inputs = _targetRepository.GetChannels(value.ComponentUId);
        writer.WriteStartObject();

        writer.WriteBoolean("Enable", value.IsProtocolEnabled);
        WriteComplexObject(writer, inputs, value.ResponseTimeout, "Timeout", 2);
        WriteComplexObject(writer, inputs, value.RetryCount, "RetryCount", 4);
        WriteComplexObject(writer, inputs, value.InterrequestPause, "InterRequestPause", 5);
        writer.WriteStartArray("SlaveDevices");
        foreach (var slave in value.Devices)
        {
            writer.WriteStringValue(slave.Id);
        }
        writer.WriteEndArray();
        // With no child component this writes an empty array, which Read treats as no interface.
        writer.WriteStartArray("Interfaces");
        if (value.ChildComponentUId is not null)
        {
            writer.WriteStringValue(value.ChildComponentUId.Value);
        }
        writer.WriteEndArray();

        writer.WriteEndObject();
    }
}
