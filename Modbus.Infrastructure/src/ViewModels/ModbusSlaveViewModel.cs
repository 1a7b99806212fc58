/*
 * Edits one slave device model through text inputs that are written to the model only when a
 * commit command runs, and are then validated, with errors kept per input property name. Loading a
 * model copies its values into the inputs, validates them, sets the byte and word order pickers,
 * and rebuilds the register map view model. The register map's tags are then loaded at idle
 * priority. The start address lives in two places: the raw StartAddressInput text, and
 * ValidStartAddress, which is the last address that passed validation and was applied to the tags.
 * Tag edits and removals raised by the map go through the controller's tag service, and the map is
 * then reloaded on the UI thread. Tag-level errors are added to the field errors in HasErrors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EditorModule.MessageSystem;
using Modbus.Application.Common.Validation;
using Modbus.Application.Controllers;
using Modbus.Application.Properties;
using Modbus.Application.Services.Interfaces;
using Modbus.DAL.Contracts;
using Modbus.DAL.InputMapping;
using Modbus.Domain.Aggregates;
using Modbus.Domain.Enums;
using Modbus.Domain.ValueObjects;
using Modbus.Infrastructure.Presentation.Builders;
using Modbus.Infrastructure.Presentation.Events;
using Modbus.Infrastructure.Presentation.Factories.Interfaces;
using Modbus.Infrastructure.Presentation.ViewModels.Base;
using Modbus.Infrastructure.Properties;

namespace Modbus.Infrastructure.Presentation.ViewModels;

internal partial class ModbusSlaveViewModel : EditorViewModelBase<ModbusSlave, ModbusSlaveController>
{
    private readonly IAddTagsDialogViewModelFactory _addTagsDialogViewModelFactory;
    private readonly ITagMapBuilder _tagMapBuilder;
    private readonly ITreeDataGridColumnFactory _columnFactory;
    private readonly ISessionStorageService _sessionStorageService;

    private bool _isLoadingMore;

    /// <summary>
    /// Raises a change notification only on a real change. It also re-queries
    /// LoadMoreCellsCommand's can-execute, so the command stays disabled while a load is running
    /// and becomes enabled again afterwards.
    /// </summary>
    public bool IsLoadingMore
    {
        get => _isLoadingMore;
        private set
        {
            if (_isLoadingMore != value)
            {
                _isLoadingMore = value;
                OnPropertyChanged(nameof(IsLoadingMore));
                (LoadMoreCellsCommand as IRelayCommand)?.NotifyCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Backing fields for the order pickers. They are only assigned through WordOrderInput and
    /// ByteOrderInput, which also write the pair to the model.
    /// </summary>
    private WordOrder _wordOrderInput;
    private ByteOrder _byteOrderInput;

    /// <summary>
    /// Starts true. SetParametersVisible flips it each time ParametersTextPointerReleased runs.
    /// </summary>
    public bool ParametersVisible => _parametersVisible;

    private bool _parametersVisible = true;

    public ICommand LoadMoreCellsCommand { get; }

    /// <summary>
    /// Set by ValidateTagUpdates and combined with the base errors in HasErrors.
    /// </summary>
    private bool _hasTagErrors;

    [ObservableProperty]
    private string _slaveIdInput = string.Empty;

    [ObservableProperty]
    private string _responseDelayInput = string.Empty;

    [ObservableProperty]
    private string _watchdogTimeoutInput = string.Empty;

    [ObservableProperty]
    private string _startAddressInput = string.Empty;

    /// <summary>
    /// A value of -1 means no start address has been accepted for the current model.
    /// UpdateUIFromModel resets it to -1, and ValidateAfterLoad then sets it to the parsed address,
    /// or to 0 if validation failed.
    /// </summary>
    public int ValidStartAddress { get; private set; } = -1;

    public ModbusSlaveViewModel(IAddTagsDialogViewModelFactory addTagsDialogViewModelFactory,
                                IValidationService validationService,
                                ModbusSlaveController controller,
                                ITagMapBuilder tagMapBuilder,
                                ITreeDataGridColumnFactory columnFactory,
                                ITargetRepository targetRepository,
                                ISessionStorageService sessionStorageService,
                                IErrorChannel errorChannel) : base(controller, validationService, errorChannel, targetRepository)
    {
        _addTagsDialogViewModelFactory = addTagsDialogViewModelFactory;
        _tagMapBuilder = tagMapBuilder;
        _columnFactory = columnFactory;
        _sessionStorageService = sessionStorageService;

        LoadMoreCellsCommand = new AsyncRelayCommand(LoadMoreCells, CanLoadMoreCells);
        ParametersTextPointerReleased = new RelayCommand(SetParametersVisible);
    }

    /// <summary>
    /// Loading is allowed only when no load is running, a model is present, and the map has fewer
    /// nodes than MaxRegistersCount. For example, 100 nodes with a maximum of 100 disables the
    /// command.
    /// </summary>
    private bool CanLoadMoreCells()
        => !IsLoadingMore &&
           _model != null &&
           (RegisterMap?.Nodes.Count ?? 0) < _model.MaxRegistersCount;

    private async Task LoadMoreCells()
    {
        if (_model is null || IsLoadingMore)
        {
            return;
        }

        // The flag is set before the await and cleared in finally. An exception from
        // ExtendMapAsync therefore cannot leave the command permanently disabled.
        IsLoadingMore = true;

        try
        {
            if (RegisterMap != null)
            {
                await RegisterMap.ExtendMapAsync();
            }
        }

        finally
        {
            IsLoadingMore = false;
        }
    }

    protected override void UpdateUIFromModel()
    {
        if (_model is null)
        {
            return;
        }

        WatchdogTimeoutInput = _model.WatchdogTimeoutMs;
        ResponseDelayInput = _model.ResponseDelayMs;
        SlaveIdInput = _model.SlaveId;
        StartAddressInput = _model.StartAddress;

        // The reset makes the next ValidateStartAddress treat the address as a first assignment
        // and skip the CanChangeStartAddress check.
        ValidStartAddress = -1;
    }

    protected override void OnModelLoaded()
    {
        // Must run before ValidateAfterLoad, because the validation reads the input properties
        // that this call fills.
        UpdateUIFromModel();
        ValidateAfterLoad();
        // A null model falls to the default case, which is HsFirst and HiBytesFirst.
        ApplyModbusOrder(_model?.ByteWordOrder ?? default);

        // Detaches from the previous map, so a discarded map no longer drives tag updates on this
        // model.
        if (RegisterMap is not null)
        {
            RegisterMap.TagUpdated -= HandleTagUpdates;
            RegisterMap.TagsRemoved -= HandleTagRemoval;
        }

        RegisterMap = new RegisterMapViewModel(_tagMapBuilder,
                                               _controller.TagService,
                                               _columnFactory,
                                               _sessionStorageService,
                                               _controller.LanguageServer,
                                               _errorChannel,
                                               ComponentId);

        RegisterMap.TagUpdated += HandleTagUpdates;
        RegisterMap.TagsRemoved += HandleTagRemoval;

        // RegisterMap's setter raises no notification, so the binding is told here.
        OnPropertyChanged(nameof(RegisterMap));

        // Run loading after all pending UI bindings complete.
        Dispatcher.UIThread.Post(() =>
        {
            // Loads the tags at the offset that ValidateAfterLoad has just stored in
            // ValidStartAddress.
            RefreshRegisterMap();

            RegisterMap.UpdateDiagnosticAfterLoad();
            MarkModified();

        }, DispatcherPriority.ApplicationIdle);
    }

    private void ValidateAfterLoad()
    {
        ValidateWatchdogTimeout();
        ValidateInput(ResponseDelayInput, ModbusSlaveInputId.ResponseDelay, nameof(ResponseDelayInput));
        ValidateInput(SlaveIdInput, ModbusSlaveInputId.SlaveId, nameof(SlaveIdInput));
        int res = ValidateStartAddress();

        // A failed address becomes 0 rather than -1. A later CommitStartAddress therefore asks the
        // tag service to move tags from 0.
        ValidStartAddress = res >= 0 ? res : 0;
    }

    /// <summary>
    /// Validates in two stages. An empty or whitespace input records its error and returns -1.
    /// Otherwise the address is parsed, and if an address was already accepted, the tag service
    /// must confirm that the tags can move from the old address to the new one. For example, with
    /// ValidStartAddress 100 and input "200", the method returns 200 only if CanChangeStartAddress
    /// allows it. The method never changes ValidStartAddress itself; callers decide whether to
    /// apply the result.
    /// </summary>
    private int ValidateStartAddress()
    {
        var res = _validationService.ValidateEmptyOrWhitespace(StartAddressInput, ModbusSlaveUILabels.StartAddress);

        ProcessValidationResult(res, nameof(StartAddressInput));

        if (!res.IsSuccess)
        {
            return -1;
        }

        res = _validationService.ValidateStartAddress(StartAddressInput, ModbusSlaveUILabels.StartAddress);

        int newValidStartAddress = -1;

        // The callback replaces the error entry for the property with two messages: the cause, and
        // a note that the address was not applied.
        ProcessValidationResult(res, nameof(StartAddressInput), (res, errors, propName) =>
        {
            if (!res.IsSuccess)
            {
                errors[propName!] =
                [
                    res.ErrorMessage ?? string.Empty,

                    ValidationMessages.StartAddressNotApplied
                ];
            }
            else
            {
                int parsedAddress = (int)res.ParsedValue!;

                if (ValidStartAddress >= 0)
                {
                    if (!_controller.TagService.CanChangeStartAddress(_model, ValidStartAddress, parsedAddress))
                    {
                        errors[propName!] =
                        [
                            string.Format(TagValidationMessages.InvalidTagRange, 0, ushort.MaxValue),
                            ValidationMessages.StartAddressNotApplied
                        ];
                    }
                    else
                    {
                        newValidStartAddress = parsedAddress;
                    }
                }
                else
                {
                    newValidStartAddress = parsedAddress;
                }
            }
        });

        return newValidStartAddress;
    }

    public void RefreshRegisterMap()
    {
        TryCatch(() =>
        {
            // Rebuilds the whole map from every model tag, then recomputes the tag-level error
            // state.
            RegisterMap?.LoadFromTags(_model.GetAllTags(), GetValidStartAddress(), _model.MaxRegistersCount);

            ValidateTagUpdates();
        });
    }

    /// <summary>
    /// Each setter writes the byte and word pair to the model. After the first assignment, the
    /// model briefly holds the new word order with the previous byte order, until the second
    /// assignment.
    /// </summary>
    private void ApplyModbusOrder(ModbusOrders order)
    {
        switch (order)
        {
            case ModbusOrders.ORDER_SWAP_ALL:

                WordOrderInput = WordOrder.Swap;

                ByteOrderInput = ByteOrder.Swap;

                break;

            case ModbusOrders.ORDER_SWAP_WORDS:

                WordOrderInput = WordOrder.Swap;

                ByteOrderInput = ByteOrder.Native;

                break;

            case ModbusOrders.ORDER_SWAP_BYTES:

                WordOrderInput = WordOrder.Native;

                ByteOrderInput = ByteOrder.Swap;

                break;

            default:

                WordOrderInput = WordOrder.Native;

                ByteOrderInput = ByteOrder.Native;

                break;
        }
    }

    public ICommand ParametersTextPointerReleased { get; }

    private void SetParametersVisible()
    {
        _parametersVisible = !_parametersVisible;
        OnPropertyChanged(nameof(ParametersVisible));
    }

    /// <summary>
    /// A disabled watchdog records a success result, which clears any error shown on the timeout
    /// box.
    /// </summary>
    private void ValidateWatchdogTimeout()
    {
        if (IsWatchdogEnabled)
        {
            ValidateInput(WatchdogTimeoutInput, ModbusSlaveInputId.WatchdogMs, nameof(WatchdogTimeoutInput));
        }
        else
        {
            // if Watchdog is disabled, we can skip validation and clear the error on the corresponding textbox as it doesn't affect the model validity.
            ProcessValidationResult(ParameterValidationResult.Success(WatchdogTimeoutInput), nameof(WatchdogTimeoutInput));
        }
    }

    public RegisterMapViewModel? RegisterMap { get; private set; }

    public bool IsWatchdogEnabled => _model?.IsWatchdogEnabled ?? false;

    public bool IsProtocolEnabled => _model?.IsProtocolEnabled ?? false;

    /// <summary>
    /// Lists every enum value as a picker choice.
    /// </summary>
    public IEnumerable<WordOrder> WordOrderValues => Enum.GetValues(typeof(WordOrder)).Cast<WordOrder>();

    public IEnumerable<ByteOrder> ByteOrderValues => Enum.GetValues(typeof(ByteOrder)).Cast<ByteOrder>();

    /// <summary>
    /// Maps the "none accepted" value of -1 to 0 for tag and map calculations.
    /// </summary>
    public int GetValidStartAddress()
    {
        if (ValidStartAddress < 0)
            return 0;

        return ValidStartAddress;
    }

    public WordOrder WordOrderInput
    {
        get => _wordOrderInput;

        set
        {
            TryCatch(() =>
            {
                // The model is updated before the backing field, so the model receives the new
                // word order together with the current byte order.
                _model?.SetByteWordOrder(ByteOrderInput, value);

                SetProperty(ref _wordOrderInput, value);

                MarkModified();
            });
        }
    }

    public ByteOrder ByteOrderInput
    {
        get => _byteOrderInput;
        set
        {
            TryCatch(() =>
            {
                _model?.SetByteWordOrder(value, WordOrderInput);

                SetProperty(ref _byteOrderInput, value);

                MarkModified();
            });
        }
    }

    /// <summary>
    /// Toggles the flag on the model and notifies the view even when no model is loaded.
    /// </summary>
    [RelayCommand]
    public void EnableModbus()
    {
        TryCatch(() =>
        {
            if (_model is not null)
            {
                _model.IsProtocolEnabled = !_model.IsProtocolEnabled;
            }

            OnPropertyChanged(nameof(IsProtocolEnabled));

            MarkModified();
        });
    }

    [RelayCommand]
    public void EnableWatchdog()
    {
        TryCatch(() =>
        {
            if (_model is not null)
            {
                _model.IsWatchdogEnabled = !_model.IsWatchdogEnabled;
            }

            OnPropertyChanged(nameof(IsWatchdogEnabled));

            // Revalidates the timeout because enabling the watchdog makes its timeout value count.
            ValidateWatchdogTimeout();

            MarkModified();
        });
    }

    [RelayCommand]
    public void CommitSlaveId()
    {
        TryCatch(() =>
        {
            if (_model is not null)
            {
                // The raw text is stored before validation, so the model can hold text that fails
                // validation. The error is reported through ValidateInput.
                _model.SlaveId = SlaveIdInput;
            }

            MarkModified();

            ValidateInput(SlaveIdInput, ModbusSlaveInputId.SlaveId, nameof(SlaveIdInput));
        });
    }

    [RelayCommand]
    public void CommitWatchdogTimeout()
    {
        TryCatch(() =>
        {
            if (_model is not null)
            {
                _model.WatchdogTimeoutMs = WatchdogTimeoutInput;
            }

            MarkModified();

            ValidateWatchdogTimeout();
        });
    }

    [RelayCommand]
    public void CommitResponseDelay()
    {
        TryCatch(() =>
        {
            if (_model is not null)
            {
                _model.ResponseDelayMs = ResponseDelayInput;
            }

            MarkModified();

            ValidateInput(ResponseDelayInput, ModbusSlaveInputId.ResponseDelay, nameof(ResponseDelayInput));
        });
    }

    /// <summary>
    /// On a valid address that differs from a previously accepted one, the tags are first shifted
    /// from the old address to the new one. The address is then stored, and the map is reloaded.
    /// For example, old 100 and new 200 call ApplyNewStartAddress(model, 100, 200). On an invalid
    /// address, the text still goes to the model, but ValidStartAddress and the tags stay
    /// unchanged.
    /// </summary>
    [RelayCommand]
    public void CommitStartAddress()
    {
        TryCatch(() =>
        {
            int newValidStartAddress = ValidateStartAddress();

            if (newValidStartAddress >= 0)
            {
                if (ValidStartAddress >= 0)
                {
                    _controller.TagService.ApplyNewStartAddress(this._model,
                                                                  ValidStartAddress,
                                                                  newValidStartAddress);
                }

                ValidStartAddress = newValidStartAddress;

                if (_model is not null)
                {
                    _model.StartAddress = StartAddressInput;
                }

                MarkModified();

                RefreshRegisterMap();

                RegisterMap?.UpdateDiagnosticAfterLoad();
            }
            else
            {
                if (_model is not null)
                {
                    _model.StartAddress = StartAddressInput;
                }

                MarkModified();
            }
        });
    }

    /// <summary>
    /// Passes only tags whose address is valid. A curFirstAddr of -1 marks a plain add with no
    /// preselected address.
    /// </summary>
    public AddTagsDialogViewModel CreateAddTagsDialogViewModel()
    => _addTagsDialogViewModelFactory.Create(RegisterMap?.Nodes
                                                           .Where(c => c.Tag != null && c.Tag.IsAddressValid)
                                                           .Select(c => c.Tag)
                                                           .ToList()!,
                                             _model?.MaxRegistersCount ?? 0,
                                             GetValidStartAddress(),
                                             curFirstAddr: -1,
                                             RegisterMap?.CurrentAddressFormat ?? 0);

    public AddTagsDialogViewModel CreateInsertTagDialogViewModel()
    {
        // A negative selection is clamped to 0. A null selection stays null and becomes 0 through
        // GetValueOrDefault.
        int? selectedAddress = RegisterMap?.GetSelectedAddress();

        if (selectedAddress < 0)
        {
            selectedAddress = 0;
        }

        return _addTagsDialogViewModelFactory.Create(RegisterMap?.Nodes
                                                               .Where(c => c.Tag != null && c.Tag.IsAddressValid)
                                                               .Select(c => c.Tag)
                                                               .ToList()!,
                                                     _model?.MaxRegistersCount ?? 0,
                                                     minAddr: GetValidStartAddress(),
                                                     curFirstAddr: selectedAddress.GetValueOrDefault(),
                                                     RegisterMap?.CurrentAddressFormat ?? 0);
    }

    public void AddTags(int  firstAddress,
                        string dataType,
                        int tagCount)
    {
        TryCatch(() =>
        {
            // The service returns two tag lists. Item2 is unregistered from the language server
            // before Item1 is registered.
            var tags = _controller.TagService.AddTags(_model,
                                                          firstAddress,
                                                          dataType,
                                                          tagCount,
                                                          GetValidStartAddress());

            _controller.LanguageServer.UnregisterTagList(tags.Item2);

            _controller.LanguageServer.RegisterTagList(tags.Item1);

            // The refresh is posted, so it runs after the current call stack finishes.
            Dispatcher.UIThread.Post(() =>
            {
                RefreshRegisterMap();

                MarkModified();

            }, DispatcherPriority.Normal);
        });
    }

    private void HandleTagUpdates(object? sender, TagFieldChangedEventArgs e)
    {
        TryCatch(() =>
        {
            // The map is refreshed only when the service reports that the update changed
            // something.
            if (_controller.TagService.UpdateTag(_model,
                                                   e.Tag,
                                                   e.NewValue,
                                                   e.UpdateType,
                                                   e.BitIndex))
            {
                Dispatcher.UIThread.Post(() =>
                {
                    RefreshRegisterMap();

                    MarkModified();

                }, DispatcherPriority.Normal);
            }
        });
    }

    private void HandleTagRemoval(object? sender, TagsRemovedEventArgs e)
    {
        TryCatch(() =>
        {
            Dispatcher.UIThread.Post(() =>
            {
                var hasChanged = false;

                foreach (Tag tag in e.Tags)
                {
                    // Because of the |=, any single successful removal triggers one refresh for
                    // the whole batch.
                    hasChanged |= _controller.TagService.UpdateTag(_model,
                                                                            tag,
                                                                            null,
                                                                            TagUpdateType.Delete,
                                                                            e.BitIndex);
                }

                if (!hasChanged)
                {
                    return;
                }

                RefreshRegisterMap();

                MarkModified();

            }, DispatcherPriority.Normal);
        });
    }

    public override bool HasErrors => base.HasErrors || _hasTagErrors;

    /// <summary>
    /// HasErrors is read before _hasTagErrors is changed. As a result, the "error detected" notice
    /// goes out only when no field or tag error existed before. The "all fixed" notice goes out
    /// only when tag errors are cleared, no field errors remain, and a detection was reported
    /// earlier.
    /// </summary>
    private void ValidateTagUpdates()
    {
        if (_model?.GetAllTags()?.Any(x => !_controller.TagService.IsTagAddressValid(x) || x.HasDiagnosticError) == true)
        {
            if (!HasErrors)
            {
                _controller.NotifyValidationErrorDetected(ComponentId);

                _hasNotifiedErrorDetected = true;
            }

            _hasTagErrors = true;
        }
        else
        {
            _hasTagErrors = false;

            if (!HasErrors && _hasNotifiedErrorDetected)
            {
                _controller.NotifyAllValidationErrorsFixed(ComponentId);

                _hasNotifiedErrorDetected = false;
            }
        }
    }

    /// <summary>
    /// Tooltips show the stored validation messages for the matching input.
    /// </summary>
    public object? SlaveIdErrorTooltip => GetSimpleErrorTooltip(nameof(SlaveIdInput));

    public object? ResponseDelayErrorTooltip => GetSimpleErrorTooltip(nameof(ResponseDelayInput));

    public object? StartAddressErrorTooltip => GetSimpleErrorTooltip(nameof(StartAddressInput));

    public object? WatchdogTimeoutErrorTooltip => GetSimpleErrorTooltip(nameof(WatchdogTimeoutInput));
}
