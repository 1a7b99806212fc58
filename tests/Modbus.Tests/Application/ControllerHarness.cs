/*
 * Builds the fixtures for the Modbus controller tests. TestTargets assembles target-description
 * XML for each component kind from small channel and component templates. ControllerHarness starts
 * the module's controllers over a temporary folder and maps each kind name to its controller by
 * position. Tests create components through Create, which sends a CreateComponentCommand with the
 * kind's default target, and disposing the harness deletes the folder. A second harness can be
 * pointed at an existing folder to reopen files that a first one saved.
 */
using Xunit;
using System.Collections.Immutable;
using EditorModule.Messages;
using EditorModule.Messages.Commands;
using LanguageServerGateway;
using Modbus.Application.Controllers.Base;
using Modbus.Infrastructure;
using Modbus.Tests.Infrastructure;

namespace Modbus.Tests.Application;

/// <summary>
/// Small target descriptions the tests carry, one per kind (channel ids as the controllers and the
/// DAL InputId classes read them), and the tag types WORD, DWORD, REAL.
/// </summary>
internal static class TestTargets
{
    /// <summary>
    /// Emits one self-closing Channel element. MinValue and MaxValue are written together, and only
    /// when min is given, so a max passed without a min is dropped. For example, Ch(1, "BYTE", "1",
    /// "1", "247", 1) gives a channel with Id 1, Name C1, TypeSize 1, default 1 and range 1 to 247.
    /// </summary>
    private static string Ch(int id, string type, string def, string? min = null, string? max = null, int size = 2) =>
        $"<Channel Id=\"{id}\" Name=\"C{id}\" DisplayName=\"Channel {id}\" Type=\"{type}\" TypeSize=\"{size}\" DefaultValue=\"{def}\""
        + (min is null ? "" : $" MinValue=\"{min}\" MaxValue=\"{max}\"") + "/>";

    /// <summary>
    /// Wraps the channels in a Component whose Id and Name are both the given id. When maxTags is
    /// set, it adds a connector whose calculation strategy carries that MaxCount, which the tag
    /// tests read as the size of the tag map: tcpdevice, built with 4, reports MaxRegisters 4.
    /// </summary>
    private static string Component(string id, string channels, int? maxTags = null) =>
        $"<Component Id=\"{id}\" Name=\"{id}\">"
        + (maxTags is null ? "" : $"<Connector VisualId=\"tags_modbus_slave\"><CalculationStrategy MaxCount=\"{maxTags}\"/></Connector>")
        + $"<InputOutputConfig>{channels}</InputOutputConfig></Component>";

    /// <summary>
    /// Holds the polling channels shared by the TCP and serial device kinds. Only tcpdevice appends
    /// channels 3 and 4, so only its expected parameter list in the tests holds those ids.
    /// </summary>
    private static readonly string DevicePolling = Ch(0, "BOOL", "True") + Ch(1, "BYTE", "1", "1", "247", 1)
        + Ch(6, "WORD", "1000", "10", "60000") + Ch(7, "MODBUS_ORDERS", "MODBUS_ORDERS.NATIVE") + Ch(9, "BOOL", "True")
        + Ch(10, "WORD", "500", "10", "60000") + Ch(11, "BYTE", "3", "0", "10", 1);

    /// <summary>
    /// Target XML keyed by kind name. The keys must match ControllerHarness.Kinds, because Of
    /// indexes this dictionary directly and an unknown kind throws KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<string, string> Xml = new()
    {
        ["slave"] = Component("slave", Ch(1, "BYTE", "1", "1", "247", 1) + Ch(2, "MODBUS_ORDERS", "MODBUS_ORDERS.SWAP_WORDS")
            + Ch(3, "WORD", "1000", "100", "60000") + Ch(4, "BOOL", "True") + Ch(5, "WORD", "0", "0", "1000"), maxTags: 100),
        ["tcpserver"] = Component("tcpserver", Ch(1, "WORD", "502", "1", "65535") + Ch(2, "BYTE", "24", "0", "32", 1) + Ch(3, "BYTE", "4", "1", "16", 1)),
        ["uart"] = Component("uart", Ch(1, "UART_BODRATES", "UART_BODRATES.BODRATE_9600") + Ch(2, "UART_PARITIES", "PARITY_EVEN")
            + Ch(3, "UART_STOPBITS", "UART_STOPBITS.STOPBIT_ONE") + Ch(4, "UART_BITSIZES", "UART_BITSIZES.BITSIZE_8")),
        ["mastertcp"] = Component("mastertcp", Ch(0, "BOOL", "True") + Ch(2, "WORD", "1000", "10", "60000") + Ch(4, "BYTE", "3", "0", "10", 1)
            + Ch(5, "WORD", "10", "0", "60000") + Ch(6, "BOOL", "False")),
        ["masterserial"] = Component("masterserial", Ch(0, "BOOL", "True") + Ch(2, "WORD", "1000", "10", "60000") + Ch(3, "BYTE", "3", "0", "10", 1)
            + Ch(4, "WORD", "10", "0", "60000")),
        ["tcpdevice"] = Component("tcpdevice", DevicePolling + Ch(3, "STRING", "'192.168.0.10'", size: 64) + Ch(4, "WORD", "502", "1", "65535"), maxTags: 4),
        ["serialdevice"] = Component("serialdevice", DevicePolling, maxTags: 4),
        ["uartdevice"] = Component("uartdevice", Ch(1, "UART_BODRATES", "UART_BODRATES.BODRATE_19200") + Ch(2, "UART_PARITIES", "UART_PARITIES.PARITY_NONE")
            + Ch(3, "UART_STOPBITS", "UART_STOPBITS.STOPBIT_TWO") + Ch(4, "UART_BITSIZES", "UART_BITSIZES.BITSIZE_7") + Ch(5, "UART_PROTOCOLS", "UART_PROTOCOLS.ASCII")),
    };

