/*
 * Drives the module through its adapters as the host would: creates a slave, a TCP master and a
 * TCP device, and attaches the device to the master. It then adds three INT tags to the slave,
 * saves and builds it, and removes the master. The build must carry the slave's name, its
 * parameters and one child per tag. Removing the master must also remove its device from the
 * device controller.
 */
using EditorModule.Messages.CommandResults;
using EditorModule.Messages.Commands;
using EditorModule.MessageSystem;
using Modbus.Application.Controllers;
using Modbus.Domain.Aggregates;
using Xunit;

namespace Modbus.Tests.Infrastructure;

public class ModuleStartTests
{
    /// <summary>The module driven as the host drives it, through the adapters ModuleStart hands out.</summary>
    [Fact]
    public async Task Module_BuildsASlaveWithItsTags_AndRemovesAMasterWithItsDevice()
    {
        using var h = new ModuleHarness();
        var slave = await h.Create("slave", "Slave1");
        var master = await h.Create("mastertcp", "Master1");
        var device = await h.Create("tcpdevice", "Device1");
        Assert.Same(SuccessfulResult.Instance, await h.Send("mastertcp", new AddChildComponentToParentCommand
        {
            Header = h.Header, ParentComponentUId = master.Id, ChildComponent = device.Result.Component
        }));

        var slaveController = h.Controller<ModbusSlaveController>();
        // Tags are added through the controller's TagService directly: three of type INT from
        // address 0, with the last argument passed as 0.
        slaveController.TagService.AddTags((ModbusSlave)slaveController.Find(slave.Id), 0, "INT", 3, 0);
        Assert.Same(SuccessfulResult.Instance, await h.Send("slave", new SaveComponentCommand { Header = h.Header, ComponentUId = slave.Id }));
        var built = Assert.IsType<BuildComponentResult>(
            await h.Send("slave", new BuildComponentCommand { Header = h.Header, ComponentUId = slave.Id })).BuildedComponent;

        Assert.Equal("Slave1", built.Name);
        Assert.NotEmpty(built.Parameters);
        // Three tags were added, so there are three built children, each with target id
        // modbus_tag_int.
        Assert.Equal(3, built.Children.Length);
        Assert.All(built.Children, tag => Assert.Equal("modbus_tag_int", tag.TargetComponentId));

        Assert.Same(SuccessfulResult.Instance, await h.Send("mastertcp", new RemoveComponentCommand { Header = h.Header, ComponentUId = master.Id }));
        // Only the master's id was sent, so a null Find shows the device was removed along with
        // its parent.
        Assert.Null(h.Controller<TcpSlaveDeviceController>().Find(device.Id));
    }
}
