using Xunit;
using System.Collections.Immutable;
using EditorModule.Messages;
using EditorModule.Messages.Commands;
using LanguageServerGateway;
using Modbus.Application.Controllers;
using Modbus.Application.Controllers.Base;
using Modbus.Application.Services;
using Modbus.DAL.Repositories;
using Modbus.DAL.Serialization.Converters;
using Modbus.DAL.Storage;
using TargetParser;

namespace Modbus.Tests.Application;

/// <summary>
/// Small target descriptions the tests carry, one per kind (channel ids as the controllers and the
/// DAL InputId classes read them), and the tag types WORD, DWORD, REAL.
/// </summary>
internal static class TestTargets
{
    private static string Ch(int id, string type, string def, string? min = null, string? max = null, int size = 2) =>
        $"<Channel Id=\"{id}\" Name=\"C{id}\" DisplayName=\"Channel {id}\" Type=\"{type}\" TypeSize=\"{size}\" DefaultValue=\"{def}\""
        + (min is null ? "" : $" MinValue=\"{min}\" MaxValue=\"{max}\"") + "/>";

    private static string Component(string id, string channels, int? maxTags = null) =>
        $"<Component Id=\"{id}\" Name=\"{id}\">"
        + (maxTags is null ? "" : $"<Connector VisualId=\"tags_modbus_slave\"><CalculationStrategy MaxCount=\"{maxTags}\"/></Connector>")
        + $"<InputOutputConfig>{channels}</InputOutputConfig></Component>";

    private static readonly string DevicePolling = Ch(0, "BOOL", "True") + Ch(1, "BYTE", "1", "1", "247", 1)
        + Ch(6, "WORD", "1000", "10", "60000") + Ch(7, "MODBUS_ORDERS", "MODBUS_ORDERS.NATIVE") + Ch(9, "BOOL", "True")
        + Ch(10, "WORD", "500", "10", "60000") + Ch(11, "BYTE", "3", "0", "10", 1);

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

    public static readonly string[] TagTypes =
    [
        Component("tag_word", Ch(0, "WORD", "0", size: 2)).Replace("Name=\"tag_word\"", "Name=\"WORD\""),
        Component("tag_dword", Ch(0, "DWORD", "0", size: 4)).Replace("Name=\"tag_dword\"", "Name=\"DWORD\""),
        Component("tag_real", Ch(0, "REAL", "0", size: 4)).Replace("Name=\"tag_real\"", "Name=\"REAL\""),
    ];

    public static TargetComponent Of(string kind) => new()
    {
        Content = Xml[kind],
        Children = kind is "slave" or "tcpdevice" or "serialdevice" ? TagTypes.Select(x => new TargetComponent { Content = x }).ToList() : [],
    };
}

/// <summary>
/// The eight controllers as the module joins them: real repositories over one memory storage and
/// files in a temp folder, one target repository, the XML target parser.
/// </summary>
internal sealed class ControllerHarness : IDisposable
{
    public static readonly string[] Kinds = ["slave", "tcpserver", "uart", "mastertcp", "masterserial", "tcpdevice", "serialdevice", "uartdevice"];

    public string Folder { get; }
    public TargetRepository Targets { get; } = new();
    public ValidationService Validation { get; }
    public Dictionary<string, DomainControllerBase> Controllers { get; }

    public ControllerHarness(string? folder = null)
    {
        Folder = folder ?? Directory.CreateTempSubdirectory("modbus-app-").FullName;
        var memory = new MemoryStorage();
        var files = new FileStorage();
        var parser = new XmlTargetParser();
        var targetValidation = new TargetValidationService();
        var gateway = new VariableListGateway(Path.Combine(Folder, "variables.txt"));
        var t = Targets;
        Validation = new ValidationService(t);
        var v = Validation;
        Controllers = new()
        {
            ["slave"] = new ModbusSlaveController(new ModbusSlaveRepository(memory, files, t, new ModbusSlaveJsonConverter(t, typeof(ModbusSlaveController))), t, parser, v, targetValidation, gateway),
            ["tcpserver"] = new TcpServerController(new TcpServerRepository(memory, files, t, new TcpServerJsonConverter(t, typeof(TcpServerController))), t, parser, v, targetValidation),
            ["uart"] = new UartController(new UartRepository(memory, files, t, new UartJsonConverter(t, typeof(UartController))), t, parser, v, targetValidation),
            ["mastertcp"] = new ModbusMasterTcpController(new ModbusMasterTcpRepository(memory, files, t, new ModbusMasterTcpJsonConverter(t, typeof(ModbusMasterTcpController))), t, parser, v, targetValidation),
            ["masterserial"] = new ModbusMasterSerialController(new ModbusMasterSerialRepository(memory, files, t, new ModbusMasterSerialJsonConverter(t, typeof(ModbusMasterSerialController))), t, parser, v, targetValidation),
            ["tcpdevice"] = new TcpSlaveDeviceController(new TcpSlaveDeviceRepository(memory, files, t, new TcpSlaveDeviceJsonConverter(t, typeof(TcpSlaveDeviceController))), t, parser, v, targetValidation, gateway),
            ["serialdevice"] = new SerialSlaveDeviceController(new SerialSlaveDeviceRepository(memory, files, t, new SerialSlaveDeviceJsonConverter(t, typeof(SerialSlaveDeviceController))), t, parser, v, targetValidation, gateway),
            ["uartdevice"] = new UartDeviceController(new UartDeviceRepository(memory, files, t, new UartDeviceJsonConverter(t, typeof(UartDeviceController))), t, parser, v, targetValidation),
        };
    }

    public (Guid Id, ImmutableArray<string> Files) Create(string kind, string name = "C1", TargetComponent? target = null)
    {
        var id = Guid.NewGuid();
        var files = Controllers[kind].Create(new CreateComponentCommand
        {
            Header = new CommandHeader(null!), ComponentUId = id, ComponentName = name, ComponentPath = Folder, TargetComponent = target ?? TestTargets.Of(kind)
        });
        return (id, files);
    }

    public void Dispose()
    {
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}
