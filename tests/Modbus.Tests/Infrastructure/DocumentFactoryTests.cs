/*
 * Checks, through ModuleHarness, that each kind's document factory opens the presenter of that
 * kind, titled with the component's name, and returns null for an id it does not know. Two more
 * tests follow a document's title and modified state. A committed edit marks the title with an
 * asterisk, and a save through the adapter removes it. Linking a device to tag-map data leaves its
 * tab unmodified.
 */
using EditorModule.Messages.Commands;
using Modbus.Application.Controllers;
using Modbus.Infrastructure.Presentation.Presenters;
using Modbus.Infrastructure.Presentation.ViewModels;
using Xunit;

namespace Modbus.Tests.Infrastructure;

/// <summary>The document factories as ModuleStart joins them: one tab per component kind.</summary>
public class DocumentFactoryTests
{
    /// <summary>
    /// Pairs each host kind name with the presenter type its factory must return. The names are
    /// those of ModuleHarness.Kinds, so DocumentFactory(kind) picks the matching factory.
    /// </summary>
    public static TheoryData<string, Type> Presenters => new()
    {
        { "slave", typeof(ModbusSlavePresenter) },
        { "tcpserver", typeof(TcpServerPresenter) },
        { "uart", typeof(UartPresenter) },
        { "mastertcp", typeof(ModbusMasterTcpPresenter) },
        { "masterserial", typeof(ModbusMasterSerialPresenter) },
        { "tcpdevice", typeof(TcpSlaveDevicePresenter) },
        { "serialdevice", typeof(SerialSlaveDevicePresenter) },
        { "uartdevice", typeof(UartDevicePresenter) },
    };

    [Theory, MemberData(nameof(Presenters))]
    public async Task EachFactory_OpensThePresenterOfItsKind_AndNothingForAnUnknownId(string kind, Type presenter)
    {
        using var h = new ModuleHarness();
        // CreateInTree also creates and attaches a master for the device kinds, so device
        // presenters open with a parent in place.
        var (id, _) = await h.CreateInTree(kind, "C1");
        var factory = h.DocumentFactory(kind);

        var document = await factory.CreateDocument(id);

        Assert.IsType(presenter, document);
        Assert.Equal(factory.DocumentUrn, document!.DocumentUrn);
        Assert.Equal("C1", document.Title);
        // A fresh Guid names no created component, so the factory is expected to return null
        // rather than throw.
        Assert.Null(await factory.CreateDocument(Guid.NewGuid()));
    }

    [Fact]
    public async Task PresenterTitle_GetsItsAsteriskWhenModified_AndLosesItOnSave()
    {
        using var h = new ModuleHarness();
        var (id, _) = await h.Create("tcpserver", "Srv");
        var document = (await h.DocumentFactory("tcpserver").CreateDocument(id))!;
        var viewModel = (TcpServerViewModel)document.Context!;

        // Setting the input alone is not the edit; the commit command is what the test expects to
        // reach the aggregate and mark the document modified.
        viewModel.TcpPortInput = "1502";
        viewModel.CommitTcpPortCommand.Execute(null);
        Assert.Equal("Srv*", document.Title);

        // The save is sent as a host command through the adapter, not through the presenter, so
        // the title must follow the module's saved state.
        await h.Send("tcpserver", new SaveComponentCommand { Header = h.Header, ComponentUId = id });
        Assert.Equal("Srv", document.Title);
    }

    [Fact]
    public async Task LinkedDeviceTab_IsNotModified_AfterTheImportItSaved()
    {
        using var h = new ModuleHarness();
        var (id, _) = await h.CreateInTree("tcpdevice", "Dev");
        var document = (await h.DocumentFactory("tcpdevice").CreateDocument(id))!;

        // Links to a random external device id with a one-parameter tag map: a read-only FLOAT at
        // address 0, 4 bytes long. The assertions expect the import's own save to leave the tab
        // clean.
        h.Controller<TcpSlaveDeviceController>().LinkToDevice(id, Guid.NewGuid(),
            "<TagMap><Parameter Name=\"Speed\" Type=\"FLOAT\" AccessRights=\"READ_ONLY_ACCESS\"><ModbusDesc Addr=\"0\" SizeBytes=\"4\"/></Parameter></TagMap>");

        Assert.False(document.IsModified());
        Assert.Equal("Dev", document.Title);
    }
}