    /// <summary>
    /// Each tag type is built with the id tag_x and then has its Name attribute replaced, so the
    /// components are named WORD, DWORD and REAL, the strings the tag tests pass as types. The
    /// Replace depends on Component writing the name exactly as Name="id".
    /// </summary>
    public static readonly string[] TagTypes =
    [
        Component("tag_word", Ch(0, "WORD", "0", size: 2)).Replace("Name=\"tag_word\"", "Name=\"WORD\""),
        Component("tag_dword", Ch(0, "DWORD", "0", size: 4)).Replace("Name=\"tag_dword\"", "Name=\"DWORD\""),
        Component("tag_real", Ch(0, "REAL", "0", size: 4)).Replace("Name=\"tag_real\"", "Name=\"REAL\""),
    ];

    /// <summary>
    /// Returns a new TargetComponent on each call, so a test may alter it without affecting others.
    /// Only slave, tcpdevice and serialdevice get the three tag types as children.
    /// </summary>
    public static TargetComponent Of(string kind) => new()
    {
        Content = Xml[kind],
        Children = kind is "slave" or "tcpdevice" or "serialdevice" ? TagTypes.Select(x => new TargetComponent { Content = x }).ToList() : [],
    };
}

/// <summary>
/// The eight controllers as the module joins them (ModuleStart's list, in its order), their files in
/// a temp folder.
/// </summary>
internal sealed class ControllerHarness : IDisposable
{
    /// <summary>
    /// This order must match ModuleStart's controller list, because the constructor pairs the two
    /// by position. Zip stops at the shorter sequence, so a missing controller would leave the
    /// later kinds out of the dictionary.
    /// </summary>
    public static readonly string[] Kinds = ["slave", "tcpserver", "uart", "mastertcp", "masterserial", "tcpdevice", "serialdevice", "uartdevice"];

    public string Folder { get; }
    public Dictionary<string, DomainControllerBase> Controllers { get; }

    public ControllerHarness(string? folder = null)
    {
        // A folder that is passed in is reused as it is, which lets a second harness open the
        // files a first one saved; otherwise a new temp directory is created.
        Folder = folder ?? Directory.CreateTempSubdirectory("modbus-app-").FullName;
        // The same recorder object fills both of ModuleStart's first two parameters.
        var recorder = new Recorder();
        // Each controller is cast to DomainControllerBase, so the constructor throws
        // InvalidCastException for one that is not. The variable list is kept in the harness
        // folder as variables.txt.
        Controllers = Kinds.Zip(new ModuleStart(recorder, recorder, new VariableListGateway(Path.Combine(Folder, "variables.txt"))).Controllers, (kind, controller) => (kind, (DomainControllerBase)controller)).ToDictionary();
    }

    /// <summary>
    /// Returns the new component's id together with the file paths that the controller's Create
    /// gives back. The tests read the first path as the name plus .json inside Folder.
    /// </summary>
    public (Guid Id, ImmutableArray<string> Files) Create(string kind, string name = "C1", TargetComponent? target = null)
    {
        var id = Guid.NewGuid();
        // The header carries a null argument, and ComponentPath is the harness folder, so the
        // files land where Dispose deletes them.
        return (id, Controllers[kind].Create(new CreateComponentCommand
        {
            Header = new CommandHeader(null!), ComponentUId = id, ComponentName = name, ComponentPath = Folder, TargetComponent = target ?? TestTargets.Of(kind)
        }));
    }

    public void Dispose()
    {
        // An IOException during cleanup is swallowed so that it does not fail the test; any other
        // exception still propagates.
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}
