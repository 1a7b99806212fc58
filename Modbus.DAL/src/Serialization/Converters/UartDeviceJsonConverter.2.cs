/*
 * Converts a UART device aggregate, which adds a transmission mode under the Protocol key to the
 * serial line settings, to and from JSON. Read treats every key as optional and stores each string
 * exactly as found, leaving defaults for missing or null values. Write does not store the values
 * raw: it turns each through UartChannelConfig.GetValueName using the internal types of the
 * component's repository entry. The string Read later receives for a key is therefore that name.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

using Modbus.DAL.Contracts;
using Modbus.DAL.InputMapping;
using Modbus.Domain.Aggregates;

using TargetParser;

namespace Modbus.DAL.Serialization.Converters;
internal class UartDeviceJsonConverter : BaseComponentJsonConverter<UartDevice>
{
    public UartDeviceJsonConverter(ITargetRepository targetRepository, Type controllerType) : base(targetRepository, controllerType)
    {
    }
    public override UartDevice Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        using var doc = JsonDocument.ParseValue(ref reader);
        var root = doc.RootElement;

        UartDevice aggregate = new(_controllerType);

        // A present key whose value is not a JSON string makes GetString throw; this holds for
        // every key read below.
        if (root.TryGetProperty("Protocol", out var protocolProperty))
        {
            var transmissionMode = protocolProperty.GetString();
            if (transmissionMode != null)
            {
                aggregate.TransmissionMode = transmissionMode;
            }
        }

        if (root.TryGetProperty("BaudRate", out var baudRateProperty))
        {
            var baudRate = baudRateProperty.GetString();
            if (baudRate != null)
            {
                ((Uart)aggregate).BaudRate = baudRate;
            }
        }

        if (root.TryGetProperty("Parity", out var parityProperty))
        {
            var parity = parityProperty.GetString();
            if (parity != null)
            {
                ((Uart)aggregate).Parity = parity;
            }
        }

        if (root.TryGetProperty("DataBits", out var dataBitsProperty))
        {
            var dataBits = dataBitsProperty.GetString();
            if (dataBits != null)
            {
                ((Uart)aggregate).DataBits = dataBits;
            }
        }

        if (root.TryGetProperty("StopBits", out var stopBitsProperty))
        {
            var stopBits = stopBitsProperty.GetString();
            if (stopBits != null)
            {
                ((Uart)aggregate).StopBits = stopBits;
            }
        }

        // Any GUID that parses becomes the parent, including an all-zero one, which the TCP slave
        // converter filters out; a missing or null UUID sets no parent.
        if (root.TryGetProperty("UUID", out var uuidProperty)
            && Guid.TryParse(uuidProperty.GetString(), out var uuid))
        {
            aggregate.SetParentComponentUId(uuid);
        }

        return aggregate;
    }

    public override void Write(Utf8JsonWriter writer, UartDevice value, JsonSerializerOptions options)
    {
        // If the repository has no entry for this component, the null-conditional gives null
        // internalTypes, which is passed on to GetValueName as is.
        var internalTypes = _targetRepository.Get(value.ComponentUId)?.InternalTypes;

        writer.WriteStartObject();

        // Each call pairs the stored value with the input ID of its setting, so the name is looked
        // up for that input only.
        writer.WriteString("Protocol", UartChannelConfig.GetValueName(UartChannelConfig.InputId.TransmissionMode, value.TransmissionMode, internalTypes));
        writer.WriteString("BaudRate", UartChannelConfig.GetValueName(UartChannelConfig.InputId.Baudrate, value.BaudRate, internalTypes));
        writer.WriteString("Parity", UartChannelConfig.GetValueName(UartChannelConfig.InputId.Parity, value.Parity, internalTypes));
        writer.WriteString("DataBits", UartChannelConfig.GetValueName(UartChannelConfig.InputId.NumDataBits, value.DataBits, internalTypes));
        writer.WriteString("StopBits", UartChannelConfig.GetValueName(UartChannelConfig.InputId.NumStopBits, value.StopBits, internalTypes));

        // The parent ID is written only when set, matching Read's optional UUID.
        if (value.ParentComponentUId is not null)
        {
            writer.WriteString("UUID", value.ParentComponentUId.ToString());
        }

        writer.WriteEndObject();
    }
}
