/*
 * Drives each of the eight controllers through the harness and checks the component lifecycle.
 * Create writes files, build emits parameters from the channel defaults, and validation rejects a
 * bad value and accepts it again once repaired. Saved files must reopen into an equal aggregate,
 * and rollback, rename and remove must act on the saved state and the files. The Kinds data ties
 * each kind to its expected parameters and to setters that break and repair one property, so a
 * change to channel defaults or to the emitted order shows up here. The last two tests check that
 * Create refuses bad names and missing enum defaults before writing any JSON.
 */
using Xunit;
using System.Collections.Immutable;
using EditorModule.Messages;
using EditorModule.Messages.Commands;
using Modbus.Application;
using Modbus.Application.Controllers.Base;
using Modbus.Domain.Aggregates;
using Modbus.Domain.Aggregates.Base;

namespace Modbus.Tests.Application;

public class ControllerTests
{
    /// <summary>
    /// Per kind: the parameters BuildComponent emits from the channel defaults ("id=value" in the
    /// emitted order), a setter that puts in a bad value, the message it gets, and a setter back to a
    /// good value (null for the UART kinds, which accept everything).
    /// </summary>
    public static TheoryData<string, string[], Action<object>?, string?, Action<object>?> Kinds => new()
    {
        { "slave", ["4=TRUE", "1=1", "5=0", "2=MODBUS_ORDERS.SWAP_WORDS", "3=0"],
            a => ((ModbusSlave)a).SlaveId = "300", "between 1 and 247", a => ((ModbusSlave)a).SlaveId = "247" },
        { "tcpserver", ["2=24", "1=502", "3=4"],
            a => ((TcpServer)a).MaxConnections = "17", "between 1 and 16", a => ((TcpServer)a).MaxConnections = "16" },
        { "uart", ["1=UART_BODRATES.BODRATE_9600", "4=UART_BITSIZES.BITSIZE_8", "3=UART_STOPBITS.STOPBIT_ONE", "2=UART_PARITIES.PARITY_EVEN"],
            null, null, null },
        { "mastertcp", ["0=TRUE", "2=1000", "4=3", "5=10", "6=FALSE"],
            a => ((ModbusMasterTcp)a).ResponseTimeout = "5", "between 10 and 60000", a => ((ModbusMasterTcp)a).ResponseTimeout = "10" },
        { "masterserial", ["0=TRUE", "2=1000", "3=3", "4=10"],
            a => ((ModbusMasterSerial)a).RetryCount = "11", "between 0 and 10", a => ((ModbusMasterSerial)a).RetryCount = "0" },
        { "tcpdevice", ["0=TRUE", "1=1", "3='192.168.0.10'", "9=TRUE", "6=1000", "4=502", "10=500", "11=3", "7=MODBUS_ORDERS.NATIVE"],
            a => ((TcpSlaveDevice)a).IpAddress = "'192.168.0.300'", "The IP address entered is invalid", a => ((TcpSlaveDevice)a).IpAddress = "'10.0.0.1'" },
        { "serialdevice", ["0=TRUE", "1=1", "9=TRUE", "6=1000", "10=500", "11=3", "7=MODBUS_ORDERS.NATIVE"],
            a => ((TcpSlaveDevice)a).PollPeriod = "0", "between 10 and 60000", a => ((TcpSlaveDevice)a).PollPeriod = "60000" },
        { "uartdevice", ["1=UART_BODRATES.BODRATE_19200", "4=UART_BITSIZES.BITSIZE_7", "3=UART_STOPBITS.STOPBIT_TWO", "2=UART_PARITIES.PARITY_NONE", "5=UART_PROTOCOLS.ASCII"],
            null, null, null },
    };

    [Theory]
    [MemberData(nameof(Kinds))]
    public void Create_build_and_validate(string kind, string[] parameters, Action<object>? bad, string? message, Action<object>? good)
    {
        using var h = new ControllerHarness();
        var controller = h.Controllers[kind];

        var (id, files) = h.Create(kind);

        // The JSON file comes first in the returned list, and the harness's default name is C1.
        Assert.Equal(Path.Combine(h.Folder, "C1.json"), files[0]);
        Assert.All(files, f => Assert.True(File.Exists(f)));
        var built = controller.BuildComponent(id);
        // The comparison follows the order in which BuildComponent emits parameters, not channel
        // id order, and uses the values as emitted; for example, the default True appears as TRUE.
        Assert.Equal(parameters, built.Parameters.Cast<Parameter>().Select(p => $"{p.Id}={p.Value}"));
        Assert.True(controller.ValidateComponent(id));

        // The two UART kinds have no failing setter, so their run ends here.
        if (bad is null)
            return;
        // Find returns the live aggregate, so the setter changes the state that validation and
        // build read.
        var aggregate = controller.Find(id);
        bad(aggregate);
        Assert.False(controller.ValidateComponent(id));
        // Building an invalid component throws instead of returning a result. Exactly one error is
        // expected, and its message holds the kind's range text; for example, SlaveId 300 is
        // checked against 1 to 247.
        var error = Assert.Throws<ValidateComponentException>(() => controller.BuildComponent(id));
        Assert.Contains(message!, Assert.Single(error.ErrorList).ErrorMessage);
        // Most of the good values sit on a range edge (247, 16, 10, 0, 60000), so passing
        // validation also shows that the bounds are inclusive.
        good!(aggregate);
        Assert.True(controller.ValidateComponent(id));
    }

