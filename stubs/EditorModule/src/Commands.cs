// Stand-in for the editor's EditorModule.Messages commands, command results and events: what the
// editor sends a plug-in for the project-tree jobs, and what comes back.
//
// Shapes chosen here (plain init properties, built with object initializers):
//   every command: Header = new CommandHeader(returnChannel); the result goes back on
//     Header.ReturnChannel, an IReturnChannel (which is also the IErrorMessageChannel).
//   CreateComponentCommand { ComponentUId, ComponentName, ComponentPath (folder of its files),
//     TargetComponent (target XML; its Children are the tag-type targets) }
//   OpenComponentFromFileCommand { ComponentUId, FileNames (the files Create returned),
//     TargetComponent }
//   AddChildComponentToParentCommand { ParentComponentUId, ChildComponent }
//   RenameComponentCommand { ComponentUId, NewName }
//   Remove-/Save-/RollbackComponentChanges-/Build-/VerifyComponentCommand { ComponentUId };
//   ResetCommand { }
//   Commands.Modbus.LinkToDeviceCommand { SlaveDeviceComponentUId, ExternalDeviceUId, TagMap }
using System.Collections.Immutable;
using EditorModule.MessageSystem;
using UniformResourceName;

namespace EditorModule.Messages.Commands
{
    public sealed record CommandHeader(IReturnChannel ReturnChannel);

    public abstract class Command
    {
        public required CommandHeader Header { get; init; }
    }

    public abstract class ComponentCommand : Command
    {
        public Guid ComponentUId { get; init; }
    }

    public sealed class CreateComponentCommand : ComponentCommand
    {
        public string ComponentName { get; init; } = string.Empty;

        /// <summary>The folder the component's files go to.</summary>
        public string ComponentPath { get; init; } = string.Empty;

        public TargetComponent? TargetComponent { get; init; }
    }

    public sealed class OpenComponentFromFileCommand : ComponentCommand
    {
        public ImmutableArray<string> FileNames { get; init; } = [];

        public TargetComponent? TargetComponent { get; init; }
    }

    public sealed class AddChildComponentToParentCommand : Command
    {
        public Guid ParentComponentUId { get; init; }

        public required ProjectComponent ChildComponent { get; init; }
    }

    public sealed class RenameComponentCommand : ComponentCommand
    {
        public string NewName { get; init; } = string.Empty;
    }

    public sealed class RemoveComponentCommand : ComponentCommand;

    public sealed class ResetCommand : Command;

    public sealed class SaveComponentCommand : ComponentCommand;

    public sealed class RollbackComponentChangesCommand : ComponentCommand;

    public sealed class BuildComponentCommand : ComponentCommand;

    public sealed class VerifyComponentCommand : ComponentCommand;
}

namespace EditorModule.Messages.Commands.Modbus
{
    /// <summary>Links a slave device to an external device and imports its tag map (XML).</summary>
    public sealed class LinkToDeviceCommand : Command
    {
        public Guid SlaveDeviceComponentUId { get; init; }

        public Guid ExternalDeviceUId { get; init; }

        public string TagMap { get; init; } = string.Empty;
    }
}

namespace EditorModule.Messages.CommandResults
{
    public sealed class CreateComponentResult
    {
        public required ProjectComponent Component { get; init; }

        public ImmutableArray<string> FileNames { get; init; } = [];

        public ImmutableArray<string> TargetConnectionGroups { get; init; } = [];
    }

    public sealed class OpenComponentFromFileResult
    {
        public required ProjectComponent Component { get; init; }

        public ImmutableArray<string> TargetConnectionGroups { get; init; } = [];
    }

    public sealed class RenameComponentResult
    {
        public Guid ComponentUId { get; init; }

        public string NewName { get; init; } = string.Empty;

        public ImmutableArray<string> FileNames { get; init; } = [];

        public bool HasUnsavedChanges { get; init; }
    }

    public sealed class RollbackComponentChangesResult
    {
        public required ProjectComponent Component { get; init; }
    }

    public sealed class BuildComponentResult
    {
        public required BuildedStandardComponent BuildedComponent { get; init; }
    }
}

namespace EditorModule.Messages.Events
{
    public sealed class ComponentErrorDetectedEvent
    {
        public required Urn SenderPluginUrn { get; init; }

        public Guid ComponentUId { get; init; }
    }

    public sealed class ComponentErrorFixedEvent
    {
        public required Urn SenderPluginUrn { get; init; }

        public Guid ComponentUId { get; init; }
    }
}
