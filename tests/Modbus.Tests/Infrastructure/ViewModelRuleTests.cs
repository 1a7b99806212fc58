/*
 * Opens a tab's view model through the kind's document factory and checks its validation rules. An
 * out-of-range master response timeout, a non-contiguous TCP subnet mask and a parity outside the
 * UART choice list each set HasErrors and an ErrorToolTip, and a valid value clears them. The UART
 * choice lists and defaults are checked against the shipped target description.
 */
using Xunit;
using Avalonia.Headless.XUnit;
using Modbus.Infrastructure.Presentation.Controls;
using Modbus.Infrastructure.Presentation.ViewModels;

namespace Modbus.Tests.Infrastructure;

/// <summary>View-model rules the editor tabs rest on, through the tabs the document factories open.</summary>
public class ViewModelRuleTests
{
    /// <summary>
    /// Creates the component in its tree, opens its document and returns the document's Context as
    /// the expected view-model type; a different type fails the test.
    /// </summary>
    private static async Task<T> Open<T>(ModuleHarness h, string kind)
    {
        var (id, _) = await h.CreateInTree(kind, "C1");
        var document = await h.DocumentFactory(kind).CreateDocument(id);
        return Assert.IsType<T>(document!.Context);
    }

    [AvaloniaFact]
    public async Task MasterResponseTimeoutOutOfRange_GivesItsErrorTooltipAndHasErrors()
    {
        using var h = new ModuleHarness();
        var vm = await Open<ModbusMasterTcpViewModel>(h, "mastertcp");
        var changed = new List<string?>();
        // Records raised property names, so the test checks that the error tooltip change is
        // announced to bindings, not just stored.
        vm.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        Assert.False(vm.HasErrors);
        Assert.Null(vm.ResponseTimeoutErrorTooltip);

        // 5 is expected to fall outside the timeout range and 1000 inside it; the commit command,
        // not the input setter, applies the value.
        vm.ResponseTimeoutInput = "5";
        vm.CommitResponseTimeoutCommand.Execute(null);

        Assert.True(vm.HasErrors);
        Assert.Contains(nameof(vm.ResponseTimeoutErrorTooltip), changed);
        Assert.False(string.IsNullOrEmpty(Assert.IsType<ErrorToolTip>(vm.ResponseTimeoutErrorTooltip).Title));

        vm.ResponseTimeoutInput = "1000";
        vm.CommitResponseTimeoutCommand.Execute(null);
        Assert.False(vm.HasErrors);
        Assert.Null(vm.ResponseTimeoutErrorTooltip);
    }

    [AvaloniaFact]
    public async Task TcpServerSubnetMask_IsShownDotted_AndANonContiguousMaskIsAnError()
    {
        using var h = new ModuleHarness();
        var vm = await Open<TcpServerViewModel>(h, "tcpserver");

        // The target's default is the prefix length 24.
        Assert.Equal("255.255.255.0", vm.SubnetMaskInput);
        Assert.False(vm.HasErrors);

        vm.SubnetMaskInput = "255.0.255.0";
        vm.CommitSubnetMaskCommand.Execute(null);
        Assert.True(vm.HasErrors);
        Assert.IsType<ErrorToolTip>(vm.SubnetMaskErrorTooltip);

        vm.SubnetMaskInput = "255.255.0.0";
        vm.CommitSubnetMaskCommand.Execute(null);
        Assert.False(vm.HasErrors);
        Assert.Null(vm.SubnetMaskErrorTooltip);
    }

    [AvaloniaFact]
    public async Task UartChoiceLists_ComeFromTheTargetsInternalTypes()
    {
        using var h = new ModuleHarness();
        var vm = await Open<UartViewModel>(h, "uart");

        // These lists are expected to come from the internal types in Targets/uart.xml, which the
        // harness loads as the target.
        Assert.Equal(["None", "Odd", "Even"], vm.Parities);
        Assert.Equal(["1", "1.5", "2"], vm.StopBits);
        Assert.Equal("300", vm.BaudRates[0]);
        Assert.Equal("921600", vm.BaudRates[^1]);
        Assert.Equal("9600", vm.BaudRateInput);
        Assert.False(vm.HasErrors);

        var changed = new List<string?>();
        vm.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        // Unlike the committed inputs, parity is checked on set with no commit command; Mark is
        // not among None, Odd and Even.
        vm.ParityInput = "Mark";
        Assert.True(vm.HasErrors);
        Assert.Contains(nameof(vm.ParityErrorTooltip), changed);
        Assert.IsType<ErrorToolTip>(vm.ParityErrorTooltip);
    }
}
