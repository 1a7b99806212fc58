// Stands in for the editor (the host's part only): a desktop Avalonia program with an in-memory
// message bus. It starts the module (ModuleStart), registers its adapters by PluginUrn and its
// document factories by DocumentUrn, reads typed commands on standard input (one a line, see
// README.md "Start"), sends each to the adapter of the named component's kind, prints every reply,
// event and error, and shows each opened document's view in a tab of its main window.
using System.Collections;
using System.Collections.Immutable;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using EditorModule.Messages;
using EditorModule.Messages.CommandResults;
using EditorModule.Messages.Commands;
using EditorModule.Messages.Commands.Modbus;
using EditorModule.MessageSystem;
using LanguageServerGateway;
using Modbus.Application;
using Modbus.Infrastructure;
using UniformResourceName;

namespace EditorHost;

internal static class Program
{
    [STAThread]
    public static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: EditorHost <project folder>");
            return 2;
        }
        Host.ProjectFolder = Path.GetFullPath(args[0]);
        Directory.CreateDirectory(Host.ProjectFolder);
        return AppBuilder.Configure<App>().UsePlatformDetect().LogToTrace()
            .StartWithClassicDesktopLifetime(args, ShutdownMode.OnMainWindowClose);
    }
}

public partial class App : Avalonia.Application
{
    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var host = new Host(desktop);
            desktop.MainWindow = host.Window;
            host.Window.Opened += (_, _) => host.StartReading();
        }
        base.OnFrameworkInitializationCompleted();
    }
}

/// <summary>The bus, the names of the session's components and the command loop.</summary>
internal sealed class Host : IEventHandler, IErrorChannel
{
    public static string ProjectFolder = string.Empty;

    private static readonly string Targets = Path.Combine(AppContext.BaseDirectory, "Targets");

    /// <summary>Kind typed in a command -> the plug-in name its adapter and document factory go by.</summary>
    private static readonly Dictionary<string, string> PluginOfKind = new()
    {
        ["slave"] = Constants.SlavePluginName,
        ["tcpserver"] = Constants.TcpServerPluginName,
        ["uart"] = Constants.UartPluginName,
        ["mastertcp"] = Constants.MasterTcpPluginName,
        ["masterserial"] = Constants.MasterSerialPluginName,
        ["tcpdevice"] = Constants.TcpSlaveDevicePluginName,
        ["serialdevice"] = Constants.SerialSlaveDevicePluginName,
        ["uartdevice"] = Constants.UartDevicePluginName,
    };

    /// <summary>Kinds whose target comes with the tag-type targets as its children.</summary>
    private static readonly string[] TagKinds = ["slave", "tcpdevice", "serialdevice"];

    private static readonly string Help = "commands: create <kind> <name> | add <parent> <child> | open <name> | close <name> | "
        + "save <name> | rollback <name> | rename <name> <new> | remove <name> | build <name> | verify <name> | "
        + "reset [<kind>] | load <kind> <file>... | link <device> <tag-map xml file> | list | quit; kinds: "
        + string.Join(", ", PluginOfKind.Keys);

    private sealed class Entry(string name, string kind, Guid id, ProjectComponent component)
    {
        public string Name = name;
        public readonly string Kind = kind;
        public readonly Guid Id = id;
        public readonly ProjectComponent Component = component;
        public Entry? Parent;
        public TabItem? Tab;
        public TabDocument? Document;
    }

    /// <summary>Return channel of one command: prints each reply and keeps the last.</summary>
    private sealed class Reply(Host host, string label) : IReturnChannel
    {
        public object? Result { get; private set; }

        public Task Send(object result)
        {
            Result = result;
            host.Print(label, result);
            return Task.CompletedTask;
        }
    }

    private readonly Dictionary<string, Entry> _names = new();
    private readonly Dictionary<Urn, MessageConsumer> _adapters = new();
    private readonly Dictionary<Urn, IDocumentFactoryV2> _factories = new();
    private readonly IClassicDesktopStyleApplicationLifetime _desktop;
    private readonly TabControl _tabs = new();

    public Window Window { get; }

    public Host(IClassicDesktopStyleApplicationLifetime desktop)
    {
        _desktop = desktop;
        var gateway = new VariableListGateway(Path.Combine(ProjectFolder, "variables.txt"));
        var module = new ModuleStart(this, this, gateway);
        foreach (var adapter in module.Adapters) _adapters[adapter.PluginUrn] = adapter;
        foreach (var factory in module.DocumentFactories) _factories[factory.DocumentUrn] = factory;
        Window = new Window { Title = "EditorHost - " + ProjectFolder, Width = 1280, Height = 800, Content = _tabs };
        Console.WriteLine($"[host] project {ProjectFolder}: {_adapters.Count} adapters, {_factories.Count} document factories");
        Console.WriteLine("[host] " + Help);
    }

