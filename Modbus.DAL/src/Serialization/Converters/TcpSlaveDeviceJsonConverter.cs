/*
 * Maps a TCP slave device to a flat JSON object and back. Read parses the object with JsonDocument
 * and copies each known key onto a new device, skipping keys that are missing or null. Write emits
 * the same keys and fetches the device's channels from the target repository for the
 * WriteComplexObject calls. For a file to round-trip, settings that Read takes through a "Value"
 * member must be written in that object shape.
 */
using Modbus.DAL.Contracts;
using Modbus.DAL.InputMapping;
using Modbus.Domain.Aggregates;
using Modbus.Domain.Enums;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Modbus.DAL.Serialization.Converters
{
    internal class TcpSlaveDeviceJsonConverter(ITargetRepository targetRepository, Type controllerType) : BaseComponentJsonConverter<TcpSlaveDevice>(targetRepository, controllerType)
    {
        public override TcpSlaveDevice Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // The device is created before parsing, so settings absent from the file keep the
            // constructor's defaults.
            var slaveDevice = new TcpSlaveDevice(_controllerType);
            using (var doc = JsonDocument.ParseValue(ref reader))
            {
                // EnablePoll and UseMasterPollingSettings use GetProperty and GetBoolean, so a
                // missing key or a non-boolean value there makes Read throw.
                var root = doc.RootElement;
                //General
                slaveDevice.IsPollingEnabled = root.GetProperty("EnablePoll").GetBoolean();
                if (root.TryGetProperty("PollPeriod", out var tempProp) && tempProp.GetProperty("Value").GetString() is string pollPeriod) // Not part of master
                    slaveDevice.PollPeriod = pollPeriod;
                if (root.TryGetProperty("SlaveID", out tempProp) && tempProp.GetProperty("Value").GetString() is string slaveId)
                    slaveDevice.SlaveId = slaveId;
                // IP is a bare string rather than an object with a Value member, matching how
                // Write emits it.
                if (root.TryGetProperty("IP", out tempProp) && tempProp.GetString() is string ipAddress)
                    slaveDevice.IpAddress = ipAddress;
                if (root.TryGetProperty("Port", out tempProp) && tempProp.GetProperty("Value").GetString() is string port)
                    slaveDevice.Port = port;
                // A null comment becomes empty, and Write omits an empty comment, so both cases
                // read back as empty.
                if (root.TryGetProperty("Comment", out tempProp))
                    slaveDevice.Comment = tempProp.GetString() ?? string.Empty;

                //Advanced
                slaveDevice.IsMasterSettings = root.GetProperty("UseMasterPollingSettings").GetBoolean();
                if (root.TryGetProperty("Timeout", out tempProp) && tempProp.GetProperty("Value").GetString() is string responseTimeout)
                    slaveDevice.ResponseTimeout = responseTimeout;
                if (root.TryGetProperty("RetryCount", out tempProp) && tempProp.GetProperty("Value").GetString() is string retryCount)
                    slaveDevice.RetryCount = retryCount;

                // The non-generic Enum.TryParse leaves its result null on failure and ignores
                // case, so the lowercase names from Write parse back. The two orders are applied
                // together only when both parse.
                Enum.TryParse(typeof(WordOrder), root.GetProperty("WordOrder").GetString(), true, out var wordOrder);
                Enum.TryParse(typeof(ByteOrder), root.GetProperty("ByteOrder").GetString(), true, out var byteOrder);
                if (wordOrder is not null && byteOrder is not null)
                    slaveDevice.SetByteWordOrder((ByteOrder)byteOrder, (WordOrder)wordOrder);

                // An empty or unknown mode keeps the device's existing mode.
                if (root.TryGetProperty("TagMapMode", out var tagMapModeFromJson) &&
                    !string.IsNullOrEmpty(tagMapModeFromJson.GetString()) &&
                    Enum.TryParse(tagMapModeFromJson.GetString(), true, out TagMapMode tagMapMode))
                    slaveDevice.TagMapMode = tagMapMode;

                // Guid.Empty is skipped and leaves the parent unset.
                if (root.TryGetProperty("UUID", out tempProp) && Guid.TryParse(tempProp.GetString(), out var uid) && uid != Guid.Empty)
                    slaveDevice.SetParentComponentUId(uid);

                if (root.TryGetProperty("ExternalDevice", out tempProp) && Guid.TryParse(tempProp.GetString(), out var extDev) && extDev != Guid.Empty)
                    slaveDevice.ExternalDevice = extDev;

                return slaveDevice;
            }
        }
        public override void Write(Utf8JsonWriter writer, TcpSlaveDevice aggregate, JsonSerializerOptions options)
        {
            // The channels are fetched once and shared by every WriteComplexObject call below; an
            // unregistered component gives an empty list.
            var channels = _targetRepository.GetChannels(aggregate.ComponentUId);
            writer.WriteStartObject();
            //General
            writer.WriteBoolean("EnablePoll", aggregate.IsPollingEnabled);
            writer.WriteBoolean("UseMasterPollingSettings", aggregate.IsMasterSettings);
            writer.WriteString("IP", aggregate.IpAddress);
            if (!string.IsNullOrEmpty(aggregate.Comment))
            {
                writer.WriteString("Comment", aggregate.Comment);
            }

            writer.WriteString("WordOrder", aggregate.GetWordOrder().ToString().ToLower());
            writer.WriteString("ByteOrder", aggregate.GetByteOrder().ToString().ToLower());
            writer.WriteString("TagMapMode", aggregate.TagMapMode.ToString().ToLower());

            // Each setting goes out with a fixed number, passed to WriteComplexObject along with
            // the channels. Read expects these keys back as objects holding a string Value.
            WriteComplexObject(writer, channels, aggregate.SlaveId, "SlaveID", (int)TcpSlaveDeviceInputId.SlaveId);
            WriteComplexObject(writer, channels, aggregate.PollPeriod, "PollPeriod", (int)TcpSlaveDeviceInputId.PollPeriod);
            WriteComplexObject(writer, channels, aggregate.Port, "Port", (int)TcpSlaveDeviceInputId.Port);

            //Advanced
            WriteComplexObject(writer, channels, aggregate.ResponseTimeout, "Timeout", (int)TcpSlaveDeviceInputId.ResponseTimeout);
            WriteComplexObject(writer, channels, aggregate.RetryCount, "RetryCount", (int)TcpSlaveDeviceInputId.RetryCount);

            // The GUID's standard text form is what Guid.TryParse in Read accepts.
            if (aggregate.ParentComponentUId.HasValue)
                writer.WriteString("UUID", aggregate.ParentComponentUId.ToString());

            if (aggregate.ExternalDevice.HasValue)
                writer.WriteString("ExternalDevice", aggregate.ExternalDevice.ToString());

            writer.WriteEndObject();
        }
    }
}