    [Theory]
    [MemberData(nameof(Kinds))]
    public void Open_from_the_saved_files_gives_an_equal_aggregate(string kind, string[] _, Action<object>? __, string? ___, Action<object>? good)
    {
        using var h = new ControllerHarness();
        var (id, files) = h.Create(kind);
        var aggregate = h.Controllers[kind].Find(id);
        // Applies the kind's good value, where one exists, so that the saved state includes an
        // edited property.
        good?.Invoke(aggregate);
        // For the slave, two DWORD tags are added so that tags also go through the save and
        // reopen. The cast exposes TagService.
        if (aggregate is ModbusSlave slave)
            ((DomainControllerTagBase)h.Controllers[kind]).TagService.AddTags(slave, 0, "DWORD", 2, 0);
        // Save must report success before the second harness reads the files.
        Assert.True(h.Controllers[kind].Save(id));

        // Builds new controllers over the same folder, so the aggregate found after Open comes
        // from the files. This harness is not disposed; the first one deletes the folder.
        var other = new ControllerHarness(h.Folder);
        other.Controllers[kind].Open(new OpenComponentFromFileCommand
        {
            Header = new CommandHeader(null!), ComponentUId = id, FileNames = files, TargetComponent = TestTargets.Of(kind)
        });

        var opened = other.Controllers[kind].Find(id);
        Assert.True(opened.CompareWith(aggregate));
        Assert.Equal("C1", opened.InstanceName);
    }

    [Fact]
    public void Rollback_restores_the_saved_values()
    {
        using var h = new ControllerHarness();
        var controller = h.Controllers["slave"];
        var (id, _) = h.Create("slave");
        var loaded = new List<Guid>();
        // The handler is attached after Create, so only the reload triggered by Rollback is
        // recorded, and exactly one event for this id is expected.
        controller.ComponentLoaded += loaded.Add;

        ((ModbusSlave)controller.Find(id)).SlaveId = "5";
        // Saving makes 5 the restore point. The later edit to 9 is unsaved, and Rollback brings 5
        // back.
        Assert.True(controller.Save(id));
        ((ModbusSlave)controller.Find(id)).SlaveId = "9";
        controller.Rollback(id);

        Assert.Equal("5", ((ModbusSlave)controller.Find(id)).SlaveId);
        Assert.Equal([id], loaded);
    }

    [Fact]
    public void Rename_moves_the_saved_state_and_keeps_unsaved_edits()
    {
        using var h = new ControllerHarness();
        var controller = h.Controllers["slave"];
        var (id, oldFiles) = h.Create("slave");
        ((ModbusSlave)controller.Find(id)).SlaveId = "7";

        // isModified is expected to be true here, because SlaveId was edited but not saved.
        var files = controller.Rename(id, "Renamed", out bool isModified);

        Assert.True(isModified);
        // For a slave, Rename returns the JSON file and then the CSV file, both under the new
        // name, and the old files no longer exist.
        Assert.Equal([Path.Combine(h.Folder, "Renamed.json"), Path.Combine(h.Folder, "Renamed.csv")], files.ToArray());
        Assert.All(files, f => Assert.True(File.Exists(f)));
        Assert.All(oldFiles, f => Assert.False(File.Exists(f)));
        Assert.Equal("7", ((ModbusSlave)controller.Find(id)).SlaveId);
        // The saved aggregate still holds the created default of 1, so the rename carries the
        // saved state over without saving the edit.
        Assert.Equal("1", ((ModbusSlave)controller.FindSavedAggregate(id)!).SlaveId);
    }

    [Fact]
    public void Remove_deletes_the_files()
    {
        using var h = new ControllerHarness();
        var controller = h.Controllers["tcpdevice"];
        var (id, files) = h.Create("tcpdevice");
        // RemoveByLink takes the aggregate's Link rather than its id, so the link is read before
        // removal.
        var link = controller.Find(id).Link;

        controller.RemoveByLink(link);

        Assert.Null(controller.Find(id));
        Assert.All(files, f => Assert.False(File.Exists(f)));
    }

    [Theory]
    [InlineData(" ", "cannot be empty")]
    [InlineData("a:b", "prohibited")]
    public void Create_refuses_a_bad_name(string name, string message)
    {
        using var h = new ControllerHarness();

        // A blank name and a name containing a colon each throw ArgumentException, and the check
        // happens before any JSON is written.
        var error = Assert.Throws<ArgumentException>(() => h.Create("slave", name));

        Assert.Contains(message, error.Message);
        Assert.Empty(Directory.GetFiles(h.Folder, "*.json"));
    }

    [Fact]
    public void Create_fails_when_the_default_is_missing_from_the_targets_enum()
    {
        using var h = new ControllerHarness();
        var target = TestTargets.Of("uart");
        // Appends a UART_PARITIES enum that lists only PARITY_NONE. The channel default
        // PARITY_EVEN is then not among its values, so Create throws with a message that names it.
        target = new TargetComponent
        {
            Content = target.Content!.Replace("</Component>",
                "<InternalType TypeName=\"UART_PARITIES\"><Enum Name=\"None\" Value=\"UART_PARITIES.PARITY_NONE\"/></InternalType></Component>")
        };

        var error = Assert.Throws<InvalidOperationException>(() => h.Create("uart", target: target));

        Assert.Contains("PARITY_EVEN", error.Message);
        Assert.Empty(Directory.GetFiles(h.Folder, "*.json"));
    }
}