    public void StartReading() => new Thread(ReadLoop) { IsBackground = true, Name = "stdin" }.Start();

    private void ReadLoop()
    {
        while (Console.In.ReadLine() is { } line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (words.Length == 0 || words[0].StartsWith('#')) continue;
            if (Console.IsInputRedirected) Console.WriteLine("> " + string.Join(' ', words));
            if (words[0] == "quit") break;
            try
            {
                Run(words).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                Console.WriteLine($"[host] {words[0]}: {Message(e)}");
            }
        }
        Dispatcher.UIThread.Post(() => _desktop.Shutdown());
    }

    private Task Run(string[] words)
    {
        string Arg(int i) => words.Length > i ? words[i] : throw new ArgumentException("missing argument; " + Help);
        return words[0] switch
        {
            "create" => Create(Arg(1), Arg(2)),
            "add" => Add(Find(Arg(1)), Find(Arg(2))),
            "open" => Open(Find(Arg(1))),
            "close" => Close(Find(Arg(1))),
            "save" => Send(Find(Arg(1)), r => new SaveComponentCommand { Header = new(r), ComponentUId = Find(words[1]).Id }),
            "rollback" => Send(Find(Arg(1)), r => new RollbackComponentChangesCommand { Header = new(r), ComponentUId = Find(words[1]).Id }),
            "rename" => Rename(Find(Arg(1)), Arg(2)),
            "remove" => Remove(Find(Arg(1))),
            "build" => Send(Find(Arg(1)), r => new BuildComponentCommand { Header = new(r), ComponentUId = Find(words[1]).Id }),
            "verify" => Send(Find(Arg(1)), r => new VerifyComponentCommand { Header = new(r), ComponentUId = Find(words[1]).Id }),
            "reset" => words.Length > 1 ? Reset(Kind(words[1])) : ResetAll(),
            "load" => Load(Kind(Arg(1)), words[2..].Length > 0 ? words[2..] : [Arg(2)]),
            "link" => Send(Find(Arg(1)), r => new LinkToDeviceCommand
            {
                Header = new(r), SlaveDeviceComponentUId = Find(words[1]).Id, ExternalDeviceUId = Guid.NewGuid(),
                TagMap = File.ReadAllText(Arg(2)),
            }),
            "list" => List(),
            _ => throw new ArgumentException("unknown command; " + Help),
        };
    }

    private Entry Find(string name) =>
        _names.TryGetValue(name, out var entry) ? entry : throw new ArgumentException($"no component named '{name}'");

    private static string Kind(string kind) =>
        PluginOfKind.ContainsKey(kind) ? kind : throw new ArgumentException($"unknown kind '{kind}'; " + Help);

    private static TargetComponent Target(string kind) => new()
    {
        Content = File.ReadAllText(Path.Combine(Targets, kind + ".xml")),
        Children = TagKinds.Contains(kind)
            ? Directory.GetFiles(Path.Combine(Targets, "Tags"), "*.xml").Order()
                .Select(f => new TargetComponent { Content = File.ReadAllText(f) }).ToList()
            : [],
    };

    /// <summary>Hands the command to the adapter of the kind on the UI thread; returns its reply.</summary>
    private async Task<object?> Send(string kind, string label, Func<IReturnChannel, object> command)
    {
        var adapter = _adapters.GetValueOrDefault(Urn.FromNss(PluginOfKind[kind]))
            ?? throw new InvalidOperationException($"no adapter registered for {kind}");
        var reply = new Reply(this, label);
        var message = command(reply);
        await Dispatcher.UIThread.InvokeAsync(new Func<Task>(() => adapter.Handle(message)));
        return reply.Result;
    }

    private Task<object?> Send(Entry entry, Func<IReturnChannel, object> command) => Send(entry.Kind, entry.Name, command);

    private async Task Create(string kind, string name)
    {
        Kind(kind);
        if (_names.ContainsKey(name)) throw new ArgumentException($"name '{name}' is taken");
        var id = Guid.NewGuid();
        var result = await Send(kind, name, r => new CreateComponentCommand
        {
            Header = new(r), ComponentUId = id, ComponentName = name, ComponentPath = ProjectFolder, TargetComponent = Target(kind),
        });
        if (result is CreateComponentResult created) _names[name] = new Entry(name, kind, id, created.Component);
    }

