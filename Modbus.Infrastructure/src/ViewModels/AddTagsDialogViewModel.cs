/*
 * Backs the dialog that adds several data points at once. The user picks a data type and a count,
 * and the dialog previews the address range the tag allocator would use and checks it against the
 * free register space. Changes to TagCount, SelectedDataType and StartAddress feed
 * OnTagCountChanged and the AddressRange text, and both read IsValidTagCount. That getter writes
 * ErrorMessage and HelpText besides answering, then raises notices for the derived flags. Confirm
 * and Cancel close the owning window with true or false as the dialog result.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using Modbus.Application.Common.Validation;
using Modbus.Application.Properties;
using Modbus.Application.Services;
using Modbus.Application.Services.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EditorModule.MessageSystem;
using Modbus.Application.Services.Interfaces.Tags;
using Modbus.Infrastructure.Presentation.Enums;
using Modbus.Domain.ValueObjects;
using Modbus.Infrastructure.Presentation.ViewModels.Base;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Modbus.Infrastructure.Properties;
using System.Diagnostics.CodeAnalysis;
namespace Modbus.Infrastructure.Presentation.ViewModels;

/// <summary>
/// ViewModel für den Add Tags Dialog
/// </summary>
internal partial class AddTagsDialogViewModel : ValidationViewModel
{
    #region Fields

    private readonly ITagService _tagService;
    private readonly AddressFormat _addressFormat;
    /// <summary>
    /// Upper bound both for the tag count and for how far past StartAddress the allocated block may
    /// reach.
    /// </summary>
    private readonly int _maxRegisters;

    [ObservableProperty]
    private int _startAddress;

    [ObservableProperty]
    private string _errorMessage = string.Empty;

    [ObservableProperty]
    private string _helpText = string.Empty;

    [ObservableProperty]
    private string _selectedDataType = "WORD";

    /// <summary>
    /// Kept as text so partial or invalid input can be shown and validated; every check parses it.
    /// </summary>
    [ObservableProperty]
    private string _tagCount = "1";

    /// <summary>
    /// Set by the focus commands; AreButtonsVisible needs it together with a parsable count.
    /// </summary>
    private bool _tagBoxHasFocus = false;
    #endregion

    #region Constructor

    public AddTagsDialogViewModel(
        IErrorChannel errorChannel,
        IValidationService validationService,
        ITagService tagService,
        IReadOnlyCollection<Tag> existingTags,
        int maxRegisters,
        int startAddress,
        int firstAddress,
        AddressFormat addressFormat) : base(validationService, errorChannel)
    {
        _tagService = tagService;
        _addressFormat = addressFormat;
        _maxRegisters = maxRegisters;

        // A null collection becomes empty, so the allocator preview and the Count check never get
        // null.
        ExistingTags = existingTags ?? [];
        StartAddress = startAddress;
        FirstAddress = firstAddress;

        ConfirmCommand = new RelayCommand(OnConfirm);
        CancelCommand = new RelayCommand(OnCancel);
        TagBoxLostFocus = new RelayCommand(() => OnTagBoxLostFocus());
        TagBoxGotFocus = new RelayCommand(() => OnTagBoxGotFocus());
        TagBoxTextChanged = new RelayCommand(() => OnTagBoxTextChanged());
    }
    #endregion

    #region Properties

    public bool HasExtraErrors => !string.IsNullOrEmpty(ErrorMessage);
    public bool CanCreateTag => !HasExtraErrors && !HasErrors;
    public bool AreButtonsVisible => IsTagCountAPositiveNumber && _tagBoxHasFocus;

    public int FirstAddress { get; set; }

    public bool IsTagCountAPositiveNumber
    {
        get
        {
            // Any text that parses as an unsigned 64-bit number passes, including 0, so this only
            // gates button visibility and does not stand in for IsValidTagCount.
            return ulong.TryParse(TagCount, out _);
        }
    }

    /// <summary>
    /// Prüft ob der Wert korrekt ist
    /// </summary>
    public bool IsValidTagCount
    {
        // Reading this getter has side effects: it rewrites ErrorMessage and HelpText and raises
        // change notices. Every read, including the one in CalculateRange, therefore refreshes the
        // messages.
        get
        {
            if (!int.TryParse(TagCount, out var value))
                return false;

            // The parsed value must print back to the same text, so input such as "007" or "+5" is
            // rejected.
            if (TagCount != value.ToString())
                return false;
            
            if (value > _maxRegisters)
                return false;

            // A negative StartAddress leaves no free register to start from. The error is shown,
            // and the count itself is reported valid only when it is positive.
            if (StartAddress < 0)
            {
                ErrorMessage = ExceptionMessages.NotEnoughFreeRegistersForTags;
                HelpText = string.Empty;
                
                UpdateErrorProperties();

                return value > 0;
            }

            // Asks the allocator where value tags of the selected type would go, starting from
            // StartAddress and aiming at FirstAddress when that is set.
            var (firstAddress, lastAddress) = _tagService.TagAllocator.PreviewAllocationRange(
                ExistingTags,
                SelectedDataType,
                value,
                StartAddress,
                FirstAddress);

            ErrorMessage = string.Empty;
            HelpText = string.Empty;

            // A non-negative FirstAddress is a requested start. Types with alignment 2 reject an
            // odd request such as 5, and if the allocator places the block elsewhere, the
            // requested range is not free.
            if (FirstAddress >= 0)
            {
                if (_tagService.TagConfig.GetAlignment(SelectedDataType) == 2 && (FirstAddress & 1) != 0)
                {
                    ErrorMessage = string.Format(ExceptionMessages.AddressNotValidForTagType, FirstAddress, SelectedDataType);
                    HelpText = TagValidationMessages.TagHelpQuestion;
                }
                else if (firstAddress != FirstAddress)
                {
                    ErrorMessage = ExceptionMessages.NotEnoughFreeRegistersForTagsInRange;
                    HelpText = string.Empty;
                }
            }

            // The block must end before StartAddress + _maxRegisters and within the 16-bit address
            // space, e.g. StartAddress 0 and 100 registers allow a last address of at most 99.
            if (lastAddress >= StartAddress + _maxRegisters || lastAddress > ValidationService.MaxModbusRegistryAddress)
            {
                ErrorMessage = ExceptionMessages.NotEnoughFreeRegistersForTags;
                HelpText = string.Empty;
            }

            // Even without other errors, a map already holding _maxRegisters tags or more has no
            // room left.
            if (string.IsNullOrEmpty(ErrorMessage) && ExistingTags.Count >= _maxRegisters)
            {
                ErrorMessage = ExceptionMessages.NotEnoughFreeRegistersForTags;
                HelpText = string.Empty;
            }

            UpdateErrorProperties();

            // Range errors do not make the count invalid; only a count of zero or less does here.
            return value > 0;
        }
    }
    /// <summary>
    /// The generated setters of ErrorMessage and HelpText do not announce the properties derived
    /// from them, so those are raised here.
    /// </summary>
    void UpdateErrorProperties()
    {
        OnPropertyChanged(nameof(HelpText));
        OnPropertyChanged(nameof(HasExtraErrors));
        OnPropertyChanged(nameof(CanCreateTag));
        OnPropertyChanged(nameof(AreButtonsVisible));
    }

    public IReadOnlyCollection<Tag> ExistingTags { get; init; }
    public IEnumerable<string> AvailableDataTypes => _tagService.TagConfig.GetAvailableDataTypes();

    public string AddressRange => CalculateRange();

    #endregion

    #region Commands

    public ICommand ConfirmCommand { get; }
    public ICommand CancelCommand { get; }
    public ICommand TagBoxLostFocus { get; }
    public ICommand TagBoxGotFocus { get; }
    public ICommand TagBoxTextChanged { get; }

    private void OnConfirm()
    {
        // Closes the window whose DataContext is this view model with true as the result, posted
        // to the UI thread. Outside a classic desktop lifetime, or without such a window, nothing
        // happens.
        if (Avalonia.Application.Current?.ApplicationLifetime is
            IClassicDesktopStyleApplicationLifetime desktop)
        {
            var dialogWindow = desktop.Windows.FirstOrDefault(w => ReferenceEquals(w.DataContext, this));

            if (dialogWindow != null)
            {
                Dispatcher.UIThread.Post(() => dialogWindow.Close(true), DispatcherPriority.Default);
            }
        }
    }

    void OnTagBoxLostFocus()
    {
        _tagBoxHasFocus = false;
        OnPropertyChanged(nameof(AreButtonsVisible));
    }

    void OnTagBoxGotFocus()
    {
        _tagBoxHasFocus = true;
        OnPropertyChanged(nameof(AreButtonsVisible));
    }

    public void OnTagBoxTextChanged()
    {
        OnPropertyChanged(nameof(AreButtonsVisible));
    }

    private void OnCancel()
    {
        if (Avalonia.Application.Current?.ApplicationLifetime is
            IClassicDesktopStyleApplicationLifetime desktop)
        {
            // Same window lookup as OnConfirm, closing with false.
            var dialogWindow = desktop.Windows.FirstOrDefault(w => ReferenceEquals(w.DataContext, this));

            if (dialogWindow != null)
            {
                Dispatcher.UIThread.Post(() => dialogWindow.Close(false), DispatcherPriority.Default);
            }
        }
    }

    #endregion

    #region Private Methods

    private string FormatAddress(int address, AddressFormat format)
    {
        // e.g. 255 becomes "255", "16#FF" or "0xFF"; an unknown format falls back to decimal.
        return format switch
        {
            AddressFormat.DEC => address.ToString(),
            AddressFormat.HEX => $"16#{address:X}",
            AddressFormat.HEX_0x_Prefix => $"0x{address:X}",
            _ => address.ToString()
        };
    }

    private string CalculateRange()
    {
        // Falls back to one tag while the count is invalid; reading IsValidTagCount here also
        // refreshes the error messages.
        var count = IsValidTagCount ? int.Parse(TagCount) : 1;
        var (firstAddress, lastAddress) = _tagService.TagAllocator.PreviewAllocationRange(
            ExistingTags,
            SelectedDataType,
            count,
            StartAddress,
            FirstAddress);

        // When a requested FirstAddress could not be used, the preview still starts there with the
        // allocated length, e.g. request 10 with allocation 20..23 shows 10..13.
        if (FirstAddress >= 0 && firstAddress != FirstAddress)
        {
            return FormatAddress(FirstAddress, _addressFormat)
                + ".."
                + FormatAddress(FirstAddress + lastAddress - firstAddress, _addressFormat);
        }

        if (firstAddress != lastAddress)
        {
            return FormatAddress(firstAddress, _addressFormat)
                + ".."
                + FormatAddress(lastAddress, _addressFormat);
        }

        // A single-register block shows one address.
        return FormatAddress(firstAddress, _addressFormat);
    }

    [RelayCommand]
    private void IncrementTagCount()
    {
        // Text that is not a whole number is left as it is; the new text goes through
        // OnTagCountChanged like typed input.
        if (long.TryParse(TagCount, out var current))
        {
            TagCount = (current + 1).ToString();
        }
    }

    [RelayCommand]
    private void DecrementTagCount()
    {
        // Stops at 0, so this command never makes the count negative.
        if (long.TryParse(TagCount, out var current) && current > 0)
        {
            TagCount = (current - 1).ToString();
        }
    }

    #endregion

    #region Tooltip Bindings

    /// <summary>
    /// Fehlermeldung für das TagCount-Feld.
    /// </summary>
    public object? TagCountErrorTooltip => GetSimpleErrorTooltip(nameof(TagCount));

    #region DataType ObservableProperty Partial Methods

    partial void OnStartAddressChanged(int value)
    {
        OnPropertyChanged(nameof(AddressRange));
    }

    partial void OnSelectedDataTypeChanged(string value)
    {
        OnPropertyChanged(nameof(AddressRange));
        // Alignment and allocation depend on the data type, so the count is validated again
        // against the new type.
        OnTagCountChanged(TagCount);
    }

    partial void OnTagCountChanged(string value)
    {
        // Validation runs in stages. Messages are cleared, and the empty-text check runs first and
        // ends the method on failure. Then the stored TagCount error is dropped and
        // IsValidTagCount is evaluated, which may set a range error while keeping the count valid.
        ErrorMessage = string.Empty;
        HelpText = string.Empty;

        OnPropertyChanged(nameof(HelpText));
        OnPropertyChanged(nameof(HasExtraErrors));
        OnPropertyChanged(nameof(AddressRange));

        const string propertyName = nameof(TagCount);

        var result = ValidateEmptyOrWhitespace(
            value,
            propertyName,
            ModbusSlaveUILabels.TagCount,
            notifyProperty: true);

        // Matches the TagCountErrorTooltip property, so the tooltip re-reads the error.
        var tooltipPropertyName = propertyName + "ErrorTooltip";

        if (!result.IsSuccess)
        {
            ErrorMessage = result.ErrorMessage;

            OnPropertyChanged(nameof(HasErrors));
            OnPropertyChanged(nameof(CanCreateTag));
            OnPropertyChanged(nameof(AreButtonsVisible));

            OnPropertyChanged(tooltipPropertyName);
            return;
        }

        _errors.Remove(propertyName);

        if (!IsValidTagCount)
        {
            // An invalid count replaces any range message left by IsValidTagCount with the
            // invalid-count message and records it under TagCount in _errors.
            if (!string.IsNullOrEmpty(ErrorMessage))
            {
                ErrorMessage = string.Empty;
                OnPropertyChanged(nameof(HasExtraErrors));
            }

            _errors[propertyName] = [TagValidationMessages.InvalidTagCount];
            ErrorMessage = TagValidationMessages.InvalidTagCount;
            OnPropertyChanged(nameof(HasExtraErrors));

            OnPropertyChanged(nameof(HasErrors));
            OnPropertyChanged(nameof(CanCreateTag));
            OnPropertyChanged(nameof(AreButtonsVisible));
        }

        OnPropertyChanged(tooltipPropertyName);
    }

    #endregion

    #endregion
}
