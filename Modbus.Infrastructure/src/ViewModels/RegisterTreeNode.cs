/*
 * Drives one row of a register tree. A row is either a top-level row that wraps a Tag (or an empty
 * slot with no tag), or a bit child whose Parent is set and whose data lives in the parent Tag's
 * Bitmasks at BitIndex. User edits to address, variables, comment, function code and data type are
 * not written into the Tag; they are raised as events carrying TagFieldChangedEventArgs for
 * subscribers to apply. Variable text is pushed to the language server by a per-field parameter
 * id, and completions and pulled diagnostics come back asynchronously, with version counters that
 * drop outdated replies. Most display properties are computed getters, so the Refresh methods
 * re-raise their change notifications whenever the tag, mode or children change.
 */
namespace Modbus.Infrastructure.Presentation.ViewModels;

using System.Collections.Immutable;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Modbus.Domain.Enums;
using Modbus.Domain.ValueObjects;
using Galtenix.Themes.Controls.CompletionBox;
using Modbus.Infrastructure.Presentation.Events;
using Modbus.Infrastructure.Presentation.ViewModels.Base;
using Modbus.Infrastructure.Presentation.Enums;
using Modbus.Infrastructure.Presentation.Extensions;
using Modbus.Infrastructure.Properties;
using Modbus.Application;
using Modbus.Application.Properties;
using Modbus.Application.Services.Interfaces;
using Modbus.Application.Services.Interfaces.Tags;
using Modbus.Application.Services.Tags;
using Avalonia.Media;
using Avalonia.Threading;
using LanguageServerGateway.Contract;
using EditorModule.MessageSystem;
using Avalonia.Layout;

internal partial class RegisterTreeNode : BaseViewModel {
    
    /// <summary>
    /// Supplies the tag configuration (available functions and data types, default function,
    /// bitmask templates), the service type, and address validation for the wrapped tag.
    /// </summary>
    private readonly ITagService _tagService;

    /// <summary>
    /// Keeps the address format last typed for each tag, keyed by TagGuid and
    /// SessionConstants.EditedTagFormat; EditableAddress reads it and OnAddressChanged writes it.
    /// </summary>
    private readonly ISessionStorageService _sessionStorageService;

    /// <summary>
    /// Receives text changes and tag registration updates, and answers completion and diagnostic
    /// pulls, all addressed by the Guid that GetLspParameterId resolves.
    /// </summary>
    private readonly ILanguageServerService _languageServerService;

    /// <summary>
    /// Shared by every row for variable cells whose most severe diagnostic is an error; it has the
    /// same color that AddressCellValidColor builds on each read for an invalid address.
    /// </summary>
    private static readonly IBrush DiagnosticErrorBrush = new SolidColorBrush(Color.FromRgb(65, 12, 28));

    /// <summary>
    /// Shared brush for variable cells whose most severe diagnostic is a warning.
    /// </summary>
    private static readonly IBrush DiagnosticWarningBrush = new SolidColorBrush(Color.FromRgb(58, 46, 4));

    /// <summary>
    /// Diagnostics of the read-variable cell, always stored sorted by SetDiagnostics so index 0 is
    /// the most severe; it starts empty rather than default so Any and indexing work before the
    /// first pull.
    /// </summary>
    private ImmutableArray<Diagnostic> _variableReadDiagnostics = ImmutableArray<Diagnostic>.Empty;

    /// <summary>
    /// Write-variable counterpart of the read diagnostics, kept in the same sorted order.
    /// </summary>
    private ImmutableArray<Diagnostic> _variableWriteDiagnostics = ImmutableArray<Diagnostic>.Empty;

    /// <summary>
    /// Raised before each read pull and compared after the reply; e.g. pulls 1 and 2 start, 2
    /// answers first and is applied, 1 answers later and is dropped because 1 no longer equals 2.
    /// </summary>
    private int _variableReadDiagnosticRequestVersion;

    /// <summary>
    /// Write-variable counterpart of the read request version.
    /// </summary>
    private int _variableWriteDiagnosticRequestVersion;

    /// <summary>
    /// Raised for every completion request so a reply is shown only if no newer request started
    /// while it was in flight.
    /// </summary>
    private int _completionRequestVersion;

    /// <summary>
    /// Token source of the completion request in flight; each new request cancels and disposes it
    /// through CancelCompletionRequest before replacing it.
    /// </summary>
    private CancellationTokenSource? _completionCancellationTokenSource;

    /// <summary>
    /// Wait in milliseconds between sending the text and asking for completions; a keystroke within
    /// this window cancels the wait, so only the last one queries the server.
    /// </summary>
    private const int CompletionRequestDebounceMs = 120;

    /// <summary>
    /// Null both for empty rows and for bit children, which are created without a Tag and read
    /// everything through Parent.
    /// </summary>
    private Tag? _tag;

    /// <summary>
    /// Created on first read of VariableCompletions and refilled in place, so bindings keep the
    /// same collection instance.
    /// </summary>
    private ObservableRangeCollection<CompletionItemData>? _variableCompletions;

    /// <summary>
    /// Options for the function cell, rebuilt from the tag configuration for the current data type
    /// by RefreshFunctionValues.
    /// </summary>
    private ObservableRangeCollection<FunctionDropDownItem>? _functionValues;

    /// <summary>
    /// Cached item from FunctionValues that matches DisplayFunctionCode; written directly by
    /// UpdateSelectedFunctionCache so it does not go through the setter and raise FunctionChanged.
    /// </summary>
    private FunctionDropDownItem? _selectedFunction;

    /// <summary>
    /// Options for the data type cell, filled from the tag configuration only while a Tag is
    /// present.
    /// </summary>
    private ObservableRangeCollection<string>? _dataTypeValues;

    /// <summary>
    /// Backing for HandleDataTypeSelectionAsync; stays null until first read, when it defaults to
    /// OnDataTypeSelectionAsync.
    /// </summary>
    private Func<string, Task<string?>>? _handleDataTypeSelectionAsync;

    /// <summary>
    /// Child <see cref="RegisterTreeNode"/> objects of this instance. 
    /// </summary>
    private ObservableRangeCollection<RegisterTreeNode>? _children;

    /// <summary>
    /// Number of registers that a single <see cref="Domain.ValueObjects.Tag"/> uses.
    /// </summary>
    private int _registerSize;

    /// <summary>
    /// Written directly by the Tag setter when loading, bypassing IsExpanded, so restoring the
    /// saved state raises no BitmaskExpandedChanged.
    /// </summary>
    private bool _isExpanded;

    /// <summary>
    /// Fixed schema mode editing is disallowed.
    /// </summary>
    private bool _isImportedFromConfiguratorMode;

    /// <summary>
    /// Address text cache; the AddressInt setter nulls it so the getter rebuilds decimal text from
    /// the number.
    /// </summary>
    private string _addressName = string.Empty;

    /// <summary>
    /// Parsed address, or -1 when AddressName text fails to parse, which makes IsAddressValid
    /// false.
    /// </summary>
    private int _addressInt;

    /// <summary>
    /// Address text of a bit child, copied from Bitmask.Address; DisplayAddress and EditableAddress
    /// return it unformatted.
    /// </summary>
    public string BitAddress { get; set; } = string.Empty;

    /// <summary>
    /// Only stores the services; Tag, Parent and BitIndex are assigned afterwards through
    /// properties, and CreateBitChildren passes the same services on to every child.
    /// </summary>
    public RegisterTreeNode(
        IErrorChannel errorChannel, 
        ITagService tagService,
        ISessionStorageService sessionStorageService,
        ILanguageServerService languageServerService) 
        : base(errorChannel) 
    {
        _tagService = tagService;
        _sessionStorageService = sessionStorageService;
        _languageServerService = languageServerService;
    }