    private async Task Load(string kind, string[] files)
    {
        var paths = files.Select(f => Path.GetFullPath(File.Exists(f) ? f : Path.Combine(ProjectFolder, f))).ToImmutableArray();
        var name = Path.GetFileNameWithoutExtension(paths[0]);
        for (int i = 2; _names.ContainsKey(name); i++) name = $"{Path.GetFileNameWithoutExtension(paths[0])}-{i}";
        var id = Guid.NewGuid();
        var result = await Send(kind, name, r => new OpenComponentFromFileCommand
        {
            Header = new(r), ComponentUId = id, FileNames = paths, TargetComponent = Target(kind),
        });
        if (result is OpenComponentFromFileResult opened)
        {
            _names[name] = new Entry(name, kind, id, opened.Component);
            Console.WriteLine($"[host] loaded as '{name}'");
        }
    }

    private async Task Add(Entry parent, Entry child)
    {
        var result = await Send(parent, r => new AddChildComponentToParentCommand
        {
            Header = new(r), ParentComponentUId = parent.Id, ChildComponent = child.Component,
        });
        if (result is SuccessfulResult) child.Parent = parent;
    }

    private async Task Rename(Entry entry, string newName)
    {
        if (_names.ContainsKey(newName)) throw new ArgumentException($"name '{newName}' is taken");
        var result = await Send(entry, r => new RenameComponentCommand { Header = new(r), ComponentUId = entry.Id, NewName = newName });
        if (result is RenameComponentResult)
        {
            _names.Remove(entry.Name);
            entry.Name = newName;
            _names[newName] = entry;
        }
    }

    private async Task Remove(Entry entry)
    {
        var result = await Send(entry, r => new RemoveComponentCommand { Header = new(r), ComponentUId = entry.Id });
        if (result is not SuccessfulResult) return;
        // The module removes the descendants too: the host forgets them with the component.
        foreach (var e in _names.Values.Where(e => e == entry || IsBelow(e, entry)).ToList())
        {
            await Close(e);
            _names.Remove(e.Name);
        }
    }

    private static bool IsBelow(Entry e, Entry ancestor)
    {
        for (var p = e.Parent; p is not null; p = p.Parent)
            if (p == ancestor) return true;
        return false;
    }

    private async Task Reset(string kind)
    {
        var result = await Send(kind, "reset " + kind, r => new ResetCommand { Header = new(r) });
        if (result is not SuccessfulResult) return;
        foreach (var e in _names.Values.Where(e => e.Kind == kind).ToList())
        {
            await Close(e);
            _names.Remove(e.Name);
        }
    }

    /// <summary>What the editor does on closing a project: ResetCommand to every adapter.</summary>
    private async Task ResetAll()
    {
        foreach (var kind in PluginOfKind.Keys) await Reset(kind);
    }

    /// <summary>Opens the component's tab: the factory's document, its view found by the presenter's name.</summary>
    private Task Open(Entry entry)
    {
        var factory = _factories.GetValueOrDefault(Urn.FromNss(PluginOfKind[entry.Kind]))
            ?? throw new InvalidOperationException($"no document factory registered for {entry.Kind}");
        return Dispatcher.UIThread.InvokeAsync(new Func<Task>(async () =>
        {
            if (entry.Tab is not null)
            {
                _tabs.SelectedItem = entry.Tab;
                return;
            }
            var document = await factory.CreateDocument(entry.Id);
            if (document is null)
            {
                Console.WriteLine($"[{entry.Name}] no document");
                return;
            }
            var view = ViewOf(document);
            var tab = new TabItem { Content = view };
            tab.Bind(TabItem.HeaderProperty, new Binding(nameof(document.Title)) { Source = document });
            _tabs.Items.Add(tab);
            _tabs.SelectedItem = tab;
            entry.Tab = tab;
            entry.Document = document;
            Console.WriteLine($"[{entry.Name}] tab '{document.Title}' shows {view.GetType().Name}");
        }));
    }

    /// <summary>`...Presenters.XPresenter` -> `...Views.XView` in the presenter's assembly, DataContext = presenter.</summary>
    private static Control ViewOf(TabDocument document)
    {
        var presenter = document.GetType();
        var name = presenter.FullName!.Replace(".Presenters.", ".Views.");
        name = (name.EndsWith("Presenter") ? name[..^"Presenter".Length] : name) + "View";
        var viewType = presenter.Assembly.GetType(name)
            ?? throw new InvalidOperationException($"no view {name} for {presenter.Name}");
        var view = (Control)Activator.CreateInstance(viewType)!;
        view.DataContext = document;
        return view;
    }

    private Task Close(Entry entry) => Dispatcher.UIThread.InvokeAsync(() =>
    {
        if (entry.Tab is null) return;
        if (entry.Document!.IsModified()) Console.WriteLine($"[{entry.Name}] closed with unsaved changes");
        entry.Document.OnClose();
        _tabs.Items.Remove(entry.Tab);
        entry.Tab = null;
        entry.Document = null;
    }).GetTask();

