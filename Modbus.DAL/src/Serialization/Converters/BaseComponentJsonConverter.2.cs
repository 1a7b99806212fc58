/*
 * Base class for JSON converters of aggregates. It holds a target repository and a controller type
 * for subclasses to use. Its helper writes one property as a nested object that always carries the
 * value. When a channel matches the property id, the object also gets the channel's type and,
 * where they parse, integer bounds.
 */
using Modbus.DAL.Contracts;
using Modbus.Domain.Aggregates.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using System.Text.Json;

namespace Modbus.DAL.Serialization.Converters;

internal abstract class BaseComponentJsonConverter<T>(ITargetRepository targetRepository, Type controllerType)
    : JsonConverter<T> where T : IAggregate
{
    protected readonly ITargetRepository _targetRepository = targetRepository;
    protected readonly Type _controllerType = controllerType;


    protected void WriteComplexObject(Utf8JsonWriter writer, IReadOnlyList<TargetParser.Channel> channels, string value, string propertyName, int propertyId)
    {
        // A channel matches when its Id string equals the decimal text of propertyId, and the
        // first match wins. For example, 5 matches Id "5" but not "05".
        TargetParser.Channel? channel = channels.FirstOrDefault(x => x.Id == propertyId.ToString());
        if (channel != null)
        {
            writer.WritePropertyName(propertyName);
            writer.WriteStartObject();
            writer.WriteString("Type", channel.Type);
            writer.WriteString("Value", value);

            if (!string.IsNullOrEmpty(channel.MinValue))
            {
                // Bounds are written only when they parse as int, so a MinValue of "1.5" or "abc"
                // produces no Min key at all.
                if (int.TryParse(channel.MinValue, out int min))
                {
                    writer.WriteNumber("Min", min);
                }
            }

            if (!string.IsNullOrEmpty(channel.MaxValue))
            {
                if (int.TryParse(channel.MaxValue, out int max))
                {
                    writer.WriteNumber("Max", max);
                }
            }

            writer.WriteEndObject();
        }
        else
        {
            // With no matching channel, the object carries only Value, with no Type, Min or Max.
            writer.WritePropertyName(propertyName);
            writer.WriteStartObject();
            writer.WriteString("Value", value);
            writer.WriteEndObject();
        }
    }
}
