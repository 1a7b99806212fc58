/*
 * Converts a plain UART aggregate's line settings (baud rate, parity, data bits, stop bits) and
 * parent ID to and from JSON for System.Text.Json. Read accepts any subset of keys and copies
 * string values unchanged into a new aggregate for the controller type. Write maps each stored
 * value to a name through UartChannelConfig.GetValueName, using the internal types from the
 * component's repository entry.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

using Modbus.DAL.Contracts;
using Modbus.DAL.InputMapping;
using Modbus.Domain.Aggregates;

using TargetParser;

namespace Modbus.DAL.Serialization.Converters;
internal class UartJsonConverter : BaseComponentJsonConverter<Uart>
{
    public UartJsonConverter(ITargetRepository targetRepository, Type controllerType) : base(targetRepository, controllerType)
    {
    }
    public override Uart Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        using var doc = JsonDocument.ParseValue(ref reader);
        var root = doc.RootElement;

        Uart aggregate = new(_controllerType);

        // Missing keys and JSON nulls both leave the aggregate's default; a value that is not a
        // string makes GetString throw. The same holds for the other settings below.
        if (root.TryGetProperty("BaudRate", out var baudRateProperty))
        {
            var baudRate = baudRateProperty.GetString();
            if (baudRate != null)
            {
                aggregate.BaudRate = baudRate;
            }
        }

        if (root.TryGetProperty("Parity", out var parityProperty))
        {
            var parity = parityProperty.GetString();
            if (parity != null)
            {
                aggregate.Parity = parity;
            }
        }

        if (root.TryGetProperty("DataBits", out var dataBitsProperty))
        {
            var dataBits = dataBitsProperty.GetString();
            if (dataBits != null)
            {
                aggregate.DataBits = dataBits;
            }
        }

        if (root.TryGetProperty("StopBits", out var stopBitsProperty))
        {
            var stopBits = stopBitsProperty.GetString();
            if (stopBits != null)
            {
                aggregate.StopBits = stopBits;
            }
        }

        // Any GUID that parses, including all zeros, becomes the parent; a missing or null UUID
        // sets none.
        if (root.TryGetProperty("UUID", out var uuidProperty)
            && Guid.TryParse(uuidProperty.GetString(), out var uuid))
        {
            aggregate.SetParentComponentUId(uuid);
        }

        return aggregate;
    }

    public override void Write(Utf8JsonWriter writer, Uart value, JsonSerializerOptions options)
    {
        // A missing repository entry gives null internalTypes, which is handed to GetValueName
        // unchanged.
        var internalTypes = _targetRepository.Get(value.ComponentUId)?.InternalTypes;

        writer.WriteStartObject();

        // Each setting is paired with its own input ID; the name written is what Read will later
        // store as the raw value.
        writer.WriteString("BaudRate", UartChannelConfig.GetValueName(UartChannelConfig.InputId.Baudrate, value.BaudRate, internalTypes));
        writer.WriteString("Parity", UartChannelConfig.GetValueName(UartChannelConfig.InputId.Parity, value.Parity, internalTypes));
        writer.WriteString("DataBits", UartChannelConfig.GetValueName(UartChannelConfig.InputId.NumDataBits, value.DataBits, internalTypes));
        writer.WriteString("StopBits", UartChannelConfig.GetValueName(UartChannelConfig.InputId.NumStopBits, value.StopBits, internalTypes));

        // UUID is emitted only when a parent exists, so Read's optional handling covers both
        // cases.
        if (value.ParentComponentUId is not null)
        {
            writer.WriteString("UUID", value.ParentComponentUId.ToString());
        }

        writer.WriteEndObject();
    }
}