    /// <summary>
    /// Represet a single tag instance.
    /// </summary>
    public Tag? Tag {
        get => _tag;
        set {
            // SetProperty returns false for the same reference, so reassigning the current tag
            // keeps pending edits and skips the refresh.
            if (SetProperty(ref _tag, value)) {
                // Seeding the editable copies through their setters stores the tag's values in the
                // override fields, where they stay until an edit or CancelEdit replaces them.
                EditableVariableRead = value?.VariableRead;
                EditableVariableWrite = value?.VariableWrite;
                EditableComment = value?.Comment;
                if (value != null) {
                    // Restores the expansion flag saved on the tag without treating it as a user
                    // change.
                    _isExpanded = value.BitmaskExpanded;
                } else {
                    // Clearing both lists resets cell colors and tooltips; NotifyDiagnosticStatus
                    // then returns early for a top row, since neither Tag nor Parent is set.
                    SetDiagnostics(TagUpdateType.VariableRead, ImmutableArray<Diagnostic>.Empty);
                    SetDiagnostics(TagUpdateType.VariableWrite, ImmutableArray<Diagnostic>.Empty);
                }
                // Re-reads AddressName from the new tag and re-raises every derived property.
                RefreshNode();
            }
        }
    }

    /// <summary>
    /// Generates UpdateCompletionCommand; the parameter must be a ValueTuple of (update type boxed
    /// as object, cell text, caret position), and any other shape is ignored.
    /// </summary>
    [RelayCommand]
    public void UpdateCompletion(object parameter) {
        // An empty top-level row has no language server ids, so there is nothing to complete.
        if (Tag == null && !IsBitElement) {
            return;
        }

        if (parameter is not ValueTuple<object, string, uint> completionRequest || completionRequest.Item1 is not TagUpdateType updateType) {
            return;
        }

        var (_, text, position) = completionRequest;

        // Cancelling the previous request first means only the latest keystroke survives the
        // debounce delay.
        CancelCompletionRequest();

        var cancellationTokenSource = new CancellationTokenSource();
        _completionCancellationTokenSource = cancellationTokenSource;
        // The version is captured before the async work starts so LoadCompletionsAsync can tell
        // whether a newer request began meanwhile.
        var requestVersion = ++_completionRequestVersion;
        // Not awaited; LoadCompletionsAsync catches its own exceptions, so failures never reach
        // the command.
        _ = LoadCompletionsAsync(updateType, text, position, requestVersion, cancellationTokenSource.Token);
    }

