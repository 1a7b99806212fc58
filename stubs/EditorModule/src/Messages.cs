// Stand-in for the editor's EditorModule.Messages: the target descriptions handed to a plug-in, the
// built component tree a plug-in returns, and the project components of the project tree.
using System.Collections.Immutable;

namespace EditorModule.Messages
{
    /// <summary>A target description (XML in Content) and the targets of its nested types (tag types).</summary>
    public sealed class TargetComponent
    {
        public string? Content { get; init; }

        public IReadOnlyList<TargetComponent> Children { get; init; } = [];
    }

    public abstract class BaseParameter
    {
        public string? Value { get; init; }

        public bool? IsSwitchableAsInput { get; init; }
    }

    public sealed class Parameter : BaseParameter
    {
        public int Id { get; init; }

        public string? DefaultValue { get; init; }

        public bool IsBitMask { get; init; }

        public ImmutableArray<BaseParameter> ChildrenParameters { get; init; } = [];
    }

    public sealed class BitParameter : BaseParameter
    {
        public int BitNumber { get; init; }

        public int BitmaskId { get; init; }
    }

    /// <summary>A nested part of a built component (e.g. a tag), made from the target TargetComponentId.</summary>
    public sealed class BuildedNestedComponent
    {
        public string TargetComponentId { get; init; } = string.Empty;

        public ImmutableArray<BaseParameter> Parameters { get; init; } = [];

        public ImmutableArray<BuildedNestedComponent> Children { get; init; } = [];
    }

    /// <summary>A component as built for the target: its parameters and nested components.</summary>
    public sealed class BuildedStandardComponent
    {
        public Guid UniqueId { get; init; }

        public string Name { get; init; } = string.Empty;

        public ImmutableArray<BaseParameter> Parameters { get; init; } = [];

        public ImmutableArray<BuildedNestedComponent> Children { get; init; } = [];
    }

    /// <summary>A node of the project tree.</summary>
    public class ProjectComponent
    {
        public Guid UniqueId { get; init; }
    }

    public class ModBusSlaveComponent : ProjectComponent;

    public class TcpServerComponent : ProjectComponent;

    public class UartComponent : ProjectComponent;
}

namespace EditorModule.Messages.ModbusMaster
{
    public class ModbusMasterComponent : ProjectComponent;

    public class ModbusSlaveComponent : ProjectComponent;
}

namespace EditorModule.Messages.ModbusMaster.Tcp
{
    public class MasterComponent : ProjectComponent;

    public class SlaveComponent : ProjectComponent;
}

namespace EditorModule.Messages.ModbusMaster.Serial
{
    // Not derived from the Tcp or generic master components: each kind is told apart by its type.
    public class MasterComponent : ProjectComponent;

    public class SlaveComponent : ProjectComponent;

    public class UartComponent : ProjectComponent;
}
