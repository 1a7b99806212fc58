/*
 * Converts a TCP Modbus master aggregate to and from JSON for System.Text.Json, with the same
 * layout as the serial master plus a required EnableParallelPoll flag. Read parses the whole value
 * into a document, creates an aggregate for the controller type from the base converter and copies
 * each setting in by key name. Write passes the component's channel list with each setting to the
 * base WriteComplexObject helper, then writes the poll flag, the slave device IDs and at most one
 * interface ID.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

using Modbus.DAL.Contracts;
using Modbus.Domain.Aggregates;
using Modbus.Domain.ValueObjects;

using TargetParser;

namespace Modbus.DAL.Serialization.Converters;
internal class ModbusMasterTcpJsonConverter : BaseComponentJsonConverter<ModbusMasterTcp>
{
    public ModbusMasterTcpJsonConverter(ITargetRepository targetRepository, Type controllerType) : base(targetRepository, controllerType)
    {
    }

    public override ModbusMasterTcp Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)
    {
        // ParseValue reads the entire value so the reader ends where the serializer expects; the
        // document is disposed on return, after all values have been copied.
        using var doc = JsonDocument.ParseValue(ref reader);
        var root = doc.RootElement;

        ModbusMasterTcp aggregate = new(_controllerType);

        // Enable, EnableParallelPoll, Timeout, RetryCount and InterRequestPause must all be
        // present; GetProperty throws on a missing key and GetBoolean throws on a non-boolean
        // value.
        bool isProtocolEnabled = root.GetProperty("Enable").GetBoolean();
        aggregate.IsProtocolEnabled = isProtocolEnabled;

        bool enableParallelPoll = root.GetProperty("EnableParallelPoll").GetBoolean();
        aggregate.UseParallelPoll = enableParallelPoll;

        var responseTimeout = root.GetProperty("Timeout").GetProperty("Value").GetString();
        // A JSON null Value leaves the aggregate's default in place.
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
                // Entries that are blank or do not parse as a GUID are dropped silently; a
                // duplicate GUID is passed to Devices.Add a second time.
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
            // Only element 0 is used; any extra interface IDs are ignored.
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
        ModbusMasterTcp value,
        JsonSerializerOptions options)
    {
        // The channel list is looked up by this component's ID; the numbers passed to
        // WriteComplexObject select inputs within that list.
        IReadOnlyList<Channel> inputs = _targetRepository.GetChannels(value.ComponentUId);
        writer.WriteStartObject();

        writer.WriteBoolean("Enable", value.IsProtocolEnabled);
        WriteComplexObject(writer, inputs, value.ResponseTimeout, "Timeout", 2);
        WriteComplexObject(writer, inputs, value.RetryCount, "RetryCount", 4);
        WriteComplexObject(writer, inputs, value.InterrequestPause, "InterRequestPause", 5);
        // EnableParallelPoll is written after the three complex settings; Read looks keys up by
        // name, so this position has no effect on reading.
        writer.WriteBoolean("EnableParallelPoll", value.UseParallelPoll);
        writer.WriteStartArray("SlaveDevices");
        foreach (var slave in value.Devices)
        {
            writer.WriteStringValue(slave.Id);
        }
        writer.WriteEndArray();
        // An aggregate without a child component produces an empty Interfaces array, which Read
        // turns into no child ID.
        writer.WriteStartArray("Interfaces");
        if (value.ChildComponentUId is not null)
        {
            writer.WriteStringValue(value.ChildComponentUId.Value);
        }
        writer.WriteEndArray();

        writer.WriteEndObject();
    }
}
