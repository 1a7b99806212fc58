/*
 * Sends project-tree commands through the message adapters as ModuleStart joins them.
 * ModuleHarness creates components, sends commands by kind and records events. One theory takes
 * every kind through create, save, build, reopening in a second module over the same folder, and
 * removal. The facts cover rename, rollback, the verify events, the links between a TCP master and
 * its devices, and a failing command that comes back as a SystemErrorResult.
 */
using EditorModule.Messages.CommandResults;
using EditorModule.Messages.Commands;
using EditorModule.Messages.Events;
using EditorModule.MessageSystem;
using Modbus.Application.Controllers;
using Modbus.Domain.Aggregates;
using Xunit;

namespace Modbus.Tests.Infrastructure;

/// <summary>The project-tree commands, sent through each message adapter as ModuleStart joins it.</summary>
public class AdapterTests
{
    public static TheoryData<string> Kinds => new(ModuleHarness.Kinds);

    [Theory, MemberData(nameof(Kinds))]
    public async Task EachKind_IsCreatedSavedBuiltOpenedAndRemoved(string kind)
    {
        using var h = new ModuleHarness();
        var (id, created) = await h.CreateInTree(kind, "C1");
        Assert.Equal(id, created.Component.UniqueId);
        Assert.NotEmpty(created.FileNames);

        // A successful save answers with the shared SuccessfulResult instance, which is checked by
        // reference.
        Assert.Same(SuccessfulResult.Instance, await h.Send(kind, new SaveComponentCommand { Header = h.Header, ComponentUId = id }));
        var built = Assert.IsType<BuildComponentResult>(await h.Send(kind, new BuildComponentCommand { Header = h.Header, ComponentUId = id }));
        Assert.Equal("C1", built.BuildedComponent.Name);
        Assert.NotEmpty(built.BuildedComponent.Parameters);

        // The module started again over the same folder opens what was saved.
        var again = new ModuleHarness(h.Folder);
        // The parent is read from the first module. For a kind that has a parent kind, the
        // parent's files are opened in the second module before the child's.
        var parent = h.Module.Controllers[Array.IndexOf(ModuleHarness.Kinds, kind)].Find(id).ParentComponentUId;
        if (ModuleHarness.ParentKind(kind) is { } parentKind)
        {
            // Every controller is asked for the link, and the first non-null hit is taken as the
            // parent; First throws if no controller has it.
            var master = h.Module.Controllers.Select(c => c.FindByLink(parent!.Value)).First(a => a != null);
            await again.Send(parentKind, new OpenComponentFromFileCommand
            {
                Header = again.Header, ComponentUId = master.ComponentUId, FileNames = master.GetFilePath(), TargetComponent = ModuleHarness.Target(parentKind)
            });
        }
        var opened = Assert.IsType<OpenComponentFromFileResult>(await again.Send(kind, new OpenComponentFromFileCommand
        {
            Header = again.Header, ComponentUId = id, FileNames = created.FileNames, TargetComponent = ModuleHarness.Target(kind)
        }));
        // The opened component must have the same runtime type as the one that was created.
        Assert.IsType(created.Component.GetType(), opened.Component);
        Assert.Equal("C1", again.Module.Controllers[Array.IndexOf(ModuleHarness.Kinds, kind)].Find(id).InstanceName);

        // Removal goes through the first module, whose controller then no longer finds the
        // aggregate.
        Assert.Same(SuccessfulResult.Instance, await h.Send(kind, new RemoveComponentCommand { Header = h.Header, ComponentUId = id }));
        Assert.Null(h.Module.Controllers[Array.IndexOf(ModuleHarness.Kinds, kind)].Find(id));
    }

    [Fact]
    public async Task Rename_RenamesComponentAndItsFiles()
    {
        using var h = new ModuleHarness();
        var (id, _) = await h.Create("slave", "S1");

        // The result carries the new name and file names that contain it, and the aggregate's
        // InstanceName follows the rename.
        var renamed = Assert.IsType<RenameComponentResult>(await h.Send("slave", new RenameComponentCommand { Header = h.Header, ComponentUId = id, NewName = "S2" }));

        Assert.Equal("S2", renamed.NewName);
        Assert.All(renamed.FileNames, f => Assert.Contains("S2", Path.GetFileName(f)));
        Assert.Equal("S2", h.Controller<ModbusSlaveController>().Find(id).InstanceName);
    }

