// Stand-in for the editor's target-description parser library (its model of a parsed target
// component). Only the members the module calls.
using System.Collections.Immutable;

namespace TargetParser;

public class Component
{
    public string? Id { get; init; }
    public string? Name { get; init; }
    public ImmutableArray<Connector> Connectors { get; init; } = ImmutableArray<Connector>.Empty;
    public ImmutableArray<InputOutputConfig> InputOutputConfigs { get; init; } = ImmutableArray<InputOutputConfig>.Empty;
    public ImmutableArray<InternalType>? InternalTypes { get; init; }
}

public class Connector
{
    public string? VisualId { get; init; }
    public CalculationStrategy? CalculationStrategy { get; init; }
}

public class CalculationStrategy
{
    public string? MaxCount { get; init; }
}

public class InputOutputConfig
{
    public ImmutableArray<Channel> Channels { get; init; } = ImmutableArray<Channel>.Empty;
}

public class Channel
{
    public string? Id { get; init; }
    public string? Name { get; init; }
    public string? DisplayName { get; init; }
    public string? Type { get; init; }
    public string? MinValue { get; init; }
    public string? MaxValue { get; init; }
    public string? TypeSize { get; init; }
    public string? DefaultValue { get; init; }
    public string? Mode { get; init; }
    public string? Editable { get; init; }
    public IEnumerable<KeyValuePair<string, string>>? BitMask { get; init; }
}

public class InternalType
{
    public string? TypeName { get; init; }
    public ImmutableArray<Enum>? Enums { get; init; }
}

public class Enum
{
    public string? Name { get; init; }
    public string? Value { get; init; }
    public string? Description { get; init; }
}
