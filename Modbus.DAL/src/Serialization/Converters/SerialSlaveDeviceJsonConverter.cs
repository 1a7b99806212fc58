/*
 * Reads and writes a polled TCP slave device: its polling switch, slave id, poll period, timeout,
 * retry count, word and byte order, tag map mode, comment, and links to a parent component and an
 * external device. Read creates the aggregate first and fills it property by property, treating
 * most properties as optional. Write fetches the component's channel descriptions and wraps
 * SlaveID, PollPeriod, Timeout and RetryCount under channel ids 1, 6, 10 and 11. The other values
 * are written plainly, and the optional links only when set.
 */
using Modbus.DAL.Contracts;
using Modbus.DAL.InputMapping;
using Modbus.Domain.Aggregates;
using Modbus.Domain.Enums;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Modbus.DAL.Serialization.Converters
{
    internal class SerialSlaveDeviceJsonConverter : BaseComponentJsonConverter<TcpSlaveDevice>
    {
        public SerialSlaveDeviceJsonConverter(ITargetRepository targetRepository, Type controllerType) : base(targetRepository, controllerType)
        {
        }

        public override TcpSlaveDevice Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var aggregate = new TcpSlaveDevice(_controllerType);
            using (JsonDocument doc = JsonDocument.ParseValue(ref reader))
            {
                JsonElement rootElement = doc.RootElement;

                // EnablePoll, UseMasterPollingSettings, WordOrder and ByteOrder are required and
                // throw KeyNotFoundException if absent; every other property is checked with
                // TryGetProperty first.
                aggregate.IsPollingEnabled = rootElement.GetProperty("EnablePoll").GetBoolean();

                // Only the outer property is checked, so a present PollPeriod without a Value
                // field still throws; a null Value keeps the constructor's period.
                if (rootElement.TryGetProperty("PollPeriod", out var element))
                {
                    string? pollPeriod = rootElement.GetProperty("PollPeriod").GetProperty("Value").GetString();
                    if (pollPeriod != null)
                    {
                        aggregate.PollPeriod = pollPeriod;
                    }
                }


                if (rootElement.TryGetProperty("SlaveID", out var slaveElement))
                {
                    string? slave = rootElement.GetProperty("SlaveID").GetProperty("Value").GetString();
                    if (slave != null)
                    {
                        aggregate.SlaveId = slave;
                    }
                }

                // IP is a plain string, unlike the wrapped Port below, which is read from its
                // Value field.
                if (rootElement.TryGetProperty("IP", out var ipElement))
                {
                    string? ipAddress = rootElement.GetProperty("IP").GetString();
                    if (ipAddress != null)
                    {
                        aggregate.IpAddress = ipAddress;
                    }
                }


                if (rootElement.TryGetProperty("Port", out var portElement))
                {
                    string? port = rootElement.GetProperty("Port").GetProperty("Value").GetString();
                    if (port != null)
                    {
                        aggregate.Port = port;
                    }
                }

                // A JSON null comment becomes an empty string; Write omits a null or empty comment
                // entirely.
                if (rootElement.TryGetProperty("Comment", out var commentElement))
                {
                    aggregate.Comment = commentElement.GetString() ?? string.Empty;
                }

                aggregate.IsMasterSettings = rootElement.GetProperty("UseMasterPollingSettings").GetBoolean();

                if (rootElement.TryGetProperty("Timeout", out var tmoElement))
                {
                    string? timeout = rootElement.GetProperty("Timeout").GetProperty("Value").GetString();
                    if (timeout != null)
                    {
                        aggregate.ResponseTimeout = timeout;
                    }
                }

                if (rootElement.TryGetProperty("RetryCount", out var retryCountElement))
                {
                    string? retryCount = rootElement.GetProperty("RetryCount").GetProperty("Value").GetString();
                    if (retryCount != null)
                    {
                        aggregate.RetryCount = retryCount;
                    }
                }

                // Parsed case-insensitively; if either name fails, SetByteWordOrder is not called
                // and both orders keep their constructor values.
                Enum.TryParse(typeof(WordOrder), rootElement.GetProperty("WordOrder").GetString(), true, out object? wordOrder);
                Enum.TryParse(typeof(ByteOrder), rootElement.GetProperty("ByteOrder").GetString(), true, out object? byteOrder);

                if (wordOrder != null && byteOrder != null)
                {
                    aggregate.SetByteWordOrder((ByteOrder)byteOrder, (WordOrder)wordOrder);
                }

                // An empty or unrecognised TagMapMode keeps the default; Write emits the lowercase
                // name, which this ignore-case parse accepts.
                if (rootElement.TryGetProperty("TagMapMode", out var TagmapElement))
                {
                    var tag = rootElement.GetProperty("TagMapMode").GetString();
                    if (!string.IsNullOrEmpty(tag) && Enum.TryParse<TagMapMode>(tag, true, out var value))
                    {
                        aggregate.TagMapMode = value;
                    }
                }

                // An all-zero GUID is treated as no parent. UUID must be a JSON string or null:
                // GetString throws on a number, while null makes Guid.TryParse return false.
                if (rootElement.TryGetProperty("UUID", out var uuid) && Guid.TryParse(uuid.GetString(), out var id) && id != Guid.Empty)
                {
                    aggregate.SetParentComponentUId(id);
                }

                // ExternalDevice follows the same rules as UUID.
                if (rootElement.TryGetProperty("ExternalDevice", out var externalDeviceElement)
                    && Guid.TryParse(externalDeviceElement.GetString(), out var extId) && extId != Guid.Empty)
                {
                    aggregate.ExternalDevice = extId;
                }


                return aggregate;
            }
        }
        public override void Write(
           Utf8JsonWriter writer,
           TcpSlaveDevice aggregate,
           JsonSerializerOptions options)
        {
            var channels = _targetRepository.GetChannels(aggregate.ComponentUId);

            writer.WriteStartObject();

            writer.WriteBoolean("EnablePoll", aggregate.IsPollingEnabled);
            writer.WriteBoolean("UseMasterPollingSettings", aggregate.IsMasterSettings);

            if (!string.IsNullOrEmpty(aggregate.Comment))
            {
                writer.WriteString("Comment", aggregate.Comment);
            }

            writer.WriteString("WordOrder", aggregate.GetWordOrder().ToString().ToLower());
            writer.WriteString("ByteOrder", aggregate.GetByteOrder().ToString().ToLower());

            writer.WriteString("TagMapMode", aggregate.TagMapMode.ToString().ToLower());

            // The four wrapped settings are always written, including Timeout and RetryCount when
            // UseMasterPollingSettings is on.
            WriteComplexObject(writer, channels, aggregate.SlaveId, "SlaveID", (int)SerialSlaveDeviceInputId.SlaveId);
            WriteComplexObject(writer, channels, aggregate.PollPeriod, "PollPeriod", (int)SerialSlaveDeviceInputId.PollPeriod);
            WriteComplexObject(writer, channels, aggregate.ResponseTimeout, "Timeout", (int)SerialSlaveDeviceInputId.ResponseTimeout);
            WriteComplexObject(writer, channels, aggregate.RetryCount, "RetryCount", (int)SerialSlaveDeviceInputId.RetryCount);

            // The nullable GUID prints in the hyphenated form that Guid.TryParse reads back; an
            // absent value writes no property, and Read then leaves the link unset.
            if (aggregate.ParentComponentUId.HasValue)
            {
                writer.WriteString("UUID", aggregate.ParentComponentUId.ToString());
            }
            if (aggregate.ExternalDevice.HasValue)
            {
                writer.WriteString("ExternalDevice", aggregate.ExternalDevice.ToString());
            }

            writer.WriteEndObject();
        }

    }
}