    [Fact]
    public async Task Rollback_RestoresSavedState_AndReportsTheComponentValid()
    {
        using var h = new ModuleHarness();
        var (id, _) = await h.Create("tcpserver", "Srv");
        ((TcpServer)h.Controller<TcpServerController>().Find(id)).TcpPort = "0";

        // The port was set to 0 but not saved, so rollback restores the 502 written at creation.
        // The component then counts as valid again, which shows as a ComponentErrorFixedEvent for
        // its id.
        var result = Assert.IsType<RollbackComponentChangesResult>(await h.Send("tcpserver", new RollbackComponentChangesCommand { Header = h.Header, ComponentUId = id }));

        Assert.Equal(id, result.Component.UniqueId);
        Assert.Equal("502", ((TcpServer)h.Controller<TcpServerController>().Find(id)).TcpPort);
        Assert.Contains(h.Recorder.Events, e => e is ComponentErrorFixedEvent f && f.ComponentUId == id);
    }

    [Fact]
    public async Task Verify_OfAnInvalidComponent_SendsTheErrorEvent_AndOnceValidTheFixedEvent()
    {
        using var h = new ModuleHarness();
        var (id, _) = await h.Create("mastertcp", "M1");
        var master = (ModbusMasterTcp)h.Controller<ModbusMasterTcpController>().Find(id);
        // The original timeout is kept so the component can be repaired after the failing check.
        var timeout = master.ResponseTimeout;
        // 1 lies below the 10 to 60000 range in the mastertcp target.
        master.ResponseTimeout = "1";

        // Verify succeeds as a command even for an invalid component. The error goes out as an
        // event that carries the sending adapter's plugin urn.
        Assert.Same(SuccessfulResult.Instance, await h.Send("mastertcp", new VerifyComponentCommand { Header = h.Header, ComponentUId = id }));

        Assert.Contains(h.Recorder.Events, e => e is ComponentErrorDetectedEvent d && d.ComponentUId == id
                                                && d.SenderPluginUrn == h.Adapter("mastertcp").PluginUrn);

        master.ResponseTimeout = timeout;
        await h.Send("mastertcp", new VerifyComponentCommand { Header = h.Header, ComponentUId = id });
        // Restoring the value and verifying again makes the fixed event the last one recorded.
        Assert.IsType<ComponentErrorFixedEvent>(h.Recorder.Events.Last());
    }

    [Fact]
    public async Task AddChild_ListsTheDeviceInItsMaster_AndRenameAndRemoveKeepTreeAndListInStep()
    {
        using var h = new ModuleHarness();
        var master = await h.Create("mastertcp", "M1");
        var first = await h.Create("tcpdevice", "D1");
        var second = await h.Create("tcpdevice", "D2");
        foreach (var device in new[] { first, second })
        {
            // Each device added to the master is listed by the device's Link, in the order added,
            // and the device's parent is set to the master's Link.
            Assert.Same(SuccessfulResult.Instance, await h.Send("mastertcp", new AddChildComponentToParentCommand
            {
                Header = h.Header, ParentComponentUId = master.Id, ChildComponent = device.Result.Component
            }));
        }
        var masterTcp = (ModbusMasterTcp)h.Controller<ModbusMasterTcpController>().Find(master.Id);
        var devices = h.Controller<TcpSlaveDeviceController>();
        Assert.Equal([devices.Find(first.Id).Link, devices.Find(second.Id).Link], masterTcp.Devices.Select(d => d.Id));
        Assert.Equal(masterTcp.Link, devices.Find(first.Id).ParentComponentUId);

        // Renaming a device updates its name in the master's list, while its Link and its child id
        // entry stay the same.
        await h.Send("tcpdevice", new RenameComponentCommand { Header = h.Header, ComponentUId = first.Id, NewName = "D1b" });
        Assert.Equal("D1b", masterTcp.Devices[0].Name);
        Assert.Equal(devices.Find(first.Id).Link, masterTcp.Devices[0].Id);
        Assert.Contains(devices.Find(first.Id).Link, masterTcp.ChildComponentUIdList);

        // Removing the second device drops it from both the device list and the child id list.
        await h.Send("tcpdevice", new RemoveComponentCommand { Header = h.Header, ComponentUId = second.Id });
        Assert.Equal(devices.Find(first.Id).Link, Assert.Single(masterTcp.Devices).Id);
        Assert.Single(masterTcp.ChildComponentUIdList);

        // Removing the master also removes its remaining device.
        await h.Send("mastertcp", new RemoveComponentCommand { Header = h.Header, ComponentUId = master.Id });
        Assert.Null(devices.Find(first.Id));
    }

    [Fact]
    public async Task Command_ThatFails_ComesBackAsSystemError()
    {
        using var h = new ModuleHarness();

        // Renaming an id that no controller holds fails inside the controller. The adapter returns
        // the InvalidOperationException wrapped in a SystemErrorResult instead of throwing it.
        var reply = await h.Send("uart", new RenameComponentCommand { Header = h.Header, ComponentUId = Guid.NewGuid(), NewName = "U" });

        Assert.IsType<InvalidOperationException>(Assert.IsType<SystemErrorResult>(reply).Exception);
    }
}
