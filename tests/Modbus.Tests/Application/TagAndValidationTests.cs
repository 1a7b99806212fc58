/*
 * Exercises the tag service and the validation service. TagServiceTests work on slave and TCP
 * device components made through ControllerHarness. They check that tags are placed at addresses
 * aligned to their register size, that a device's map holds no more than its target's MaxCount,
 * that a new start address shifts a whole tag set, that a misaligned tag fails validation, and
 * that LinkToDevice turns a device's tag-map XML into tags. ValidationServiceTests build a
 * ValidationService over a repository holding one registered STRING channel, then check IP or host
 * names, subnet masks and tag addresses.
 */
using Xunit;
using EditorModule.Messages;
using Modbus.Application.Controllers.Base;
using Modbus.Application.Services;
using Modbus.Domain.Aggregates;
using Modbus.Domain.Enums;
using Modbus.Domain.ValueObjects;
using TargetParser;

namespace Modbus.Tests.Application;

public class TagServiceTests
{
    [Fact]
    public void AddTags_places_tags_after_the_others_at_aligned_addresses()
    {
        using var h = new ControllerHarness();
        var controller = (DomainControllerTagBase)h.Controllers["slave"];
        var (id, _) = h.Create("slave");
        var slave = (ModbusSlave)controller.Find(id);

        controller.TagService.AddTags(slave, -1, "WORD", 1, 0);
        // The WORD at 0 fills one register. Each DWORD spans two registers, so the two DWORDs are
        // aligned up to 2 and 4 rather than starting at 1.
        var (added, removed) = controller.TagService.AddTags(slave, -1, "DWORD", 2, 0);

        Assert.Equal([2, 4], added!.Select(t => t.AddressInt));
        Assert.Null(removed);
        Assert.Equal([0, 2, 4], slave.GetAllTags().Select(t => t.AddressInt));
    }

    [Fact]
    public void A_device_refuses_more_tags_than_its_map_holds()
    {
        using var h = new ControllerHarness();
        var controller = (DomainControllerTagBase)h.Controllers["tcpdevice"];
        var (id, _) = h.Create("tcpdevice");
        var device = (TcpSlaveDevice)controller.Find(id);

        // Five WORDs need more than the 4 registers that MaxCount gives the tcpdevice target, so
        // nothing is added and added is null rather than a partial list.
        var (added, _) = controller.TagService.AddTags(device, 0, "WORD", 5, 0);

        Assert.Null(added);
        Assert.Empty(device.GetAllTags());
        Assert.Equal(4, controller.TagService.TagConfig.MaxRegisters);
    }

    [Fact]
    public void A_new_start_address_shifts_the_tags_unless_they_would_leave_the_map()
    {
        using var h = new ControllerHarness();
        var controller = (DomainControllerTagBase)h.Controllers["slave"];
        var (id, _) = h.Create("slave");
        var slave = (ModbusSlave)controller.Find(id);
        controller.TagService.AddTags(slave, -1, "DWORD", 2, 0);

        // The two DWORDs sit at 0 and 2. Moving them to start at 65533 would take them out of the
        // map, so that move is refused, while 10 keeps them inside and places them at 10 and 12.
        Assert.False(controller.TagService.CanChangeStartAddress(slave, 0, 65533));
        Assert.True(controller.TagService.CanChangeStartAddress(slave, 0, 10));
        controller.TagService.ApplyNewStartAddress(slave, 0, 10);

        Assert.Equal([10, 12], slave.GetAllTags().Select(t => t.AddressInt));
    }

    [Fact]
    public void A_misaligned_tag_fails_the_address_check_and_the_validation()
    {
        using var h = new ControllerHarness();
        var controller = (DomainControllerTagBase)h.Controllers["slave"];
        var (id, _) = h.Create("slave");
        var slave = (ModbusSlave)controller.Find(id);
        // Address 3 is not a multiple of the DWORD's register size. AddTag on the aggregate skips
        // the service's placement, so the bad address stays in place.
        var tag = new Tag("3", null, null, AccessType.Read, "DWORD", null);
        slave.AddTag(tag);

        Assert.False(controller.TagService.IsTagAddressValid(tag));
        // The misaligned tag is the only fault, so the build fails with a single error.
        var error = Assert.Throws<Modbus.Application.ValidateComponentException>(() => controller.BuildComponent(id));
        Assert.Contains("multiple of register size", Assert.Single(error.ErrorList).ErrorMessage);
    }

