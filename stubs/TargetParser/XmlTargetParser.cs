// Stand-in for the editor's target-description parser: reads a plain XML target description
// (<Component> with <Connector>, <InputOutputConfig>/<Channel>/<BitMask> and <InternalType>/<Enum>
// elements, attributes named after the members) into the Component model.
using System.Collections.Immutable;
using System.Xml.Linq;

namespace TargetParser;

public interface ITargetParser
{
    Component ParseComponent(string xml);
}

public class XmlTargetParser : ITargetParser
{
    public Component ParseComponent(string xml)
    {
        XElement root = XDocument.Parse(xml).Root ?? throw new FormatException("Empty target description.");
        var internalTypes = root.Elements("InternalType").Select(t => new InternalType
        {
            TypeName = Attr(t, "TypeName"),
            Enums = t.Elements("Enum").Select(e => new Enum
            {
                Name = Attr(e, "Name"),
                Value = Attr(e, "Value"),
                Description = Attr(e, "Description"),
            }).ToImmutableArray(),
        }).ToImmutableArray();

        return new Component
        {
            Id = Attr(root, "Id"),
            Name = Attr(root, "Name"),
            Connectors = root.Elements("Connector").Select(c => new Connector
            {
                VisualId = Attr(c, "VisualId"),
                CalculationStrategy = c.Element("CalculationStrategy") is XElement s
                    ? new CalculationStrategy { MaxCount = Attr(s, "MaxCount") }
                    : null,
            }).ToImmutableArray(),
            InputOutputConfigs = root.Elements("InputOutputConfig").Select(io => new InputOutputConfig
            {
                Channels = io.Elements("Channel").Select(ParseChannel).ToImmutableArray(),
            }).ToImmutableArray(),
            InternalTypes = internalTypes.IsEmpty ? null : internalTypes,
        };
    }

    private static Channel ParseChannel(XElement c)
    {
        var bits = c.Elements("BitMask")
            .Select(b => new KeyValuePair<string, string>(Attr(b, "Key") ?? "", Attr(b, "Value") ?? ""))
            .ToList();
        return new Channel
        {
            Id = Attr(c, "Id"),
            Name = Attr(c, "Name"),
            DisplayName = Attr(c, "DisplayName"),
            Type = Attr(c, "Type"),
            MinValue = Attr(c, "MinValue"),
            MaxValue = Attr(c, "MaxValue"),
            TypeSize = Attr(c, "TypeSize"),
            DefaultValue = Attr(c, "DefaultValue"),
            Mode = Attr(c, "Mode"),
            Editable = Attr(c, "Editable"),
            BitMask = bits.Count == 0 ? null : bits,
        };
    }

    private static string? Attr(XElement e, string name) => e.Attribute(name)?.Value;
}