    /// <summary>
    /// Sends the current text first so the server completes against it, waits the debounce,
    /// fetches, then checks cancellation and version before replacing the list on the UI thread.
    /// The text update itself is not cancellable; only the delay and the checks after the fetch
    /// are. Any exception, cancellation included, is swallowed and leaves the previous completion
    /// list in place.
    /// </summary>
    private async Task LoadCompletionsAsync(
        TagUpdateType updateType,
        string text,
        uint position,
        int requestVersion,
        CancellationToken cancellationToken) {
        try {
            await UpdateTextInLanguageServer(updateType, text);
            await Task.Delay(CompletionRequestDebounceMs, cancellationToken);

            var completions = await GetCompletionsAsync(updateType, position, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            // Second guard beside the token: a reply that belongs to an older version is discarded
            // even if its token was never cancelled.
            if (requestVersion != _completionRequestVersion) {
                return;
            }

            // Posting makes the change to the bound collection run on the UI thread, and
            // ReplaceRange swaps all items at once.
            Dispatcher.UIThread.Post(() => {
                VariableCompletions.ReplaceRange(completions);
            });
        } catch (OperationCanceledException) {
        } catch (Exception) {
        }
    }

    /// <summary>
    /// Returns an empty list when the field has no language server id, which clears the completion
    /// box once LoadCompletionsAsync applies it.
    /// </summary>
    private async Task<List<CompletionItemData>> GetCompletionsAsync(
        TagUpdateType updateType,
        uint position,
        CancellationToken cancellationToken) {
        var lspParameterId = GetLspParameterId(updateType);
        if (lspParameterId == Guid.Empty) {
            return new List<CompletionItemData>();
        }

        var completionItems = await _languageServerService.GetCompletion(lspParameterId, position);
        // The service call takes no token, so cancellation is only observed after it returns.
        cancellationToken.ThrowIfCancellationRequested();

        return completionItems
            .Select(MapCompletionItem)
            .ToList();
    }

    /// <summary>
    /// Null-conditional calls make the first request, when no source exists yet, a no-op.
    /// </summary>
    private void CancelCompletionRequest() {
        _completionCancellationTokenSource?.Cancel();
        _completionCancellationTokenSource?.Dispose();
        _completionCancellationTokenSource = null;
    }

    /// <summary>
    /// Fields without a language server id are skipped, so empty rows and bit rows with a missing
    /// bitmask send nothing.
    /// </summary>
    private async Task UpdateTextInLanguageServer(TagUpdateType updateType, string text) {
        var lspParameterId = GetLspParameterId(updateType);
        if (lspParameterId != Guid.Empty) {
            await _languageServerService.TextChanged(lspParameterId, text);
        }
    }

    /// <summary>
    /// Top rows read the ids from Tag; bit rows read them from the parent Tag's Bitmasks at
    /// BitIndex. Any missing link yields Guid.Empty, which every caller treats as nothing to send:
    /// e.g. BitIndex 3 on a parent holding two bitmasks gives a null element and so Guid.Empty.
    /// </summary>
    private Guid GetLspParameterId(TagUpdateType updateType) {
        if (Tag == null && !IsBitElement) {
            return Guid.Empty;
        }

        Guid? parameterId = updateType switch {
            TagUpdateType.VariableRead => IsBitElement && BitIndex.HasValue
                ? Parent?.Tag?.Bitmasks?.ElementAtOrDefault(BitIndex.Value)?.LsVariableRead
                : Tag?.LsVariableRead,
            TagUpdateType.VariableWrite => IsBitElement && BitIndex.HasValue
                ? Parent?.Tag?.Bitmasks?.ElementAtOrDefault(BitIndex.Value)?.LsVariableWrite
                : Tag?.LsVariableWrite,
            _ => Guid.Empty
        };

        return parameterId ?? Guid.Empty;
    }

    /// <summary>
    /// Copies image, name and type; the fourth argument is always null here.
    /// </summary>
    private static CompletionItemData MapCompletionItem(CompletionItem completion) {
        return new CompletionItemData(
            completion.ImageSource,
            completion.Name,
            completion.Type,
            null);
    }

    /// <summary>
    /// Created on first read and never replaced, so the completion box can bind once.
    /// </summary>
    public ObservableRangeCollection<CompletionItemData> VariableCompletions => _variableCompletions ??= new ObservableRangeCollection<CompletionItemData>();

    /// <summary>
    /// Function cell can be edited now.
    /// </summary>
    public bool CanChangeFunction => !IsImportedFromConfiguratorMode && !this.IsBitElement && this.IsEditable && this.FunctionValues.Any();

    /// <summary>
    /// Function cell is visible (ComboBox with items).
    /// </summary>
    public bool IsFunctionComboBoxVisible => !this.CanChangeFunction || this.IsBitElement;

    /// <summary>
    /// Lazily created; CanChangeFunction stays false while it is empty.
    /// </summary>
    public ObservableRangeCollection<FunctionDropDownItem> FunctionValues => _functionValues ??= new ObservableRangeCollection<FunctionDropDownItem>();

    public FunctionDropDownItem? SelectedFunction {
        get => _selectedFunction;
        set {
            // Ignores empty rows, nameless items and re-selecting the current code; the last also
            // stops UpdateSelectedFunctionCache from re-entering here.
            if (Tag == null || value?.Name == null || value.Name == DisplayFunctionCode) {
                return;
            }

            // Only FunctionChanged is raised; DisplayFunctionCode reads Tag.FunctionCode, so the
            // displayed code changes only if a handler updates the tag.
            _selectedFunction = value;
            FunctionChanged?.Invoke(this, new TagFieldChangedEventArgs(Tag, value.Name, TagUpdateType.FunctionCode, IsBitElement, BitIndex));
            OnPropertyChanged(nameof(DisplayFunctionCode));
            // Replaces the incoming item with the matching instance from FunctionValues, or null
            // if the tag's code has none.
            UpdateSelectedFunctionCache();
            // Bit children display the parent's function code, so they must re-read it too.
            RefreshChildProperties();
            // Not awaited; the registration is refreshed in the background.
            _ = _languageServerService.UpdateTagRegistration(Tag);
        }
    }

    /// <summary>
    /// Raises the children's display properties only; the children hold no function state of their
    /// own.
    /// </summary>
    private void RefreshChildProperties() {
        foreach (var child in Children ?? Enumerable.Empty<RegisterTreeNode>()) {
            child.OnPropertyChanged(nameof(DisplayFunctionCode));
            child.OnPropertyChanged(nameof(SelectedFunction));
        }
    }

    /// <summary>
    /// DataType cell can be edited now.
    /// </summary>
    public bool CanChangeDataType => !IsImportedFromConfiguratorMode && !IsBitElement && IsEditable;

    /// <summary>
    /// Lazily created; filled only while a Tag is present.
    /// </summary>
    public ObservableRangeCollection<string> DataTypeValues => _dataTypeValues ??= new ObservableRangeCollection<string>();

    /// <summary>
    /// The getter always mirrors DisplayDataType and the setter ignores the value, so a binding
    /// write never changes the type; real changes go through HandleDataTypeSelectionAsync.
    /// </summary>
    public string SelectedDataType {
        get => DisplayDataType;
        set {
            OnPropertyChanged(nameof(SelectedDataType));
            OnPropertyChanged(nameof(DisplayAddress));
        }
    }

    // This is due to bug in Avalonia https://github.com/AvaloniaUI/Avalonia/issues/5562
    // SelectionChanged doesn't trigger correctly if ItemsSource has more than one item (only the first one)
    public Func<string, Task<string?>>? HandleDataTypeSelectionAsync {
        // Defaults to this row's OnDataTypeSelectionAsync on first read and can be replaced by
        // assigning another handler.
        get => _handleDataTypeSelectionAsync ??= OnDataTypeSelectionAsync;
        set => _handleDataTypeSelectionAsync = value;
    }

    /// <summary>
    /// Unchanged selections return at once. Otherwise OnDataTypeChanging subscribers receive args
    /// whose ResultTask decides; only when it yields true are DataTypeChanged raised, the function
    /// list rebuilt and a function chosen. The returned SelectedDataType reads the tag, so the
    /// caller sees whatever type the handlers actually stored.
    /// </summary>
    private async Task<string?> OnDataTypeSelectionAsync(string selectedDataType) {
        if (Tag == null || selectedDataType == null) {
            return string.Empty;
        }
        // Comparison ignores case, so "int" against "INT" counts as no change.
        if (DisplayDataType.Equals(selectedDataType, StringComparison.InvariantCultureIgnoreCase)) {
            return SelectedDataType;
        }

        var dataTypeChangedEventArgs = new TagFieldChangedWithResultEventArgs(Tag, selectedDataType, TagUpdateType.DataType, IsBitElement, BitIndex);
        OnDataTypeChanging?.Invoke(this, dataTypeChangedEventArgs);
        // Awaiting the result lets a subscriber decide asynchronously; false leaves everything as
        // it was.
        if (await dataTypeChangedEventArgs.ResultTask) {
            DataTypeChanged?.Invoke(this, new TagFieldChangedEventArgs(Tag, selectedDataType, TagUpdateType.DataType, IsBitElement, BitIndex));
            RefreshFunctionValues();
            // A function that is no longer offered for the new type is replaced by the configured
            // default.
            if (SelectedFunction == null || !FunctionValues.Contains(SelectedFunction)) {
                var defaultFunction = _tagService.TagConfig.DefaultFunction(selectedDataType);
                // Setting through the property raises FunctionChanged and updates the
                // registration; a null default gives an empty name, and a default equal to the
                // current code is ignored by the setter.
                SelectedFunction = new FunctionDropDownItem {
                    Name = defaultFunction?.Name ?? string.Empty,
                    Description = defaultFunction?.Description ?? string.Empty,
                };
            } else {
                // The registration is updated here only on the path where SelectedFunction did not
                // already do it.
                await _languageServerService.UpdateTagRegistration(Tag!);
            }

            // The new type can change address validity and what the row allows, so tooltips,
            // editable values and menu flags are all re-raised.
            RefreshTooltipProperties();
            RefreshEditableValues();
            RefreshContextMenuProperties();
        } 
        return SelectedDataType;
    }

    /// <summary>
    /// Builds a new brush on every read; invalid addresses get the error color, all others none.
    /// </summary>
    public IBrush AddressCellValidColor =>
        !IsTagAddressValid ? new SolidColorBrush(Color.FromRgb(65, 12, 28)) : Brushes.Transparent;

    /// <summary>
    /// Color follows the first entry of the sorted read diagnostics.
    /// </summary>
    public IBrush VariableReadCellValidColor => GetDiagnosticBrush(_variableReadDiagnostics);

    /// <summary>
    /// Color follows the first entry of the sorted write diagnostics.
    /// </summary>
    public IBrush VariableWriteCellValidColor => GetDiagnosticBrush(_variableWriteDiagnostics);

    /// <summary>
    /// Represent sub tags of each bit of the registers.
    /// </summary>
    public ObservableRangeCollection<RegisterTreeNode>? Children { 
        // Recreated on read even after being set to null, so the getter never returns null.
        get => _children ??= new ObservableRangeCollection<RegisterTreeNode>();
        set => _children = value;
    }

    /// <summary>
    /// Set only on bit children; its presence alone makes IsBitElement true.
    /// </summary>
    public RegisterTreeNode? Parent { get; set; }

    /// <summary>
    /// Number of registers that a single <see cref="Tag"/> uses.
    /// </summary>
    public int RegisterSize { 
        // Bit children always use 1, so their address is never shown as a range.
        get => _registerSize;
        set { 
            // No equality check: every assignment re-raises DisplayAddress.
            _registerSize = value;
            OnPropertyChanged(nameof(DisplayAddress)); 
        } 
    }

    /// <summary>
    /// If Tag has bitmask applied this will be true, if bitmask mode is Off, this will always be false.
    /// </summary>
    public bool IsExpanded {
        // Bit rows never expand, and repeated values are ignored, so the event fires only for a
        // real change.
        get => _isExpanded;
        set {
            if (IsBitElement || _isExpanded == value) {
                return;
            }

            // No PropertyChanged is raised here; CreateBitChildren and RefreshNode raise it
            // explicitly.
            _isExpanded = value;

            if (Tag != null) {
                // The value travels as the bool's text, "True" or "False".
                BitmaskExpandedChanged?.Invoke(this, new TagFieldChangedEventArgs(Tag, value.ToString(), TagUpdateType.BitmaskExpanded, IsBitElement, BitIndex));
            }
        }
    }

    public bool IsImportedFromConfiguratorMode { 
        // When this flag is set, address, function, data type and comment editing and the add and
        // delete menus are disabled.
        get => _isImportedFromConfiguratorMode; 
        set {
            // A changed mode flips many Can properties, so the whole row is refreshed.
            if (SetProperty(ref _isImportedFromConfiguratorMode, value)) {
                RefreshNode();
            }
        }
    }

    /// <summary>
    /// Reads Children, which creates an empty collection if needed, so an empty row reports false.
    /// </summary>
    public bool IsExpandable => Children.Count > 0;

    /// <summary>
    /// True for empty slots and also for bit children, which have no Tag of their own.
    /// </summary>
    public bool IsEmpty => Tag == null;

    public int? BitIndex { get; set; }

    /// <summary>
    /// Decided by Parent, not BitIndex: a node with a Parent is a bit row even without an index.
    /// </summary>
    public bool IsBitElement => this.Parent != null;

    /// <summary>
    /// Bit rows have no Tag, so they can never open bitmasks themselves.
    /// </summary>
    public bool CanUseBitMask => this.IsEditable && this.Tag?.CanUseBitmasks == true;

    /// <summary>
    /// Offered only on empty top-level rows outside fixed schema mode.
    /// </summary>
    public bool IsAddTagContextMenuAvailable => !IsImportedFromConfiguratorMode && this.Tag == null && !this.IsBitElement;

    /// <summary>
    /// Bit children count as editable although they have no Tag.
    /// </summary>
    public bool IsEditable => this.Tag != null || this.IsBitElement;

    /// <summary>
    /// Address cell can be edited now.
    /// </summary>
    public bool CanEditAddress => !IsImportedFromConfiguratorMode && this.IsEditable && !this.IsBitElement;

    /// <summary>
    /// Variable Read cell can be edited now.
    /// </summary>
    public bool CanEditVariableRead => this.IsEditable;

    /// <summary>
    /// Comment cell can be edited now.
    /// </summary>
    public bool CanEditComment => !IsImportedFromConfiguratorMode && this.IsEditable;

    /// <summary>
    /// Offered only on top-level rows that hold a tag, outside fixed schema mode.
    /// </summary>
    public bool IsDeleteContextMenuAvailable => !IsImportedFromConfiguratorMode && this.Tag != null && !this.IsBitElement;

    /// <summary>
    /// True when at least one context menu entry applies.
    /// </summary>
    public bool IsContextMenuAvailable => this.IsDeleteContextMenuAvailable || this.IsAddTagContextMenuAvailable || this.CanUseBitMask;

    /// <summary>
    /// Same conditions as IsAddTagContextMenuAvailable.
    /// </summary>
    public bool CanAddDeviceTag => !IsImportedFromConfiguratorMode && IsEmpty && !IsBitElement;
    
    /// <summary>
    /// Empty top-level rows hide the address; bit rows always show theirs.
    /// </summary>
    public bool CanShowAddress => !IsEmpty || IsBitElement;

    /// <summary>
    /// Plain field with no change notification; use SetAddressFormatter to change it and update the
    /// display.
    /// </summary>
    public AddressFormat AddressFormat;

    /// <summary>
    /// A negative value means the text did not parse, so the raw name is returned unchanged.
    /// Otherwise 255 becomes "255" in DEC, "16#FF" in HEX and "0xFF" in HEX_0x_Prefix; an unknown
    /// format falls back to decimal.
    /// </summary>
    public string GetAddressText(string name, int value, AddressFormat? format = null) {
        if (value < 0) {
            return name;
        }
        // An explicit format overrides the row's format only for this call.
        format ??= AddressFormat;
        return format switch {
            AddressFormat.DEC => value.ToString(),
            AddressFormat.HEX => "16#" + value.ToString("X"),
            AddressFormat.HEX_0x_Prefix => "0x" + value.ToString("X"),
             _ => value.ToString()
        };
    }

    /// <summary>
    /// Relies on -1 from a failed parse; any parsed address of zero or more counts as valid here,
    /// whatever the tag service decides.
    /// </summary>
    public bool IsAddressValid => AddressInt >= 0;

    public int AddressInt {
        get => _addressInt;
        set {
            // Dropping the name makes AddressName show this number in decimal on its next read.
            _addressInt = value;
            _addressName = null;
        }
    }

    public string AddressName {
        get => _addressName ??= _addressInt.ToString();
        set {
            _addressName = value;
            // Failed parses store -1 while keeping the typed text, so GetAddressText later shows
            // the text verbatim.
            _addressInt = Tag.ParseTargetAddress(value, out var address) ? address : -1;
        }
    }

    /// <summary>
    /// Display address value.
    /// </summary>
    public string DisplayAddress {
        // Bit rows show BitAddress; a single register or an unparsed address shows one value;
        // otherwise a start..end range, e.g. address 100 with RegisterSize 2 in HEX gives
        // "16#64..16#65".
        get {
            if (this.IsBitElement && this.Parent != null) {
                return BitAddress;
            }

            if (IsEmpty) {
                return GetAddressText(AddressName, AddressInt);
            }

            if (RegisterSize == 1 || !IsAddressValid) {
                return GetAddressText(AddressName, AddressInt);
            }

            // The empty name never shows, since invalid addresses returned above.
            var start = GetAddressText("", AddressInt);
            var end = GetAddressText("", AddressInt + RegisterSize - 1);
            return $"{start}..{end}";
        }
    } 

    /// <summary>
    /// Caches the edit text in _newAddress on first read, formatted in the format last stored for
    /// this tag in session storage, or the row's format when the stored value is null. Commit and
    /// cancel clear the cache so the next read rebuilds it.
    /// </summary>
    public string EditableAddress {
        get {
            if (this.IsBitElement && this.Parent != null) {
                return BitAddress;
            }

            if (string.IsNullOrEmpty(_newAddress) && Tag != null) {
                var format =
                    (AddressFormat?)_sessionStorageService.GetAsInt(
                        Tag.TagGuid,
                        SessionConstants.EditedTagFormat)
                    ?? this.AddressFormat;
                this._newAddress = GetAddressText(AddressName, AddressInt, format);
            }

            return _newAddress;
        }
        set {
            // Only the edit text changes here; the tag address changes only through the
            // AddressChanged event in OnAddressChanged.
            _newAddress = value;
            OnPropertyChanged(nameof(DisplayAddress));
        }
    } 

    /// <summary>
    /// Bit rows are always BOOL; empty rows show an empty string.
    /// </summary>
    public string DisplayDataType => this.IsBitElement ? "BOOL" : Tag?.DataType ??  "";
    
    /// <summary>
    /// Display function code.
    /// </summary>
    public string DisplayFunctionCode => IsBitElement && Parent != null ? Parent?.Tag?.FunctionCode ?? string.Empty : Tag?.FunctionCode ?? string.Empty;

    /// <summary>
    /// Display access.
    /// </summary>
    public string DisplayAccess => IsBitElement
        ? Parent!.DisplayAccess
        : Tag == null
            ? string.Empty
            : Tag.Access switch {
                AccessType.Read => EnumMessages.AccessRead,
                AccessType.Write => EnumMessages.AccessWrite,
                AccessType.ReadWrite => EnumMessages.AccessReadWrite,
                _ => string.Empty
            };

    /// <summary>
    /// Holds the address text being edited; empty means EditableAddress must rebuild it from the
    /// tag.
    /// </summary>
    private string _newAddress = string.Empty;

    /// <summary>
    /// Asks the service on every read, passing null for empty rows.
    /// </summary>
    public bool IsTagAddressValid => _tagService.IsTagAddressValid(Tag);

    /// <summary>
    /// Tooltip for the read cell, or null when there are no diagnostics so none is shown.
    /// </summary>
    public object? VariableReadDiagnosticToolTip => CreateDiagnosticToolTip(_variableReadDiagnostics);

    /// <summary>
    /// Tooltip for the write cell, built the same way from the write diagnostics.
    /// </summary>
    public object? VariableWriteDiagnosticToolTip => CreateDiagnosticToolTip(_variableWriteDiagnostics);

    /// <summary>
    /// Null when there is no message, so valid or empty rows show no tooltip.
    /// </summary>
    public object? AddressErrorToolTip => 
        string.IsNullOrEmpty(AddressErrorMessage) ? null 
            : ToolTipExtensions.CreateErrorToolTip(
                AddressErrorTitle, 
                AddressErrorMessage, 
                TagValidationMessages.TagHelpQuestion,
                null,
                severity: ErrorToolTipSeverity.Error,
                width: 344,
                arrowPosition: VerticalAlignment.Top);
    
    /// <summary>
    /// The title names the tag's data type.
    /// </summary>
    public string AddressErrorTitle =>
        IsTagAddressValid || IsEmpty ? string.Empty : string.Format(TagValidationMessages.TagTitleAddressError, Tag?.DataType);
    
    /// <summary>
    /// Null for valid addresses and empty rows; services other than a Modbus master report the
    /// allowed range from 0 to ushort.MaxValue (65535), while a master gets a fixed message.
    /// </summary>
    public string? AddressErrorMessage {
        get {
            if (IsTagAddressValid || IsEmpty) {
                return null;
            }

            if (_tagService.ServiceType != TagServiceType.ModbusMaster) {
                return string.Format(TagValidationMessages.DeviceTagErrorAddress, 0, ushort.MaxValue);
            }

            return TagValidationMessages.TagErrorAddress;
        }
        
    }

    public string EditableVariableRead {
        // An override set by the Tag setter, CancelEdit or child creation wins over the tag's own
        // value.
        get => _editableVariableRead ?? Tag?.VariableRead ?? string.Empty;
        set => SetProperty(ref _editableVariableRead, value);
    } 

    public string EditableVariableWrite {
        // Same override rule as EditableVariableRead, for the write variable.
        get => _editableVariableWrite ?? Tag?.VariableWrite ?? string.Empty;
        set => SetProperty(ref _editableVariableWrite, value); 
    }

    public string? EditableComment {
        // Unlike the variables, a missing comment stays null rather than empty.
        get => _editableComment ?? Tag?.Comment;
        set => SetProperty(ref _editableComment, value); 
    }

    /// <summary>
    /// Override text of the comment cell; null means the tag's own comment is shown.
    /// </summary>
    private string? _editableComment;

    /// <summary>
    /// Override text of the read-variable cell; null means the tag's value is shown.
    /// </summary>
    private string? _editableVariableRead;

    /// <summary>
    /// Override text of the write-variable cell; null means the tag's value is shown.
    /// </summary>
    private string? _editableVariableWrite;

    /// <summary>
    /// Set address formatter.
    /// </summary>
    public void SetAddressFormatter(AddressFormat format) {
        // Recurses into the children so their field stays in sync, although bit rows display
        // BitAddress regardless of format.
        AddressFormat = format;
        OnPropertyChanged(nameof(DisplayAddress));
        foreach (var child in Children) {
            child.SetAddressFormatter(format);
        }
    }

    /// <summary>
    /// Empties the list for empty rows, and otherwise skips the rebuild when the offered functions
    /// are unchanged, so no collection notifications fire needlessly.
    /// </summary>
    private void RefreshFunctionValues() {
        if (Tag == null) {
            if (FunctionValues.Count > 0) {
                FunctionValues.Clear();
            }
            return;
        }

        // A data type with no configured functions yields an empty list, which disables the
        // function cell.
        var functions = (_tagService.TagConfig.GetAvailableFunctions(Tag.DataType)?
            .Select(x => new FunctionDropDownItem { Name = x.Name, Description = x.Description })
            .ToList())
            ?? new List<FunctionDropDownItem>();

        if (FunctionValues.SequenceEqual(functions)) {
            return;
        }

        FunctionValues.Clear();
        foreach (var function in functions) {
            FunctionValues.Add(function);
        }
        // After a rebuild the cached selection must point at an item in the new list.
        UpdateSelectedFunctionCache();
    }

    private void UpdateSelectedFunctionCache() {
        // Null when the tag's code is not among the offered functions.
        _selectedFunction = FunctionValues.FirstOrDefault(f => f.Name == DisplayFunctionCode);
        OnPropertyChanged(nameof(SelectedFunction));
    }

    private void RefreshDataTypeValues() {
        // Data types are offered only for rows that hold a tag.
        if (Tag == null) {
            if (DataTypeValues.Count > 0) {
                DataTypeValues.Clear();
            }
            return;
        }

        var availableDataTypes = _tagService.TagConfig.GetAvailableDataTypes();

        // Skips clearing and re-adding when the configured list is unchanged.
        if (DataTypeValues.SequenceEqual(availableDataTypes)) {
            return;
        }

        DataTypeValues.Clear();
        foreach (var dataType in availableDataTypes) {
            DataTypeValues.Add(dataType);
        }
    }

    /// <summary>
    /// Refresh property value and notify ui.
    /// </summary>
    public void RefreshNode() {
        // Runs first so the final UpdateSelectedFunctionCache can match against the current list.
        RefreshFunctionValues();
        OnPropertyChanged(nameof(IsEmpty));
        if (!this.IsEmpty) {
            // Goes through the AddressName setter so AddressInt is reparsed from the tag's address
            // text.
            AddressName = Tag.AddressName;
        }
        OnPropertyChanged(nameof(IsEditable));
        OnPropertyChanged(nameof(CanEditAddress));
        OnPropertyChanged(nameof(CanEditVariableRead));
        OnPropertyChanged(nameof(CanEditComment));
        OnPropertyChanged(nameof(DisplayDataType));
        OnPropertyChanged(nameof(DisplayAddress));
        OnPropertyChanged(nameof(DisplayAccess));
        OnPropertyChanged(nameof(DisplayFunctionCode));
        OnPropertyChanged(nameof(IsTagAddressValid));
        // Needed because IsExpanded's setter and the Tag setter change the flag without raising
        // this.
        OnPropertyChanged(nameof(IsExpanded));
        OnPropertyChanged(nameof(CanAddDeviceTag));
        OnPropertyChanged(nameof(CanShowAddress));
        RefreshTooltipProperties();
        RefreshEditableValues();
        RefreshContextMenuProperties();
        // Runs last so the selection reflects the rebuilt list and the current function code.
        UpdateSelectedFunctionCache();
    }

    /// <summary>
    /// Re-raises the editable cell values and rebuilds both dropdown lists.
    /// </summary>
    public void RefreshEditableValues() {
        OnPropertyChanged(nameof(EditableVariableRead));
        OnPropertyChanged(nameof(EditableVariableWrite));
        OnPropertyChanged(nameof(EditableComment));
        RefreshFunctionValues();
        OnPropertyChanged(nameof(SelectedFunction));
        RefreshDataTypeValues();
        OnPropertyChanged(nameof(SelectedDataType));
        OnPropertyChanged(nameof(this.IsBitElement));
        OnPropertyChanged(nameof(this.CanChangeFunction));
        OnPropertyChanged(nameof(this.CanChangeDataType));
        OnPropertyChanged(nameof(this.IsFunctionComboBoxVisible));
    }

    /// <summary>
    /// Re-raises the context menu flags after the tag or mode changed.
    /// </summary>
    public void RefreshContextMenuProperties() {
        OnPropertyChanged(nameof(this.IsDeleteContextMenuAvailable));
        OnPropertyChanged(nameof(this.IsAddTagContextMenuAvailable));
        OnPropertyChanged(nameof(this.IsContextMenuAvailable));
        OnPropertyChanged(nameof(this.CanUseBitMask));
    }

    /// <summary>
    /// Re-raises the address error title, message, tooltip and cell color together, since all
    /// depend on IsTagAddressValid.
    /// </summary>
    public void RefreshTooltipProperties() {
        OnPropertyChanged(nameof(AddressErrorTitle));
        OnPropertyChanged(nameof(AddressErrorMessage));
        OnPropertyChanged(nameof(AddressErrorToolTip));
        OnPropertyChanged(nameof(AddressCellValidColor));
    }
    
    /// <summary>
    /// The menu entry toggles between closing and opening bitmasks by whether children exist.
    /// </summary>
    public string? BitmaskContextMenuTitle => Children.Any()
        ? ModbusSlaveUILabels.CloseBitMask
        : ModbusSlaveUILabels.OpenBitMask;
    
    /// <summary>
    /// Rebuilds bit children from Tag.Bitmasks. With notify true it is a user action:
    /// UsingBitmaskChanged is raised, the row expands and the registration is updated. With notify
    /// false it restores a loaded tag, taking expansion from the tag's saved flag.
    /// </summary>
    public void CreateBitChildren(bool notify) {
        // Requires a tag that allows bitmasks, which also guarantees Tag is non-null below.
        if (!CanUseBitMask) {
            return;
        }

        Children.Clear();
        // Missing bitmasks are built from the configuration template and stored on the tag, the
        // only tag field this class writes; int.Parse throws if a template key is not a number.
        if (Tag!.Bitmasks == null) {
            Tag.Bitmasks = _tagService.TagConfig.GetBitmask(Tag.DataType).Select(x => new Bitmask(int.Parse(x.Key), x.Value)).ToImmutableList();
        }

        var children = new List<RegisterTreeNode>();
        foreach (var bitmask in Tag.Bitmasks) {
            // Each child gets Parent, index, address and the parent's mode but no Tag, so its ids,
            // function code and access all resolve through this row.
            var child = new RegisterTreeNode(_errorChannel, _tagService, _sessionStorageService, _languageServerService) {
                BitAddress = bitmask.Address, 
                BitIndex = bitmask.Index, 
                Parent = this, 
                IsImportedFromConfiguratorMode = IsImportedFromConfiguratorMode, 
                RegisterSize = 1,
                EditableVariableRead = bitmask.VariableRead,
                EditableVariableWrite = bitmask.VariableWrite,
                EditableComment = bitmask.Comment
            };

            // IsBitElement depends on Parent, which the initializer only set after construction.
            child.OnPropertyChanged(nameof(RegisterTreeNode.IsBitElement));
            children.Add(child);
        }
        // Children are added as one batch after being fully built.
        Children.AddRange(children);

        if (notify) {
            UsingBitmaskChanged?.Invoke(this, new TagFieldChangedEventArgs(Tag, true.ToString(), TagUpdateType.UsingBitmask, false));
            // Goes through the setter, so BitmaskExpandedChanged is raised if the row was
            // collapsed.
            IsExpanded = true;
            _ = _languageServerService.UpdateTagRegistration(Tag);
        } else {
            // Tag is non-null here; the true fallback only satisfies the nullable type.
            IsExpanded = Tag?.BitmaskExpanded ?? true;
        }

        // Raised explicitly because the IsExpanded setter raises no PropertyChanged.
        OnPropertyChanged(nameof(IsExpanded));
        OnPropertyChanged(nameof(IsExpandable));
        OnPropertyChanged(nameof(BitmaskContextMenuTitle));
    }

    /// <summary>
    /// Does nothing when there are no children, so no event fires. Tag.Bitmasks is left on the tag,
    /// so a later CreateBitChildren reuses the stored bitmasks instead of the template.
    /// </summary>
    public void RemoveBitChildren(bool updateLssRegistration) {
        if (!Children.Any()) {
            return;
        }

        Children.Clear();
        NotifyDiagnosticStatus();
        if (Tag != null) {
            UsingBitmaskChanged?.Invoke(this, new TagFieldChangedEventArgs(Tag, false.ToString(), TagUpdateType.UsingBitmask, false));
            // Callers pass false to skip the registration update, e.g. when they refresh it
            // themselves.
            if (updateLssRegistration) {
                _ = _languageServerService.UpdateTagRegistration(Tag);
            }
        }

        OnPropertyChanged(nameof(IsExpandable));
        OnPropertyChanged(nameof(BitmaskContextMenuTitle));
    }

    /// <summary>
    /// Raised with the typed address text when it differs from the shown address; subscribers apply
    /// it.
    /// </summary>
    public event EventHandler<TagFieldChangedEventArgs>? AddressChanged;

    /// <summary>
    /// Raised with the tag to change (the parent's for bit rows) and the BitIndex of the bit.
    /// </summary>
    public event EventHandler<TagFieldChangedEventArgs>? VariableReadChanged;

    /// <summary>
    /// Write-variable counterpart of VariableReadChanged, with the same tag and index rules.
    /// </summary>
    public event EventHandler<TagFieldChangedEventArgs>? VariableWriteChanged;

    /// <summary>
    /// Raised when the comment differs from the tag's or the bitmask's comment.
    /// </summary>
    public event EventHandler<TagFieldChangedEventArgs>? CommentChanged;

    /// <summary>
    /// Carries "True" after bitmasks are opened by the user and "False" after they are removed.
    /// </summary>
    public event EventHandler<TagFieldChangedEventArgs>? UsingBitmaskChanged;

    /// <summary>
    /// Raised only by the IsExpanded setter for a real change on a row with a tag.
    /// </summary>
    public event EventHandler<TagFieldChangedEventArgs>? BitmaskExpandedChanged;

    /// <summary>
    /// Raised by the SelectedFunction setter with the chosen function name.
    /// </summary>
    public event EventHandler<TagFieldChangedEventArgs>? FunctionChanged;

    /// <summary>
    /// Subscribers complete ResultTask with true to allow a data type change or false to reject it.
    /// </summary>
    public event EventHandler<TagFieldChangedWithResultEventArgs>? OnDataTypeChanging;

    /// <summary>
    /// Raised only after OnDataTypeChanging approved the change.
    /// </summary>
    public event EventHandler<TagFieldChangedEventArgs>? DataTypeChanged;

    /// <summary>
    /// Raised on every address commit, even one cancelled with escape, and carries no value.
    /// </summary>
    public event EventHandler<TagFieldChangedEventArgs>? AddressLostFocus;

    /// <summary>
    /// The value is "True" when the tag row or any of its bit children has an error diagnostic,
    /// else "False".
    /// </summary>
    public event EventHandler<TagFieldChangedEventArgs>? DiagnosticChanged;

    /// <summary>
    /// The generator creates the AddressIsInEditMode property with change notification.
    /// </summary>
    [ObservableProperty]
    private bool _addressIsInEditMode;

    /// <summary>
    /// Set by CancelEdit and consumed by the next commit command, which resets it and skips its
    /// change event.
    /// </summary>
    public bool IsEscapeCancelling;

    /// <summary>
    /// Leaves edit mode and raises AddressLostFocus, then either consumes an escape or saves the
    /// format of the typed text and raises AddressChanged. The text is compared ordinally with the
    /// single-value address text, so "0x10" against a shown "16" counts as a change although the number is the
    /// same; subscribers decide what to store.
    /// </summary>
    [RelayCommand]
    public void OnAddressChanged() {
        TryCatch(() => {
            AddressIsInEditMode = false;
            AddressLostFocus?.Invoke(this, new TagFieldChangedEventArgs(Tag, null, TagUpdateType.Address, false));
            if (IsEscapeCancelling) {
                IsEscapeCancelling = false;
                OnPropertyChanged(nameof(AddressCellValidColor));
                OnPropertyChanged(nameof(AddressIsInEditMode));
                return;
            }

            if (Tag != null) {
                // Saving the typed format makes the next edit of this tag start in it, e.g. "0x10"
                // stores HEX_0x_Prefix.
                _sessionStorageService.Store(Tag.TagGuid, SessionConstants.EditedTagFormat, (int)ParseFormat(_newAddress));
            }

            if (Tag != null && !IsBitElement && string.CompareOrdinal(_newAddress, GetAddressText(AddressName, AddressInt)) != 0) {
                AddressChanged?.Invoke(this, new TagFieldChangedEventArgs(Tag, _newAddress, TagUpdateType.Address, false));
                // Cleared only after a change so EditableAddress rebuilds from the updated tag; an
                // unchanged edit keeps its cached text.
                _newAddress = string.Empty;
            }

            OnPropertyChanged(nameof(AddressCellValidColor));
            OnPropertyChanged(nameof(AddressIsInEditMode));
        });
    }

    [RelayCommand]
    public void OnAddressGotFocus() {
        // Clears a leftover escape flag so it cannot swallow the commit of this new edit.
        IsEscapeCancelling = false;
        AddressIsInEditMode = true;
    }

    /// <summary>
    /// Detects the format from a prefix followed by valid hex digits: "0x1A" gives HEX_0x_Prefix
    /// and "16#FF" gives HEX. A bare prefix, invalid digits such as "0xZZ", an upper-case "0X",
    /// plain numbers and empty input all give DEC.
    /// </summary>
    public static AddressFormat ParseFormat(string? value) {
        var format = AddressFormat.DEC;

        if (string.IsNullOrEmpty(value)) {
            return format;
        }

        if (value.StartsWith("0x") && value.Length > 2 && int.TryParse(value[2..], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _)) {
            format = AddressFormat.HEX_0x_Prefix;
        } else if (value.StartsWith("16#") && value.Length > 3 && int.TryParse(value.Substring(3, value.Length - 3), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _)) {
            format = AddressFormat.HEX;
        }

        return format;
    }

    /// <summary>
    /// Sets the escape flag first so the commit command that follows skips its change event. The
    /// flag is shared by all cells of the row, so the first commit to run consumes it. Values come
    /// back from the tag, or for bit rows from the parent's bitmask.
    /// </summary>
    public void CancelEdit() {
        IsEscapeCancelling = true;
        EditableAddress = DisplayAddress;
        if (Tag != null) {
            EditableVariableRead = Tag.VariableRead;
            EditableVariableWrite = Tag.VariableWrite;
            EditableComment = Tag.Comment;
        } else {
            // A missing BitIndex falls back to the first bitmask.
            var bitmask = Parent?.Tag?.Bitmasks?.ElementAtOrDefault(BitIndex ?? 0);
            if (bitmask != null) {
                EditableVariableRead = bitmask.VariableRead;
                EditableVariableWrite = bitmask.VariableWrite;
                EditableComment = bitmask.Comment;
            }
        }
        // Cleared last, because the EditableAddress assignment above refills _newAddress.
        _newAddress = string.Empty;
    }

    /// <summary>
    /// Pulls one request at a time for this row and then for each child, skipping empty fields; an
    /// emptied field keeps its previous diagnostics here. Copying Children with ToList keeps the
    /// loop intact if the collection changes during an await.
    /// </summary>
    public async Task UpdateDiagnostic() {
        if (!string.IsNullOrEmpty(EditableVariableRead)) {
            await PullDiagnosticAsync(TagUpdateType.VariableRead);
        }

        if (!string.IsNullOrEmpty(EditableVariableWrite)) {
            await PullDiagnosticAsync(TagUpdateType.VariableWrite);
        }

        foreach (var child in Children.ToList()) {
            if (!string.IsNullOrEmpty(child.EditableVariableRead)) {
                await child.PullDiagnosticAsync(TagUpdateType.VariableRead);
            }

            if (!string.IsNullOrEmpty(child.EditableVariableWrite)) {
                await child.PullDiagnosticAsync(TagUpdateType.VariableWrite);
            }
        }
    }

    /// <summary>
    /// Waits for the text update to finish before pulling diagnostics. Not awaited by its callers;
    /// PullDiagnosticAsync catches its own exceptions.
    /// </summary>
    private async Task PullDiagnosticAfterAsync(Task textUpdate, TagUpdateType updateType) {
        await textUpdate;
        await PullDiagnosticAsync(updateType);
    }

    /// <summary>
    /// Awaits the text update and catches its exceptions, so the returned task never faults.
    /// </summary>
    private static async Task ObserveTextUpdateAsync(Task textUpdate) {
        try {
            await textUpdate;
        } catch (Exception) {
        }
    }

    /// <summary>
    /// Fields without an id are cleared at once. The version is taken before the await, and only
    /// the latest reply is applied. A failed pull leaves the current diagnostics unchanged.
    /// </summary>
    private async Task PullDiagnosticAsync(TagUpdateType updateType) {
        try {
            var parameterId = GetLspParameterId(updateType);
            if (parameterId == Guid.Empty) {
                SetDiagnostics(updateType, ImmutableArray<Diagnostic>.Empty);
                return;
            }

            var requestVersion = IncrementDiagnosticRequestVersion(updateType);
            var pullDiagnostic = await _languageServerService.PullDiagnostic(parameterId);

            if (!IsLatestDiagnosticRequest(updateType, requestVersion)) {
                return;
            }

            SetDiagnostics(updateType, pullDiagnostic);
        } catch (Exception) {
            
        }
    }

    /// <summary>
    /// Other update types get version 0, which IsLatestDiagnosticRequest never accepts.
    /// </summary>
    private int IncrementDiagnosticRequestVersion(TagUpdateType updateType) => updateType switch {
            TagUpdateType.VariableRead => ++_variableReadDiagnosticRequestVersion,
            TagUpdateType.VariableWrite => ++_variableWriteDiagnosticRequestVersion,
            _ => 0
        };

    /// <summary>
    /// Returns false for other update types, so their replies are never applied.
    /// </summary>
    private bool IsLatestDiagnosticRequest(TagUpdateType updateType, int requestVersion) => updateType switch {
            TagUpdateType.VariableRead => requestVersion == _variableReadDiagnosticRequestVersion,
            TagUpdateType.VariableWrite => requestVersion == _variableWriteDiagnosticRequestVersion,
            _ => false
        };

    /// <summary>
    /// Used when a variable cell is emptied, so its color and tooltip reset.
    /// </summary>
    private void ClearDiagnostic(TagUpdateType updateType) => SetDiagnostics(updateType, ImmutableArray<Diagnostic>.Empty);

    /// <summary>
    /// Stores the list sorted, then re-raises the tooltip and color of the matching cell; other
    /// update types store nothing but still report the status.
    /// </summary>
    private void SetDiagnostics(TagUpdateType updateType, ImmutableArray<Diagnostic> diagnostics) {
        diagnostics = OrderDiagnostics(diagnostics);

        switch (updateType) {
            case TagUpdateType.VariableRead:
                _variableReadDiagnostics = diagnostics;
                OnPropertyChanged(nameof(VariableReadDiagnosticToolTip));
                OnPropertyChanged(nameof(VariableReadCellValidColor));
                break;
            case TagUpdateType.VariableWrite:
                _variableWriteDiagnostics = diagnostics;
                OnPropertyChanged(nameof(VariableWriteDiagnosticToolTip));
                OnPropertyChanged(nameof(VariableWriteCellValidColor));
                break;
        }

        // Every change re-evaluates the error state of the whole tag row, children included.
        NotifyDiagnosticStatus();
    }

    /// <summary>
    /// Aggregates error state over the tag row and all its bit children, whichever row changed;
    /// warnings and lower never count. Children carry no Tag, so they report via Parent, and the
    /// event is raised with this node as sender.
    /// </summary>
    private void NotifyDiagnosticStatus() {
        var node = Tag != null ? this : Parent;
        var tag = node?.Tag;
        if (node == null || tag == null) {
            return;
        }

        var hasError = node._variableReadDiagnostics.Any(value => value.Severity == DiagnosticSeverity.Error);
        if (!hasError) {
            hasError = node._variableWriteDiagnostics.Any(value => value.Severity == DiagnosticSeverity.Error);
            if (!hasError) {
                foreach (var child in node.Children) {
                    if (!hasError) {
                        hasError = child._variableReadDiagnostics.Any(value => value.Severity == DiagnosticSeverity.Error);
                        if (hasError) {
                            break;
                        }
                    }

                    if (!hasError) {
                        hasError = child._variableWriteDiagnostics.Any(value => value.Severity == DiagnosticSeverity.Error);
                        if (hasError) {
                            break;
                        }
                    }
                }
            }
        }

        DiagnosticChanged?.Invoke(this, new TagFieldChangedEventArgs(tag, $"{hasError}", TagUpdateType.DiagnosticError, false));
    }

    /// <summary>
    /// Errors first, then warnings, information, hints, then by message in current culture; e.g.
    /// [Warning "b", Error "z", Error "a"] becomes [Error "a", Error "z", Warning "b"].
    /// </summary>
    private static ImmutableArray<Diagnostic> OrderDiagnostics(ImmutableArray<Diagnostic> diagnostics) {
        return diagnostics
            .OrderBy(GetSeverityPriority)
            .ThenBy(x => x.Message, StringComparer.CurrentCulture)
            .ToImmutableArray();
    }

    /// <summary>
    /// Unknown severities sort after all known ones.
    /// </summary>
    private static int GetSeverityPriority(Diagnostic diagnostic) => diagnostic.Severity switch {
        DiagnosticSeverity.Error => 0,
        DiagnosticSeverity.Warning => 1,
        DiagnosticSeverity.Information => 2,
        DiagnosticSeverity.Hint => 3,
        _ => int.MaxValue
    };

    /// <summary>
    /// Relies on the sorted order, so the first entry is the most severe; a default or empty array
    /// gives null.
    /// </summary>
    private static DiagnosticSeverity? GetTopSeverity(ImmutableArray<Diagnostic> diagnostics) {
        return diagnostics.IsDefaultOrEmpty ? null : diagnostics[0].Severity;
    }

    /// <summary>
    /// Only errors and warnings color the cell; information, hints and no diagnostics leave it
    /// transparent.
    /// </summary>
    private static IBrush GetDiagnosticBrush(ImmutableArray<Diagnostic> diagnostics) => GetTopSeverity(diagnostics) switch {
        DiagnosticSeverity.Error => DiagnosticErrorBrush,
        DiagnosticSeverity.Warning => DiagnosticWarningBrush,
        _ => Brushes.Transparent
    };

    /// <summary>
    /// Shows the most severe message, sized at 10 per character with a minimum of 248: 40
    /// characters give 400, 12 characters give 248.
    /// </summary>
    private static object? CreateDiagnosticToolTip(ImmutableArray<Diagnostic> diagnostics) {
        if (!diagnostics.Any()) {
            return null;
        }

        var title = diagnostics.FirstOrDefault().Message ?? string.Empty;
        var width = Math.Max(title.Length * 10d, 248);

        return ToolTipExtensions.CreateErrorToolTip(
            title: title,
            severity: GetDiagnosticToolTipSeverity(diagnostics.FirstOrDefault().Severity),
            width: width,
            arrowPosition: VerticalAlignment.Center);
    }

    /// <summary>
    /// Severities outside the four known values show as warnings.
    /// </summary>
    private static ErrorToolTipSeverity GetDiagnosticToolTipSeverity(DiagnosticSeverity? severity) => severity switch {
        DiagnosticSeverity.Error => ErrorToolTipSeverity.Error,
        DiagnosticSeverity.Warning => ErrorToolTipSeverity.Warning,
        DiagnosticSeverity.Information => ErrorToolTipSeverity.Info,
        DiagnosticSeverity.Hint => ErrorToolTipSeverity.Hint,
        _ => ErrorToolTipSeverity.Warning
    };

    /// <summary>
    /// Outside the null-or-empty case the comparison is ordinal and case-sensitive, and a null
    /// first value against non-empty text is unequal.
    /// </summary>
    private bool AreVariablesEqual(string? first, string? second) {
        // For bit nodes: both variables null or empty are considered equal
        // This prevents triggering change events when LS returns null and view model has empty string
        if (string.IsNullOrEmpty(first) && string.IsNullOrEmpty(second)) {
            return true;
        }
        return first?.Equals(second) == true;
    }

    /// <summary>
    /// The text goes to the language server before the escape check, so even a cancelled edit sends
    /// the reverted text. A real change is raised against the row's tag or, for bit rows, the
    /// parent's tag with BitIndex. Finally, diagnostics are pulled for non-empty text and cleared
    /// for empty text.
    /// </summary>
    [RelayCommand]
    public void OnVariableReadChanged() {
        TryCatch(() => {
            var textUpdate = ObserveTextUpdateAsync(UpdateTextInLanguageServer(TagUpdateType.VariableRead, EditableVariableRead ?? string.Empty));

            if (IsEscapeCancelling) {
                IsEscapeCancelling = false;
                return;
            }

            if (Tag != null) {
                if (!AreVariablesEqual(Tag.VariableRead, EditableVariableRead)) {
                    VariableReadChanged?.Invoke(this, new TagFieldChangedEventArgs(Tag, EditableVariableRead, TagUpdateType.VariableRead, IsBitElement, BitIndex));
                }
            } else if (IsBitElement) {
                var parentTag = Parent?.Tag;
                if (parentTag != null) {
                    // The bitmask is chosen by BitIndex, falling back to the first one when it is
                    // missing.
                    var bitmask = parentTag.Bitmasks.ElementAtOrDefault(BitIndex ?? 0);
                    if (!AreVariablesEqual(bitmask?.VariableRead, EditableVariableRead)) {
                        VariableReadChanged?.Invoke(this, new TagFieldChangedEventArgs(parentTag, EditableVariableRead, TagUpdateType.VariableRead, IsBitElement, BitIndex));
                    }
                }
            }

            // Reached only for a non-escaped commit; an escape returns before diagnostics are
            // refreshed.
            if (!string.IsNullOrEmpty(EditableVariableRead)) {
                _ = PullDiagnosticAfterAsync(textUpdate, TagUpdateType.VariableRead);
            } else {
                ClearDiagnostic(TagUpdateType.VariableRead);
            }
        });
    }

    /// <summary>
    /// Mirrors OnVariableReadChanged for the write variable: send text, honor escape, raise on
    /// change, then pull or clear diagnostics.
    /// </summary>
    [RelayCommand]
    public void OnVariableWriteChanged() {
        TryCatch(() => {
            var textUpdate = ObserveTextUpdateAsync(UpdateTextInLanguageServer(TagUpdateType.VariableWrite, EditableVariableWrite ?? string.Empty));

            if (IsEscapeCancelling) {
                IsEscapeCancelling = false;
                return;
            }

            if (Tag != null) {
                if (!AreVariablesEqual(Tag.VariableWrite, EditableVariableWrite)) {
                    VariableWriteChanged?.Invoke(this, new TagFieldChangedEventArgs(Tag, EditableVariableWrite, TagUpdateType.VariableWrite, IsBitElement, BitIndex));
                }
            } else if (IsBitElement) {
                var parentTag = Parent?.Tag;
                if (parentTag != null) {
                    // The bitmask is chosen by BitIndex, with the same fallback to the first one.
                    var bitmask = parentTag.Bitmasks.ElementAtOrDefault(BitIndex ?? 0);
                    if (!AreVariablesEqual(bitmask?.VariableWrite, EditableVariableWrite)) {
                        VariableWriteChanged?.Invoke(this, new TagFieldChangedEventArgs(parentTag, EditableVariableWrite, TagUpdateType.VariableWrite, IsBitElement, BitIndex));
                    }
                }
            }

            if (!string.IsNullOrEmpty(EditableVariableWrite)) {
                _ = PullDiagnosticAfterAsync(textUpdate, TagUpdateType.VariableWrite);
            } else {
                ClearDiagnostic(TagUpdateType.VariableWrite);
            }
        });
    }

    /// <summary>
    /// Comments never reach the language server, and plain != is used, so null and "" count as
    /// different here, unlike the variable cells.
    /// </summary>
    [RelayCommand]
    public void OnCommentChanged() {
        TryCatch(() => {
            if (IsEscapeCancelling) {
                IsEscapeCancelling = false;
                return;
            }

            if (Tag != null) {
                if (EditableComment != Tag.Comment) {
                    CommentChanged?.Invoke(this, new TagFieldChangedEventArgs(Tag, EditableComment, TagUpdateType.Comment, IsBitElement, BitIndex));
                }
            } else if (IsBitElement) {
                var parentTag = Parent?.Tag;
                if (parentTag != null) {
                    var bitmask = parentTag.Bitmasks.ElementAtOrDefault(BitIndex ?? 0);
                    // A missing bitmask gives a null comment, so any non-null text raises
                    // CommentChanged.
                    if (bitmask?.Comment != EditableComment) {
                        CommentChanged?.Invoke(this, new TagFieldChangedEventArgs(parentTag, EditableComment, TagUpdateType.Comment, IsBitElement, BitIndex));
                    }
                }
            }
        });
    }
}
