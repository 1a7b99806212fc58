/*
 * Writes a variable list holding the one name Motor_Speed into the folder whose variables.txt the
 * harness's VariableListGateway reads. It then checks that a slave tag's read variable gets a
 * diagnostic tooltip only when its name is not in that list.
 */
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Modbus.Infrastructure.Presentation.ViewModels;
using Xunit;

namespace Modbus.Tests.Infrastructure;

public class LanguageServerTests
{
    /// <summary>A read variable reaches the language server through the slave's tab, which shows its diagnostic.</summary>
    [AvaloniaFact]
    public async Task ReadVariable_UnknownToTheLanguageServer_GetsADiagnostic_AKnownOneNone()
    {
        var folder = Directory.CreateTempSubdirectory("modbus-tests-").FullName;
        File.WriteAllText(Path.Combine(folder, "variables.txt"), "Motor_Speed\n");
        using var h = new ModuleHarness(folder);
        var slave = await h.Create("slave", "S1");
        var viewModel = (ModbusSlaveViewModel)(await h.DocumentFactory("slave").CreateDocument(slave.Id))!.Context!;
        viewModel.AddTags(0, "INT", 1);
        // Runs queued dispatcher work so the added tag is in the register map's nodes before
        // Single picks it.
        Dispatcher.UIThread.RunJobs();
        var node = viewModel.RegisterMap!.Nodes.Single(n => n.Tag != null);

        node.EditableVariableRead = "Unknown_Var";
        // Both the change notification and the awaited UpdateDiagnostic run, so the tooltip is
        // read after the diagnostic has been refreshed.
        node.OnVariableReadChanged();
        await node.UpdateDiagnostic();
        Assert.NotNull(node.VariableReadDiagnosticToolTip);

        node.EditableVariableRead = "Motor_Speed";
        node.OnVariableReadChanged();
        await node.UpdateDiagnostic();
        Assert.Null(node.VariableReadDiagnosticToolTip);
    }
}
