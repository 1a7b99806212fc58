/*
 * Saves each aggregate kind through its repository, using a real FileStorage in a temp folder. It
 * then loads the aggregate through a new repository with its own new MemoryStorage, so what Get
 * returns after Load comes from the files. Repo builds the repository and JSON converter for a
 * kind, Create fills a kind's aggregate with set values, and Tags supplies two tags with bitmasks
 * that the CSV tests reuse. Targets registered in the shared TargetRepository supply the tag bit
 * names and the UART value names.
 */
using System.Collections.Immutable;
using Modbus.DAL.Repositories;
using Modbus.DAL.Serialization.Converters;
using Modbus.DAL.Storage;
using Modbus.Domain.Aggregates;
using Modbus.Domain.Aggregates.Base;
using Modbus.Domain.Enums;
using Modbus.Domain.ValueObjects;
using TargetParser;
using Xunit;

namespace Modbus.Tests.DAL;

/// <summary>Save with a real FileStorage into a temp folder, load into a fresh cache, compare.</summary>
public sealed class RepositoryTests : IDisposable
{
    /// <summary>
    /// A BYTE tag type whose channel defines bits 0 and 3. The tags here carry bitmasks on exactly
    /// these indexes, and both the load test and the CSV test expect those back.
    /// </summary>
    internal const string ByteType = """
        <Component Id="tag_byte" Name="BYTE"><InputOutputConfig>
          <Channel Id="1" Name="Value" Type="BYTE" TypeSize="1">
            <BitMask Key="0" Value="BIT0"/><BitMask Key="3" Value="BIT3"/>
          </Channel></InputOutputConfig></Component>
        """;

    /// <summary>
    /// A target that defines PARITY_MARK, registered by the uart test so that the display name Mark
    /// has a value to map to.
    /// </summary>
    private const string UartTypes = """
        <Component Id="uart" Name="Uart">
          <InternalType TypeName="UART_PARITIES">
            <Enum Name="Mark" Value="UART_PARITIES.PARITY_MARK"/>
          </InternalType>
        </Component>
        """;

    /// <summary>
    /// Each test instance gets its own folder, which Dispose deletes.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("modbus-dal-").FullName;
    private readonly FileStorage _files = new();
    private readonly TargetRepository _targets = new();
    private readonly XmlTargetParser _parser = new();

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// Every call makes a new repository with its own MemoryStorage, and the default branch serves
    /// serialdevice.
    /// </summary>
    private Repository Repo(string kind) => kind switch
    {
        "slave" => new ModbusSlaveRepository(new MemoryStorage(), _files, _targets, new ModbusSlaveJsonConverter(_targets, typeof(object))),
        "tcpserver" => new TcpServerRepository(new MemoryStorage(), _files, _targets, new TcpServerJsonConverter(_targets, typeof(object))),
        "uart" => new UartRepository(new MemoryStorage(), _files, _targets, new UartJsonConverter(_targets, typeof(object))),
        "uartdevice" => new UartDeviceRepository(new MemoryStorage(), _files, _targets, new UartDeviceJsonConverter(_targets, typeof(object))),
        "mastertcp" => new ModbusMasterTcpRepository(new MemoryStorage(), _files, _targets, new ModbusMasterTcpJsonConverter(_targets, typeof(object))),
        "masterserial" => new ModbusMasterSerialRepository(new MemoryStorage(), _files, _targets, new ModbusMasterSerialJsonConverter(_targets, typeof(object))),
        "tcpdevice" => new TcpSlaveDeviceRepository(new MemoryStorage(), _files, _targets, new TcpSlaveDeviceJsonConverter(_targets, typeof(object))),
        _ => new SerialSlaveDeviceRepository(new MemoryStorage(), _files, _targets, new SerialSlaveDeviceJsonConverter(_targets, typeof(object))),
    };

    /// <summary>Two tags with the fields the slave CSV (or the slave-device CSV) carries; the second has bits 0 and 3.</summary>
    internal static Tag[] Tags(bool slave, string bitTagAddress = "16") => slave
        ? [new Tag("1", "a", "b", AccessType.Read, "INT", "one"),
           new Tag(bitTagAddress, "rd", "wr", AccessType.Write, "BYTE", "c;\"q\"", usingBitmask: true, canUseBitmasks: true,
               bitmasks: [new Bitmask(0, "BIT0", "b0", "w0", "bit zero", null), new Bitmask(3, "BIT3", "b3", null, null, null)])]
        : [new Tag("1", "a", null, AccessType.ReadWrite, "INT", "one", functionCode: "4", isEnabled: false),
           new Tag(bitTagAddress, "rd", null, AccessType.ReadWrite, "BYTE", "c", usingBitmask: true, canUseBitmasks: true, functionCode: "3", isEnabled: true,
               bitmasks: [new Bitmask(0, "BIT0", "b0", null, "bit zero", "3"), new Bitmask(3, "BIT3", "b3", null, null, "3")])];

