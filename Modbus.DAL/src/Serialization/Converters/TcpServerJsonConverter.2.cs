/*
 * Converts a TCP server aggregate to and from JSON for System.Text.Json. Read tolerates a missing
 * key for every setting: each is gathered into a nullable local, and only non-empty strings and a
 * non-empty parent ID are applied to the new aggregate. Write emits the subnet mask as a plain
 * string, the port and connection count through WriteComplexObject, and the parent ID under UUID.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

using Modbus.DAL.Contracts;
using Modbus.Domain.Aggregates;

using TargetParser;

namespace Modbus.DAL.Serialization.Converters;
internal class TcpServerJsonConverter : BaseComponentJsonConverter<TcpServer>
{
    public TcpServerJsonConverter(ITargetRepository targetRepository, Type controllerType) : base(targetRepository, controllerType)
    {
    }
    public override TcpServer Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        using var doc = JsonDocument.ParseValue(ref reader);
        var root = doc.RootElement;

        var subnetMask = (string?)null;
        if (root.TryGetProperty("Mask", out var maskElement))
        {
            // A JSON null mask becomes an empty string, which the IsNullOrEmpty check below treats
            // like a missing key, so the default mask stays.
            subnetMask = maskElement.GetString() ?? "";
        }

        var localPortTCP = (string?)null;
        // When PortTCP is present it must be an object; TryGetProperty on any other JSON kind
        // throws. The same applies to ConnectionsNumber.
        if (root.TryGetProperty("PortTCP", out var localPortTCPElement)
            && localPortTCPElement.TryGetProperty("Value", out var value))
        {
            localPortTCP = value.GetString() ?? "";
        }

        var maxConnectionsCount = (string?)null;
        if (root.TryGetProperty("ConnectionsNumber", out var maxClientsElement)
            && maxClientsElement.TryGetProperty("Value", out var clientsValue))
        {
            maxConnectionsCount = clientsValue.GetString() ?? "";
        }

        var parentUid = Guid.Empty;
        // UUID carries the parent component ID; a missing, null or unparseable value leaves
        // parentUid empty, and then no parent is set.
        if (root.TryGetProperty("UUID", out var parentUidElement)
            && Guid.TryParse(parentUidElement.GetString(), out var uuid))
        {
            parentUid = uuid;
        }

        TcpServer aggregate = new(_controllerType);
        if (parentUid != Guid.Empty)
        {
            aggregate.SetParentComponentUId(parentUid);
        }
        if (!string.IsNullOrEmpty(subnetMask))
        {
            aggregate.SubnetMask = subnetMask;
        }
        if (!string.IsNullOrEmpty(localPortTCP))
        {
            aggregate.TcpPort = localPortTCP;
        }
        if (!string.IsNullOrEmpty(maxConnectionsCount))
        {
            aggregate.MaxConnections = maxConnectionsCount;
        }

        return aggregate;
    }

    public override void Write(Utf8JsonWriter writer, TcpServer value, JsonSerializerOptions options)
    {
        IReadOnlyList<Channel> inputs = _targetRepository.GetChannels(value.ComponentUId);

        writer.WriteStartObject();

        writer.WriteString("Mask", value.SubnetMask);

        WriteComplexObject(writer, inputs, value.TcpPort, "PortTCP", 1);

        WriteComplexObject(writer, inputs, value.MaxConnections, "ConnectionsNumber", 3);

        // UUID is omitted when there is no parent, which Read handles by setting none.
        if (value.ParentComponentUId is not null)
        {
            writer.WriteString("UUID", value.ParentComponentUId.ToString());
        }

        writer.WriteEndObject();
    }
}
