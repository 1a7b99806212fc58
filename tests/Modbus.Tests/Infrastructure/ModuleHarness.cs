using EditorModule.Messages;
using EditorModule.Messages.CommandResults;
using EditorModule.Messages.Commands;
using EditorModule.MessageSystem;
using LanguageServerGateway;
using Modbus.Application.Controllers.Base;
using Modbus.Infrastructure;
using Xunit;

namespace Modbus.Tests.Infrastructure;

/// <summary>The host's side of the bus: records every reply, event and error-channel message.</summary>
internal sealed class Recorder : IReturnChannel, IErrorChannel, IEventHandler
{
    public List<object> Replies { get; } = [];
    public List<object> Events { get; } = [];
    public List<Exception> Errors { get; } = [];

    Task IErrorMessageChannel.Send(object result)
    {
        Replies.Add(result);
        return Task.CompletedTask;
    }

    Task IErrorChannel.Send(Exception exception)
    {
        Errors.Add(exception);
        return Task.CompletedTask;
    }

    void IEventHandler.Send(object @event) => Events.Add(@event);
}

/// <summary>
/// The module as the host starts it, over a temp project folder and the shipped target descriptions
/// (kinds named as the host names them: slave, tcpserver, uart, mastertcp, masterserial, tcpdevice,
/// serialdevice, uartdevice - the order of ModuleStart's lists).
/// </summary>
internal sealed class ModuleHarness : IDisposable
{
    public static readonly string[] Kinds = ["slave", "tcpserver", "uart", "mastertcp", "masterserial", "tcpdevice", "serialdevice", "uartdevice"];
    private static readonly string[] TagKinds = ["slave", "tcpdevice", "serialdevice"];

    public string Folder { get; } = Directory.CreateTempSubdirectory("modbus-tests-").FullName;
    public Recorder Recorder { get; } = new();
    public ModuleStart Module { get; }
    public CommandHeader Header => new(Recorder);

    public ModuleHarness(string? folder = null)
    {
        Folder = folder ?? Folder;
        Module = new ModuleStart(Recorder, Recorder, new VariableListGateway(Path.Combine(Folder, "variables.txt")));
    }

    /// <summary>The parent each device kind is created under, as in the editor's project tree.</summary>
    public static string? ParentKind(string kind) => kind switch
    {
        "tcpdevice" => "mastertcp",
        "serialdevice" or "uartdevice" => "masterserial",
        _ => null
    };

    public MessageConsumer Adapter(string kind) => Module.Adapters[Array.IndexOf(Kinds, kind)];
    public IDocumentFactoryV2 DocumentFactory(string kind) => Module.DocumentFactories[Array.IndexOf(Kinds, kind)];
    public T Controller<T>() where T : IDomainController => Module.Controllers.OfType<T>().Single();

    public static TargetComponent Target(string kind) => new()
    {
        Content = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Targets", kind + ".xml")),
        Children = TagKinds.Contains(kind)
            ? Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Targets", "Tags"), "*.xml")
                .Select(f => new TargetComponent { Content = File.ReadAllText(f) }).ToList()
            : []
    };

    /// <summary>Sends a command to the kind's adapter and returns the reply it got.</summary>
    public async Task<object> Send(string kind, Command command)
    {
        Recorder.Replies.Clear();
        await Adapter(kind).Handle(command);
        return Assert.Single(Recorder.Replies);
    }

    public async Task<(Guid Id, CreateComponentResult Result)> Create(string kind, string name)
    {
        var id = Guid.NewGuid();
        var reply = await Send(kind, new CreateComponentCommand
        {
            Header = Header, ComponentUId = id, ComponentName = name, ComponentPath = Folder, TargetComponent = Target(kind)
        });
        return (id, Assert.IsType<CreateComponentResult>(reply));
    }

    /// <summary>Creates a component; a device is created under a new parent of its master kind.</summary>
    public async Task<(Guid Id, CreateComponentResult Result)> CreateInTree(string kind, string name)
    {
        var child = await Create(kind, name);
        if (ParentKind(kind) is { } parentKind)
        {
            var parent = await Create(parentKind, name + "Master");
            Assert.Same(SuccessfulResult.Instance, await Send(parentKind, new AddChildComponentToParentCommand
            {
                Header = Header, ParentComponentUId = parent.Id, ChildComponent = child.Result.Component
            }));
        }
        return child;
    }

    public void Dispose()
    {
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}