    /// <summary>
    /// The default branch serves serialdevice, which is modelled as a TcpSlaveDevice with
    /// IsMasterSettings set to false.
    /// </summary>
    private IAggregate Create(string kind, Guid id) => kind switch
    {
        "slave" => new ModbusSlave(id, "Slave1", _dir, typeof(object)) { SlaveId = "7", IsProtocolEnabled = true, WatchdogTimeoutMs = "100" },
        "tcpserver" => new TcpServer(id, "Tcp1", _dir, typeof(object)) { TcpPort = "1502", MaxConnections = "4" },
        "uart" => new Uart(id, "Uart1", _dir, typeof(object)) { BaudRate = "115200", Parity = "Even", StopBits = "2" },
        "uartdevice" => new UartDevice(id, "Dev1", _dir, typeof(object)) { BaudRate = "9600", DataBits = "7", TransmissionMode = "ASCII" },
        "mastertcp" => new ModbusMasterTcp(id, "Master1", _dir, typeof(object)) { IsProtocolEnabled = true, RetryCount = "3", ResponseTimeout = "500" },
        "masterserial" => new ModbusMasterSerial(id, "Master2", _dir, typeof(object)) { RetryCount = "2", InterrequestPause = "10" },
        "tcpdevice" => new TcpSlaveDevice(id, "Device1", _dir, typeof(object)) { SlaveId = "3", IpAddress = "10.0.0.2", Port = "502", PollPeriod = "100" },
        _ => new TcpSlaveDevice(id, "Device2", _dir, typeof(object)) { SlaveId = "4", PollPeriod = "200", IsMasterSettings = false },
    };

    [Theory]
    [InlineData("slave")]
    [InlineData("tcpserver")]
    [InlineData("uart")]
    [InlineData("uartdevice")]
    [InlineData("mastertcp")]
    [InlineData("masterserial")]
    [InlineData("tcpdevice")]
    [InlineData("serialdevice")]
    public void Save_then_load_gives_an_equal_aggregate(string kind)
    {
        var id = Guid.NewGuid();
        // The BYTE tag type is registered under the aggregate's id before saving, so the bitmask
        // bits can be matched against it on save and load.
        _targets.RegisterTags(id, [_parser.ParseComponent(ByteType)]);
        var original = Create(kind, id);
        // Only tag aggregates get tags, and only the slave kind uses the slave variant.
        if (original is TagAggregateBase tags)
            tags.AddTags(Tags(kind == "slave"));
        if (original is ModbusMasterTcp master)
        {
            // The TCP master gets one mapped device and one child id, both random, so that both
            // lists go through the round trip.
            master.Devices.Add(new MappedSlaveDevice(Guid.NewGuid()));
            master.AddChildComponentUId(Guid.NewGuid());
        }

        // One repository saves and a second one loads, so nothing passes between them through
        // memory storage.
        Repo(kind).Save(original);
        var repo = Repo(kind);
        repo.Load(id, original.GetFilePath());
        var loaded = repo.Get(id);

        Assert.Equal(original.GetType(), loaded.GetType());
        Assert.True(loaded.CompareWith(original) && original.CompareWith(loaded));
        Assert.Equal(original.ChildComponentUIdList, loaded.ChildComponentUIdList);
        if (original is ModbusMasterTcp m)
            Assert.Equal(m.Devices.Select(d => d.Id), ((ModbusMasterTcp)loaded).Devices.Select(d => d.Id));
        if (original is TagAggregateBase t)
        {
            var back = ((TagAggregateBase)loaded).GetAllTags().ToList();
            Assert.Equal(t.GetAllTags().Count(), back.Count);
            // Addresses 1 and 16 come from the two tags, and bits 0 and 3, with their read
            // variables, must survive the JSON.
            Assert.Equal([1, 16], back.Select(x => x.AddressInt));
            Assert.Equal([0, 3], back[1].Bitmasks.Select(b => b.Index));
            Assert.Equal(["b0", "b3"], back[1].Bitmasks.Select(b => b.VariableRead));
            Assert.True(back[1].CanUseBitmasks && back[1].UsingBitmask);
        }
    }

    /// <summary>
    /// Without a registered target, the display name Even is stored as UART_PARITIES.PARITY_EVEN.
    /// With UartTypes registered, Mark is stored as the PARITY_MARK value defined there. In both
    /// cases the value loads back as the display name.
    /// </summary>
    [Theory]
    [InlineData(false, "Even", "UART_PARITIES.PARITY_EVEN")]
    [InlineData(true, "Mark", "UART_PARITIES.PARITY_MARK")]
    public void Uart_display_names_are_stored_as_value_names(bool targetTypes, string display, string value)
    {
        var id = Guid.NewGuid();
        if (targetTypes)
            _targets.Register(id, _parser.ParseComponent(UartTypes));
        var uart = new Uart(id, "Uart1", _dir, typeof(object)) { Parity = display, BaudRate = "19200" };

        Repo("uart").Save(uart);
        // The file at GetDefaultFilePath is read as raw text to see the stored names, while
        // LoadFromFile takes the list from GetFilePath.
        var json = File.ReadAllText(uart.GetDefaultFilePath());
        var loaded = (Uart)Repo("uart").LoadFromFile(id, uart.GetFilePath());

        Assert.Contains(value, json);
        Assert.Contains("UART_BODRATES.BODRATE_19200", json);
        Assert.Equal((display, "19200"), (loaded.Parity, loaded.BaudRate));
    }

    [Fact]
    public void Loading_a_missing_file_throws_the_resource_text()
    {
        var path = Path.Combine(_dir, "none.json");
        // Load throws a plain Exception whose message is the resource text followed by the path.
        var ex = Assert.Throws<Exception>(() => Repo("tcpserver").Load(Guid.NewGuid(), [path]));
        Assert.Equal("File not exist. File path :" + path, ex.Message);
    }
}