    private Task List()
    {
        foreach (var e in _names.Values.OrderBy(e => e.Name))
            Console.WriteLine($"  {e.Name,-16} {e.Kind,-13} {e.Id}{(e.Parent is null ? "" : " under " + e.Parent.Name)}{(e.Tab is null ? "" : " (open)")}");
        return Task.CompletedTask;
    }

    // ---- printing: replies, events, errors ----

    void IEventHandler.Send(object @event) => Console.WriteLine($"[event] {@event.GetType().Name} {Describe(@event)}");

    Task IErrorChannel.Send(Exception exception)
    {
        Console.WriteLine($"[error] {Message(exception)}");
        return Task.CompletedTask;
    }

    private void Print(string label, object result)
    {
        var head = $"[{label}] ";
        switch (result)
        {
            case SuccessfulResult:
                Console.WriteLine(head + "ok");
                break;
            case SystemErrorResult error:
                Console.WriteLine(head + "error: " + Message(error.Exception));
                break;
            case UserProjectErrorResult errors:
                Console.WriteLine(head + $"{errors.Errors.Length} error(s) in {errors.ComponentName}:");
                foreach (var e in Items(errors.Errors))
                    Console.WriteLine($"    {e.Message}{(string.IsNullOrEmpty(e.Help) ? "" : " - " + e.Help)}");
                break;
            case CreateComponentResult created:
                Console.WriteLine(head + $"created {created.Component.GetType().Name} {created.Component.UniqueId}; files: "
                    + $"{string.Join(", ", Items(created.FileNames))}; connection groups: {string.Join(", ", Items(created.TargetConnectionGroups))}");
                break;
            case OpenComponentFromFileResult opened:
                Console.WriteLine(head + $"opened {opened.Component.GetType().Name} {opened.Component.UniqueId}; "
                    + $"connection groups: {string.Join(", ", Items(opened.TargetConnectionGroups))}");
                break;
            case RenameComponentResult renamed:
                Console.WriteLine(head + $"renamed to {renamed.NewName}; files: {string.Join(", ", Items(renamed.FileNames))}; "
                    + $"unsaved changes: {renamed.HasUnsavedChanges}");
                break;
            case RollbackComponentChangesResult:
                Console.WriteLine(head + "rolled back");
                break;
            case BuildComponentResult built:
                var c = built.BuildedComponent;
                Console.WriteLine(head + $"built '{c.Name}' {c.UniqueId}: {c.Parameters.Length} parameter(s), {c.Children.Length} nested");
                PrintParameters(c.Parameters, "    ");
                PrintNested(c.Children, "    ");
                break;
            default:
                Console.WriteLine(head + result.GetType().Name + " " + Describe(result));
                break;
        }
    }

    private static void PrintParameters(ImmutableArray<BaseParameter> parameters, string indent)
    {
        foreach (var p in Items(parameters))
        {
            var flags = (p.IsSwitchableAsInput switch { true => " (input)", false => " (output)", _ => "" })
                + (p is Parameter { IsBitMask: true } ? " [bitmask]" : "")
                + (p is Parameter { DefaultValue: { } d } ? " default=" + d : "");
            if (p is Parameter parameter)
            {
                Console.WriteLine($"{indent}parameter {parameter.Id} = '{p.Value}'{flags}");
                PrintParameters(parameter.ChildrenParameters, indent + "  ");
            }
            else if (p is BitParameter bit)
                Console.WriteLine($"{indent}bit {bit.BitNumber} of bitmask {bit.BitmaskId} = '{p.Value}'{flags}");
        }
    }

    private static void PrintNested(ImmutableArray<BuildedNestedComponent> nested, string indent)
    {
        foreach (var n in Items(nested))
        {
            Console.WriteLine($"{indent}nested '{n.TargetComponentId}'");
            PrintParameters(n.Parameters, indent + "  ");
            PrintNested(n.Children, indent + "  ");
        }
    }

    private static IEnumerable<T> Items<T>(ImmutableArray<T> items) => items.IsDefault ? [] : items;

    private string Describe(object o) => string.Join(" ", o.GetType().GetProperties()
        .Where(p => p.GetIndexParameters().Length == 0)
        .Select(p => p.Name + "=" + Show(p.GetValue(o))));

    private string Show(object? value) => value switch
    {
        null => "null",
        Guid id => _names.Values.FirstOrDefault(e => e.Id == id)?.Name ?? id.ToString(),
        string s => s,
        IEnumerable items => "[" + string.Join(", ", items.Cast<object?>().Select(Show)) + "]",
        _ => value.ToString() ?? "",
    };

    private static string Message(Exception e) =>
        e.InnerException is null ? $"{e.GetType().Name}: {e.Message}" : $"{e.GetType().Name}: {e.Message} <- {Message(e.InnerException)}";
}
