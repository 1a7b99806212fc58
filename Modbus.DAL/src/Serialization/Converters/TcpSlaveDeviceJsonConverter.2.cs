/*
 * Converts a TCP slave device aggregate to and from JSON for System.Text.Json. Read mixes required
 * keys (EnablePoll, UseMasterPollingSettings, WordOrder, ByteOrder), which throw when absent, with
 * optional ones checked by TryGetProperty; a JSON null leaves the aggregate's default. Most
 * numeric settings are objects with a Value string, while IP and Comment are plain strings. Write
 * emits the flags, address, comment and orders directly, then five settings through
 * WriteComplexObject with the component's channels, and the parent ID under UUID.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

using Modbus.DAL.Contracts;
using Modbus.Domain.Aggregates;
using Modbus.Domain.Enums;

using TargetParser;

namespace Modbus.DAL.Serialization.Converters;
internal class TcpSlaveDeviceJsonConverter : BaseComponentJsonConverter<TcpSlaveDevice>
{
    public TcpSlaveDeviceJsonConverter(ITargetRepository targetRepository, Type controllerType) : base(targetRepository, controllerType)
    {
    }
    public override TcpSlaveDevice Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // The aggregate is created before parsing; none of its setup depends on the document, so
        // this order is harmless.
        TcpSlaveDevice aggregate = new(_controllerType);
        using var doc = JsonDocument.ParseValue(ref reader);
        var root = doc.RootElement;

        aggregate.IsPollingEnabled = root.GetProperty("EnablePoll").GetBoolean();

        // Once PollPeriod is present, its Value member is required and GetProperty throws without
        // it; SlaveID, Port, Timeout and RetryCount follow the same rule.
        if (root.TryGetProperty("PollPeriod", out var pollPeriod))
        {
            string? pollPeriodValue = pollPeriod.GetProperty("Value").GetString();
            if (pollPeriodValue != null)
            {
                aggregate.PollPeriod = pollPeriodValue;
            }
        }

        if (root.TryGetProperty("SlaveID", out var slaveId))
        {
            string? slaveIdValue = slaveId.GetProperty("Value").GetString();
            if (slaveIdValue != null)
            {
                aggregate.SlaveId = slaveIdValue;
            }
        }

        if (root.TryGetProperty("IP", out var ipAddressProperty))
        {
            string? ipAddressValue = ipAddressProperty.GetString();
            if (ipAddressValue != null)
            {
                aggregate.IpAddress = ipAddressValue;
            }
        }

        if (root.TryGetProperty("Port", out var portProperty))
        {
            string? portValue = portProperty.GetProperty("Value").GetString();
            if (portValue != null)
            {
                aggregate.Port = portValue;
            }
        }

        if (root.TryGetProperty("Comment", out var commentProperty))
        {
            // A JSON null comment is stored as an empty string, so the aggregate never receives
            // null from this key.
            aggregate.Comment = commentProperty.GetString() ?? string.Empty;
        }

        // Unlike the surrounding keys, this one is required and must be a boolean.
        aggregate.IsMasterSettings = root.GetProperty("UseMasterPollingSettings").GetBoolean();

        if (root.TryGetProperty("Timeout", out var timeoutProperty))
        {
            string? timeoutValue = timeoutProperty.GetProperty("Value").GetString();
            if (timeoutValue != null)
            {
                aggregate.ResponseTimeout = timeoutValue;
            }
        }

        if (root.TryGetProperty("RetryCount", out var retryCount))
        {
            string? retryCountValue = retryCount.GetProperty("Value").GetString();
            if (retryCountValue != null)
            {
                aggregate.RetryCount = retryCountValue;
            }
        }

        // The case-insensitive parse accepts the lower-case names Write emits; both orders must
        // parse or neither is applied.
        Enum.TryParse(typeof(WordOrder), root.GetProperty("WordOrder").GetString(), true, out var wordOrder);
        Enum.TryParse(typeof(ByteOrder), root.GetProperty("ByteOrder").GetString(), true, out var byteOrder);
        if (wordOrder != null &&
            byteOrder != null)
        {
            aggregate.SetByteWordOrder((ByteOrder)byteOrder, (WordOrder)wordOrder);
        }

        // An all-zero GUID is rejected together with a missing or unparseable one, so only a
        // non-empty parent ID is set.
        if (root.TryGetProperty("UUID", out var uuidProperty)
            && Guid.TryParse(uuidProperty.GetString(), out var uuid)
            && uuid != Guid.Empty)
        {
            aggregate.SetParentComponentUId(uuid);
        }

        return aggregate;
    }

    public override void Write(Utf8JsonWriter writer, TcpSlaveDevice aggregate, JsonSerializerOptions options)
    {
        IReadOnlyList<Channel> inputs = _targetRepository.GetChannels(aggregate.ComponentUId);

        writer.WriteStartObject();

        writer.WriteBoolean("EnablePoll", aggregate.IsPollingEnabled);
        writer.WriteBoolean("UseMasterPollingSettings", aggregate.IsMasterSettings);
        writer.WriteString("IP", aggregate.IpAddress);
        // An empty comment is not written at all; Read then leaves the aggregate's default
        // comment.
        if (!string.IsNullOrEmpty(aggregate.Comment))
        {
            writer.WriteString("Comment", aggregate.Comment);
        }

        writer.WriteString("WordOrder", aggregate.GetWordOrder().ToString().ToLower());
        writer.WriteString("ByteOrder", aggregate.GetByteOrder().ToString().ToLower());

        // Keys match those Read looks up, including SlaveID with an upper-case ID; each setting
        // gets its own number alongside the same channel list.
        WriteComplexObject(writer, inputs, aggregate.SlaveId, "SlaveID", 1);
        WriteComplexObject(writer, inputs, aggregate.PollPeriod, "PollPeriod", 6);
        WriteComplexObject(writer, inputs, aggregate.Port, "Port", 4);
        WriteComplexObject(writer, inputs, aggregate.ResponseTimeout, "Timeout", 10);
        WriteComplexObject(writer, inputs, aggregate.RetryCount, "RetryCount", 11);

        // UUID is written only when a parent exists, so a device without a parent round-trips
        // without one.
        if (aggregate.ParentComponentUId is not null)
        {
            writer.WriteString("UUID", aggregate.ParentComponentUId.ToString());
        }

        writer.WriteEndObject();
    }
}
