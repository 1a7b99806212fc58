/*
 * Provides what every component converter shares: the target repository and controller type passed
 * in by each subclass, and one routine that writes a setting as a nested object. Subclasses fetch
 * a component's channel descriptions once and pass them in with a fixed channel id for each
 * setting.
 */
using Modbus.DAL.Contracts;
using Modbus.Domain.Aggregates.Base;
using System.Text.Json;
using System.Text.Json.Serialization;
using TargetParser;

namespace Modbus.DAL.Serialization.Converters
{
   internal abstract class BaseComponentJsonConverter<T> : JsonConverter<T>
       where T : IAggregate
    {
        protected readonly ITargetRepository _targetRepository;
        protected readonly Type _controllerType;

        protected BaseComponentJsonConverter(ITargetRepository targetRepository, Type controllerType)
        {
            _targetRepository = targetRepository;
            _controllerType = controllerType;
        }

        protected void WriteComplexObject(Utf8JsonWriter writer, IReadOnlyList<Channel> channels, string? value, string propertyName, int propertyId)
        {
            // Ids are compared as text, so propertyId 2 matches a channel whose Id is "2"; if ids
            // repeat, the first match wins.
            var channel = channels.FirstOrDefault(x => x.Id == propertyId.ToString());
            if (channel != null)
            {
                writer.WritePropertyName(propertyName);
                writer.WriteStartObject();

                writer.WriteString("Type", channel.Type);
                writer.WriteString("Value", value);

                // A limit that does not parse as an int, such as "0.5", is left out rather than
                // failing the write.
                if (!string.IsNullOrEmpty(channel.MinValue) && int.TryParse(channel.MinValue, out int min))
                {
                    writer.WriteNumber("Min", min);
                }
                if (!string.IsNullOrEmpty(channel.MaxValue) && int.TryParse(channel.MaxValue, out int max))
                {
                    writer.WriteNumber("Max", max);
                }

                writer.WriteEndObject();
            }
            else
            {
                writer.WritePropertyName(propertyName);
                writer.WriteStartObject();
                writer.WriteString("Value", value);
                writer.WriteEndObject();
            }
        }
    }

}
