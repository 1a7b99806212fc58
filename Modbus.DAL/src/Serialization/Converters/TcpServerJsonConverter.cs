/*
 * Reads and writes the network server settings: subnet mask, TCP port, connection limit and parent
 * link. Read tolerates any missing property, collects the values first and applies only non-empty
 * ones to a new aggregate. Write wraps the port and connection count under channel ids 1 and 3
 * with their type and limits.
 */
using Modbus.DAL.Contracts;
using Modbus.DAL.InputMapping;
using Modbus.Domain.Aggregates;
using System.Text.Json;

namespace Modbus.DAL.Serialization.Converters
{
    internal class TcpServerJsonConverter : BaseComponentJsonConverter<TcpServer>
    {
        public TcpServerJsonConverter(ITargetRepository targetRepository, Type controllerType) : base(targetRepository, controllerType)
        {
        }

        public override TcpServer Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            using (JsonDocument doc = JsonDocument.ParseValue(ref reader))
            {
                JsonElement rootElement = doc.RootElement;

                string? mask = null;
                if (rootElement.TryGetProperty("Mask", out var maskElement))
                {
                    mask = maskElement.GetString();
                }

                string? tcpPort = null;
                // PortTCP and its Value must both exist; otherwise the port stays null and the
                // aggregate keeps its default.
                if (rootElement.TryGetProperty("PortTCP", out var portElement) &&
                   portElement.TryGetProperty("Value", out var portValue))
                {
                    tcpPort = portValue.GetString();
                }

                string? connectionNumber = null;
                if (rootElement.TryGetProperty("ConnectionsNumber", out var connElement) &&
                   connElement.TryGetProperty("Value", out var connectionsValue))
                {
                    connectionNumber = connectionsValue.GetString();
                }


                // An unparsable or all-zero UUID leaves the server without a parent.
                Guid uuid = Guid.Empty;
                if (rootElement.TryGetProperty("UUID", out var uuidElement) &&
                    Guid.TryParse(uuidElement.GetString(), out var parsedUid))
                {
                    uuid = parsedUid;
                }

                var aggregate = new TcpServer(_controllerType);
                if (uuid != Guid.Empty)
                {
                    aggregate.SetParentComponentUId(uuid);
                }

                // Empty strings count as absent, so "" never overwrites a default.
                if (!string.IsNullOrEmpty(mask))
                {
                    aggregate.SubnetMask = mask;
                }
                if (!string.IsNullOrEmpty(tcpPort))
                {
                    aggregate.TcpPort = tcpPort;
                }
                if (!string.IsNullOrEmpty(connectionNumber))
                {
                    aggregate.MaxConnections = connectionNumber;
                }

                return aggregate;
            }
        }
        public override void Write(Utf8JsonWriter writer, TcpServer value, JsonSerializerOptions options)
        {
            var channels = _targetRepository.GetChannels(value.ComponentUId);

            writer.WriteStartObject();
            // A null mask is written as JSON null; Read then gets null from GetString and skips
            // it, so the default survives a round trip.
            writer.WriteString("Mask", value.SubnetMask);
            WriteComplexObject(writer, channels, value.TcpPort, "PortTCP", (int)TcpServerInputId.TcpPort);

            WriteComplexObject(writer, channels, value.MaxConnections, "ConnectionsNumber", (int)TcpServerInputId.MaxConnections);

            if (value.ParentComponentUId.HasValue)
            {
                writer.WriteString("UUID", value.ParentComponentUId.ToString());
            }

            writer.WriteEndObject();
        }
    }
}
