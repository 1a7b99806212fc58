// Stand-in for the editor's EditorModule.MessageSystem: channels, results, the command consumer
// base of plug-ins, the tab document base and the document factory contract.
using System.Collections.Immutable;
using EditorModule.MessageSystem.Exceptions;
using UniformResourceName;

namespace EditorModule.MessageSystem
{
    /// <summary>Where a plug-in reports exceptions that have no command to answer.</summary>
    public interface IErrorChannel
    {
        Task Send(Exception exception);
    }

    /// <summary>Where a plug-in publishes events (e.g. a component's validation errors).</summary>
    public interface IEventHandler
    {
        void Send(object @event);
    }

    /// <summary>A channel that takes error results (SystemErrorResult, UserProjectErrorResult).</summary>
    public interface IErrorMessageChannel
    {
        Task Send(object result);
    }

    /// <summary>The channel a command's result goes back on; it also takes the error results.</summary>
    public interface IReturnChannel : IErrorMessageChannel
    {
    }

    public sealed record SuccessfulResult
    {
        public static SuccessfulResult Instance { get; } = new();

        private SuccessfulResult()
        {
        }
    }

    public sealed record SystemErrorResult(Exception Exception);

    public enum ErrorCategory
    {
        Compilation
    }

    public sealed record ErrorCode(ErrorCategory Category, int Code);

    public sealed record UserProjectError(string Message, string Help, ErrorCode Code, object Source);

    public sealed record UserProjectErrorResult(ImmutableArray<UserProjectError> Errors, string PluginName, string ComponentName);

    /// <summary>
    /// Base of a plug-in's command consumer: it registers one handler per command type, and the
    /// host hands each command to Handle, which runs the handler registered for its runtime type.
    /// </summary>
    public abstract class MessageConsumer
    {
        private readonly Dictionary<Type, Func<object, Task>> _handlers = new();

        public abstract Urn PluginUrn { get; }

        protected void RegisterCommandHandler<T>(Func<T, Task> handler)
        {
            _handlers[typeof(T)] = command => handler((T)command);
        }

        public bool CanHandle(object command) => _handlers.ContainsKey(command.GetType());

        public Task Handle(object command)
        {
            if (!_handlers.TryGetValue(command.GetType(), out var handler))
            {
                throw new CommandHandlerNotFoundException(PluginUrn, command.GetType());
            }
            return handler(command);
        }
    }

    /// <summary>A tab of the editor; the host shows Context in it under Title.</summary>
    public abstract class TabDocument : Dock.Model.Mvvm.Controls.Document
    {
        protected TabDocument(Guid uniqueId)
        {
            UniqueId = uniqueId;
            Id = uniqueId.ToString();
        }

        public Guid UniqueId { get; }

        public abstract Urn DocumentUrn { get; }

        /// <summary>Whether the tab holds unsaved changes.</summary>
        public new virtual bool IsModified() => false;
    }

    /// <summary>Opens a tab for a component of the kind named by DocumentUrn; null for an unknown id.</summary>
    public interface IDocumentFactoryV2
    {
        Urn DocumentUrn { get; }

        Task<TabDocument?> CreateDocument(Guid componentUId);
    }
}

namespace EditorModule.MessageSystem.Exceptions
{
    /// <summary>Thrown by MessageConsumer.Handle for a command type no handler was registered for.</summary>
    public sealed class CommandHandlerNotFoundException(Urn pluginUrn, Type commandType)
        : InvalidOperationException($"{pluginUrn} has no handler for {commandType.Name}")
    {
        public Type CommandType { get; } = commandType;
    }
}