    [Fact]
    public void LinkToDevice_imports_the_tag_map()
    {
        using var h = new ControllerHarness();
        var controller = h.Controllers["tcpdevice"];
        // The host's tag types with their functions, DINT before INT.
        var (id, _) = h.Create("tcpdevice", target: new TargetComponent
        {
            Content = TestTargets.Of("tcpdevice").Content,
            Children = new[] { "WORD", "DINT", "INT", "REAL" }.Select(t => new TargetComponent { Content = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Targets", "Tags", t + ".xml")) }).ToList()
        });
        // The handler is attached after Create, so only the update caused by the link is recorded.
        var updated = new List<Guid>();
        controller.ComponentUpdated += updated.Add;
        var external = Guid.NewGuid();

        controller.LinkToDevice(id, external, """
            <TagMap>
              <Parameter Name="Speed" Type="FLOAT" AccessRights="READ_ONLY_ACCESS"><ModbusDesc Addr="0" SizeBytes="4"/></Parameter>
              <Parameter Name="Setpoint" Type="UNSIGNED" AccessRights="READ_WRITE_ACCESS" Optional="true"><ModbusDesc Addr="16#0002" SizeBytes="2"/></Parameter>
              <Parameter Name="Command" Type="SIGNED" AccessRights="WRITE_ONLY_ACCESS"><ModbusDesc Addr="4" SizeBytes="4"/></Parameter>
            </TagMap>
            """);

        // The saved aggregate, not only the live one, carries the imported mode and the external
        // device id.
        var device = (TcpSlaveDevice)controller.FindSavedAggregate(id)!;
        Assert.Equal(TagMapMode.ImportedFromConfigurator, device.TagMapMode);
        Assert.Equal(external, device.ExternalDevice);
        // From the map: Speed, a 4-byte FLOAT, becomes a REAL at 0 with function 3. Setpoint, at
        // hex 16#0002, becomes a WORD at 2 and is disabled because it is optional. The write-only
        // Command becomes an INT at 4 with function 6.
        Assert.Equal(["0 REAL 3 (0x03) Speed True", "2 WORD 3 (0x03) Setpoint False", "4 INT 6 (0x06) Command True"],
            ((TcpSlaveDevice)controller.Find(id)).GetAllTags().Select(t => $"{t.AddressInt} {t.DataType} {t.FunctionCode} {t.Comment} {t.IsEnabled}"));
        Assert.Equal(3, device.GetAllTags().Count);
        Assert.Equal([id], updated);
    }
}

public class ValidationServiceTests
{
    /// <summary>
    /// Registers one STRING channel, id 3 with TypeSize 16, under a new id. The IP test passes
    /// channel 3, and its one case without another visible fault is the long host name, 21
    /// characters inside its quotes.
    /// </summary>
    private static ValidationService Service(out Guid id)
    {
        var targets = new Modbus.DAL.Repositories.TargetRepository();
        id = Guid.NewGuid();
        targets.Register(id, new XmlTargetParser().ParseComponent(
            "<Component><InputOutputConfig><Channel Id=\"3\" Name=\"Ip\" Type=\"STRING\" TypeSize=\"16\"/></InputOutputConfig></Component>"));
        return new ValidationService(targets);
    }

    /// <summary>
    /// Valid inputs are quoted, and both an octet of 256 and a leading hyphen are rejected.
    /// </summary>
    [Theory]
    [InlineData("'192.168.0.10'", true)]
    [InlineData("'plc-1.local'", true)]
    [InlineData("192.168.0.10", false)]
    [InlineData("'192.168.0.256'", false)]
    [InlineData("'-plc'", false)]
    [InlineData("'a-very-long-host-name'", false)]
    public void Ip_address_or_host_name(string input, bool valid)
    {
        var service = Service(out var id);

        Assert.Equal(valid, service.ValidateIpAddress(id, input, 3).IsSuccess);
    }

    [Theory]
    [InlineData("255.255.255.0", true)]
    [InlineData("0.0.0.0", true)]
    [InlineData("255.0.255.0", false)]
    [InlineData("255.255.253.0", false)]
    [InlineData("255.255.255", false)]
    public void Subnet_mask(string input, bool valid)
    {
        Assert.Equal(valid, Service(out var id).ValidateSubnetMask(id, input, null, "Mask").IsSuccess);
    }

    /// <summary>
    /// The bounds are 100 to 1000. Hex can be written with 0x or 16#, so 0x64 and 16#64 are both
    /// 100, while 16#FFFF is 65535 and out of range, and a bare 0x has no digits.
    /// </summary>
    [Theory]
    [InlineData("100", true)]
    [InlineData("0x64", true)]
    [InlineData("16#64", true)]
    [InlineData("0x", false)]
    [InlineData("99", false)]
    [InlineData("16#FFFF", false)]
    public void Tag_address_in_decimal_or_hex(string input, bool valid)
    {
        Assert.Equal(valid, Service(out _).ValidateTagAddress(input, 100, 1000, "Address").IsSuccess);
    }
}
