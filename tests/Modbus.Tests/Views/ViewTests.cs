/*
 * Opens each kind's document in a headless window, as the host shows it, and drives its view. The
 * tests check that aggregate values and tags appear, that dialogs open as owned windows and their
 * answers take effect, and that mouse and keyboard input works on the tag grid. Open finds the
 * view by renaming the presenter's type and makes the window the desktop's main window, so dialogs
 * find their owner. Settle must run after each step that queues dispatcher work and before
 * asserting.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using EditorModule.Messages;
using EditorModule.Messages.CommandResults;
using EditorModule.Messages.Commands;
using EditorModule.Messages.Commands.Modbus;
using EditorModule.MessageSystem;
using Modbus.Infrastructure.Presentation.ViewModels;
using Modbus.Infrastructure.Presentation.Views;
using Modbus.Infrastructure.Presentation.Views.Dialogs;
using Modbus.Tests.Infrastructure;
using Xunit;

namespace Modbus.Tests.Views;

/// <summary>
/// The views as the host shows them: a document from the kind's factory, the view named after its
/// presenter with the presenter as DataContext, in a window that is the desktop's main window.
/// </summary>
public class ViewTests
{
    /// <summary>
    /// Holds one opened view with its harness; disposing closes the window first, then deletes the
    /// harness's temp folder.
    /// </summary>
    private sealed class Page(ModuleHarness harness, Window window, TabDocument document) : IDisposable
    {
        public ModuleHarness Harness { get; } = harness;
        public Window Window { get; } = window;
        public object Context => document.Context!;
        /// <summary>
        /// Picks the register map of the three tag-bearing view models. Any other context is cast
        /// to SerialSlaveDeviceViewModel, so this only works on slave, tcpdevice and serialdevice
        /// pages.
        /// </summary>
        public RegisterMapViewModel RegisterMap => Context switch
        {
            ModbusSlaveViewModel slave => slave.RegisterMap!,
            TcpSlaveDeviceViewModel tcp => tcp.RegisterMap,
            _ => ((SerialSlaveDeviceViewModel)Context).RegisterMap
        };
        public Control View => (Control)Window.Content!;
        public TreeDataGrid Grid => View.FindControl<TreeDataGrid>("tagGrid")!;
        /// <summary>
        /// Only nodes carrying a Tag count as tag rows.
        /// </summary>
        public IEnumerable<RegisterTreeNode> Tagged => RegisterMap.Nodes.Where(n => n.Tag != null);

        public T Find<T>(Func<T, bool> match) where T : Visual => View.GetVisualDescendants().OfType<T>().First(match);

        public void Dispose()
        {
            Window.Close();
            Harness.Dispose();
        }
    }

    /// <summary>
    /// beforeShow runs after the document exists but before its view is built, so tags added there
    /// are present when the view first binds. A given target skips CreateInTree: the component is
    /// created from it and attached under a new parent of ParentKind. That path needs a device
    /// kind, because ParentKind returns null for the others.
    /// </summary>
    private static async Task<Page> Open(string kind, Action<TabDocument>? beforeShow = null, TargetComponent? target = null)
    {
        var h = new ModuleHarness();
        Guid id;
        if (target is null)
        {
            id = (await h.CreateInTree(kind, "C1")).Id;
        }
        else
        {
            id = Guid.NewGuid();
            var created = (CreateComponentResult)await h.Send(kind, new CreateComponentCommand
            {
                Header = h.Header, ComponentUId = id, ComponentName = "C1", ComponentPath = h.Folder, TargetComponent = target
            });
            var parent = await h.Create(ModuleHarness.ParentKind(kind)!, "M1");
            await h.Send(ModuleHarness.ParentKind(kind)!, new AddChildComponentToParentCommand
            {
                Header = h.Header, ParentComponentUId = parent.Id, ChildComponent = created.Component
            });
        }
        var document = (await h.DocumentFactory(kind).CreateDocument(id))!;
        beforeShow?.Invoke(document);

        // Maps the presenter's full name to its view's, e.g. a namespace ending .Presenters with
        // TcpServerPresenter becomes .Views with TcpServerView, looked up in ModbusSlaveView's
        // assembly.
        var viewName = document.GetType().FullName!.Replace(".Presenters.", ".Views.").Replace("Presenter", "View");
        var view = (Control)Activator.CreateInstance(typeof(ModbusSlaveView).Assembly.GetType(viewName)!)!;
        view.DataContext = document;
        var window = new Window { Content = view, Width = 1400, Height = 900 };
        ((ClassicDesktopStyleApplicationLifetime)Avalonia.Application.Current!.ApplicationLifetime!).MainWindow = window;
        window.Show();
        Settle();
        return new Page(h, window, document);
    }

    /// <summary>Runs what the dispatcher has queued, including the idle-priority steps of the views.</summary>
    private static void Settle()
    {
        // Five rounds of running jobs and a render tick, because work queued during one round,
        // such as the views' idle-priority steps, may only run in the next.
        for (var i = 0; i < 5; i++)
        {
            Dispatcher.UIThread.RunJobs();
            AvaloniaHeadlessPlatform.ForceRenderTimerTick();
        }
    }

    private static void AddTags(TabDocument document, int firstAddress, string dataType, int count)
    {
        switch (document.Context)
        {
            case ModbusSlaveViewModel slave: slave.AddTags(firstAddress, dataType, count); break;
            // The device view models also take a function code; "3 (0x03)" is used for every tag.
            case TcpSlaveDeviceViewModel tcp: tcp.AddTags(firstAddress, dataType, count, "3 (0x03)"); break;
            case SerialSlaveDeviceViewModel serial: serial.AddTags(firstAddress, dataType, count, "3 (0x03)"); break;
        }
    }

    /// <summary>
    /// Pairs each kind with one input property of its view model, whose value must appear in a
    /// TextBox or as a ComboBox selection.
    /// </summary>
    public static TheoryData<string, string> Values => new()
    {
        { "slave", "SlaveIdInput" }, { "tcpserver", "TcpPortInput" }, { "uart", "BaudRateInput" },
        { "mastertcp", "ResponseTimeoutInput" }, { "masterserial", "RetryCountInput" },
        { "tcpdevice", "IpAddressInput" }, { "serialdevice", "PollPeriodInput" }, { "uartdevice", "ParityInput" },
    };

    [AvaloniaTheory, MemberData(nameof(Values))]
    public async Task EachView_OpensWithItsPresenter_AndShowsTheAggregatesValues(string kind, string property)
    {
        using var page = await Open(kind);
        var value = page.Context.GetType().GetProperty(property)!.GetValue(page.Context);

        // The value must be non-empty, so an empty TextBox cannot satisfy the match below.
        Assert.False(string.IsNullOrEmpty(value?.ToString()));
        Assert.Contains(page.View.GetVisualDescendants(), c =>
            c is TextBox box && box.Text == value!.ToString() || c is ComboBox combo && Equals(combo.SelectedItem, value));
    }

    [AvaloniaTheory, InlineData("slave"), InlineData("tcpdevice"), InlineData("serialdevice")]
    public async Task TagViews_ShowTheComponentsTags(string kind)
    {
        using var page = await Open(kind, document => AddTags(document, 0, "DINT", 2));

        Assert.Equal(2, page.Tagged.Count());
        // The data type shows as text or as a combo selection depending on the view. Only visible
        // controls count, and the last tag's address must be visible too.
        Assert.Contains(page.Grid.GetVisualDescendants(), c =>
            c is TextBlock { IsEffectivelyVisible: true, Text: "DINT" } || c is ComboBox { IsEffectivelyVisible: true, SelectedItem: "DINT" });
        Assert.Contains(page.Grid.GetVisualDescendants(), c => c is TextBlock { IsEffectivelyVisible: true } t && t.Text == page.Tagged.Last().DisplayAddress);
    }

    [AvaloniaFact]
    public async Task SlaveAddTagsDialog_AddsRows_AndDeleteRemovesTheSelectedOnes()
    {
        using var page = await Open("slave");

        // Raising Click directly bypasses hit testing; the dialog it opens is then looked up among
        // the main window's owned windows.
        page.View.FindControl<Button>("addTagsButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Settle();
        var dialog = Assert.IsType<AddTagsDialogView>(Assert.Single(page.Window.OwnedWindows));
        var dialogViewModel = (AddTagsDialogViewModel)dialog.DataContext!;
        dialogViewModel.TagCount = "3";
        dialogViewModel.ConfirmCommand.Execute(null);
        Settle();
        Assert.Equal(3, page.Tagged.Count());

        // Row indices are mapped to model indices, since RowSelection selects by model index.
        page.Grid.RowSelection!.Select(page.Grid.Rows!.RowIndexToModelIndex(0));
        page.Grid.RowSelection.Select(page.Grid.Rows!.RowIndexToModelIndex(1));
        page.Grid.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = Key.Delete });
        Settle();
        Assert.Single(page.Tagged);
    }

    [AvaloniaFact]
    public async Task LinkToAMissingDevice_AfterTheImportIsConfirmed_RepliesWithTheError()
    {
        using var page = await Open("tcpdevice");
        var recorder = page.Harness.Recorder;
        // Earlier replies are cleared so the Single below sees only the link's reply.
        recorder.Replies.Clear();

        // Links an unknown slave device id. The import dialog is still expected to appear, and
        // confirming it must reply with a SystemErrorResult wrapping an InvalidOperationException.
        await page.Harness.Adapter("tcpdevice").Handle(new LinkToDeviceCommand
        {
            Header = page.Harness.Header, SlaveDeviceComponentUId = Guid.NewGuid(), ExternalDeviceUId = Guid.NewGuid(), TagMap = "<TagMap/>"
        });
        Settle();
        Assert.IsType<ImportTagsDialogView>(Assert.Single(page.Window.OwnedWindows)).Close(true);
        Settle();

        Assert.IsType<InvalidOperationException>(Assert.IsType<SystemErrorResult>(Assert.Single(recorder.Replies)).Exception);
    }

    [AvaloniaFact]
    public async Task DataTypeChange_OnATagWithActiveBitmasks_AsksFirst()
    {
        using var page = await Open("slave", document => AddTags(document, 0, "WORD", 1));
        var node = page.Tagged.Single();
        // Turns on bit children for the WORD tag and comments the first bit, so the tag has an
        // active bitmask when its type changes.
        await page.RegisterMap.UseBitmask(node);
        node.Children![0].EditableComment = "alarm";
        node.Children[0].CommentChangedCommand.Execute(null);
        Settle();

        // Changing the node's visible data-type combo must raise the question; answering false
        // keeps WORD and the bits.
        page.Find<ComboBox>(c => c.DataContext == node && c.IsEffectivelyVisible).SelectedItem = "DWORD";
        Settle();

        var dialog = Assert.IsType<BitmaskRemoveDialogView>(Assert.Single(page.Window.OwnedWindows));
        dialog.Close(false);
        Settle();
        Assert.Equal("WORD", node.DisplayDataType);
        Assert.NotEmpty(node.Children);
    }

    [AvaloniaFact]
    public async Task ClosingBitsWithAnUnknownVariable_ClearsTheTagsDiagnosticError()
    {
        using var page = await Open("slave", document => AddTags(document, 0, "WORD", 1));
        var node = page.Tagged.Single();
        await page.RegisterMap.UseBitmask(node);
        node.Children![0].EditableVariableRead = "Unknown_Var";
        node.Children[0].OnVariableReadChanged();
        await node.UpdateDiagnostic();
        Settle();
        Assert.True(page.Tagged.Single().Tag!.HasDiagnosticError);

        // UseBitmask on a tag that has bits is expected to close them after the remove dialog; its
        // task is awaited only after the dialog is answered.
        var closing = page.RegisterMap.UseBitmask(node);
        Settle();
        Assert.IsType<BitmaskRemoveDialogView>(Assert.Single(page.Window.OwnedWindows)).Close(true);
        await closing;
        Settle();

        Assert.Empty(node.Children);
        // Closing the bit that held the unknown variable must also clear the diagnostic error it
        // raised on the parent tag.
        Assert.False(page.Tagged.Single().Tag!.HasDiagnosticError);
    }

    [AvaloniaFact]
    public async Task SlaveDevicePlus_AddsOneTagAfterTheLast_AndOpensItsAddressForEditing()
    {
        using var page = await Open("tcpdevice", document => AddTags(document, 10, "DINT", 1));

        // The expected 10 then 12 shows the plus placing the new tag right after the DINT at 10,
        // which spans two registers.
        ClickPlus(page);
        Assert.Equal(["10", "12"], page.Tagged.Select(n => n.Tag!.AddressName));

        // The new tag's address cell is expected to be open for editing with focus, so typed text
        // and Enter change 12 to 20.
        page.Window.KeyTextInput("20");
        page.Window.KeyPress(Key.Enter, RawInputModifiers.None, PhysicalKey.Enter, "");
        Settle();
        Assert.Equal(["10", "20"], page.Tagged.Select(n => n.Tag!.AddressName));
    }

    [AvaloniaFact]
    public async Task SlaveDevicePlus_OnAFullMap_ShowsTheCannotAddDialog()
    {
        var target = ModuleHarness.Target("tcpdevice");
        // Lowers MaxCount in the target content from 65535 to 2, so two WORD tags fill the map and
        // the plus must refuse a third.
        var small = new TargetComponent { Content = target.Content.Replace("MaxCount=\"65535\"", "MaxCount=\"2\""), Children = target.Children };
        using var page = await Open("tcpdevice", document => AddTags(document, 0, "WORD", 2), small);

        ClickPlus(page);

        Assert.IsType<CannotAddTagDialogView>(Assert.Single(page.Window.OwnedWindows));
        Assert.Equal(2, page.Tagged.Count());
    }

    [AvaloniaTheory, InlineData("tcpdevice"), InlineData("serialdevice")]
    public async Task SlaveDeviceDataTypeCombo_StaysOpenOnAClick(string kind)
    {
        using var page = await Open(kind, document => AddTags(document, 0, "WORD", 1));
        var combo = page.Find<ComboBox>(c => c.DataContext is RegisterTreeNode && c.IsEffectivelyVisible);
        // Clicks the combo's centre in window coordinates, so the click goes through hit testing
        // as a user's would.
        var centre = combo.TranslatePoint(new Point(combo.Bounds.Width / 2, combo.Bounds.Height / 2), page.Window)!.Value;

        page.Window.MouseDown(centre, MouseButton.Left);
        page.Window.MouseUp(centre, MouseButton.Left);
        Settle();

        // The dropdown must still be open after the mouse-up, not opened and closed again by the
        // same click.
        Assert.True(combo.IsDropDownOpen);
    }

    private static void ClickPlus(Page page)
    {
        // Takes the first visible addTagIcon and clicks its centre through the window's pointer
        // input, then settles.
        var plus = page.Find<PathIcon>(icon => icon.Name == "addTagIcon" && icon.IsEffectivelyVisible);
        var centre = plus.TranslatePoint(new Point(plus.Bounds.Width / 2, plus.Bounds.Height / 2), page.Window)!.Value;
        page.Window.MouseDown(centre, MouseButton.Left);
        page.Window.MouseUp(centre, MouseButton.Left);
        Settle();
    }
}
