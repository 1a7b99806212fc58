/*
 * View model for a dialog that collects a start address, data type, function and tag count for
 * adding tags to a slave device, and closes its window with true or false as the result. Each
 * change to the address, count or data type reruns both validators. They record per-property
 * errors in _errors and raise the properties the view binds to, so CanCreateTag and the error
 * tooltips stay current. The step commands parse the address together with its hex prefix and
 * write it back in the same form. The number of tags already present, passed in at construction,
 * limits how many more the count may request.
 */
namespace Modbus.Infrastructure.Presentation.ViewModels;

using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;

using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;

using Modbus.Application;
using Modbus.Application.Common.Validation;
using Modbus.Application.Properties;
using Modbus.Application.Services;
using Modbus.Application.Services.Interfaces;
using Modbus.Application.Services.Interfaces.Tags;
using Modbus.Application.Services.Tags;

using Modbus.Infrastructure.Presentation.Enums;
using Modbus.Infrastructure.Presentation.ViewModels.Base;
using Modbus.Infrastructure.Properties;

using EditorModule.MessageSystem;

internal partial class AddTagsSlaveDeviceDialogViewModel : ValidationViewModel
{
    private readonly ITagService _tagService;
    private readonly AddressFormat _addressFormat;
    /// <summary>
    /// Tags already in the register map; ValidateTagCount subtracts this from MaxRegisters to get
    /// the free space.
    /// </summary>
    private readonly int _currentTagCount;

    [ObservableProperty]
    private string _startAddress;

    [ObservableProperty]
    private string _selectedDataType;

    [ObservableProperty]
    private FunctionDropDownItem _selectedFunction;

    [ObservableProperty]
    private string _errorMessage = string.Empty;

    [ObservableProperty]
    private string _helpText = string.Empty;

    [ObservableProperty]
    private string _tagCount = "1";

    /// <summary>
    /// Focus flags set by the got/lost-focus commands; the step buttons show only while their box
    /// has focus.
    /// </summary>
    private bool _tagBoxHasFocus = false;
    private bool _startAddressBoxHasFocus = false;
    /// <summary>
    /// Fallback used by LastStartAddress and LastStartAddressName when the typed address does not
    /// parse.
    /// </summary>
    public int DefaultStartAddress { get; set; }

    public AddTagsSlaveDeviceDialogViewModel(
                IErrorChannel errorChannel,
                IValidationService validationService,
                ITagService tagService,
                int firstAddress,
                AddressFormat addressFormat,
                int currentTagCount) : base(validationService, errorChannel)
    {

        _tagService = tagService;
        _addressFormat = addressFormat;
        _currentTagCount = currentTagCount;

        // Backing fields are assigned directly here, so the generated change hooks do not fire and
        // no validation runs until the user edits a value.
        _startAddress = FormatAddress(firstAddress);
        _selectedDataType = _tagService.TagConfig.DefaultDataType;
        // The initial function is the configured default for the default data type; a null result
        // leaves an item with an empty name and description.
        var function = _tagService.TagConfig.DefaultFunction(_selectedDataType);

        _selectedFunction = new FunctionDropDownItem
        {
            Name = function?.Name ?? string.Empty,
            Description = function?.Description ?? string.Empty,
        };
        ConfirmCommand = new RelayCommand(OnConfirm);
        CancelCommand = new RelayCommand(OnCancel);
        StartAddressBoxLostFocus = new RelayCommand(OnStartAddressBoxLostFocus);
        StartAddressBoxGotFocus = new RelayCommand(OnStartAddressBoxGotFocus);
        StartAddressBoxTextChanged = new RelayCommand(OnStartAddressBoxTextChanged);
        TagCountBoxLostFocus = new RelayCommand(OnTagCountBoxLostFocus);
        TagCountBoxGotFocus = new RelayCommand(OnTagCountBoxGotFocus);
        TagCountBoxTextChanged = new RelayCommand(OnTagCountBoxTextChanged);
    }

    public bool HasExtraErrors => !string.IsNullOrEmpty(ErrorMessage);
    /// <summary>
    /// True only when ErrorMessage is empty and HasErrors is false.
    /// </summary>
    public bool CanCreateTag => !HasExtraErrors && !HasErrors;
    /// <summary>
    /// Step buttons need both a parsable value and focus; for example, text "abc" hides them even
    /// while the box is focused.
    /// </summary>
    public bool TagCountButtonsVisible => IsTagCountAPositiveNumber && _tagBoxHasFocus;
    public bool StartAddressButtonsVisible => IsStartAddressAPositiveNumber.isValid && _startAddressBoxHasFocus;
    public int LastStartAddress
    {
        get
        {
            if (!ValidationService.ParseAddress(StartAddress, out int startAddress))
                return DefaultStartAddress;
            return startAddress;
        }
    }

    public string LastStartAddressName
    {
        get
        {
            if (!ValidationService.ParseAddress(StartAddress, out int startAddress))
                return DefaultStartAddress.ToString();
            // Returns the text as typed, so a hex entry such as "16#FF" keeps its prefix, while
            // the fallback is the default written in decimal.
            return StartAddress;
        }
    }

    public IEnumerable<string> AvailableDataTypes => _tagService.TagConfig.GetAvailableDataTypes();
    public IEnumerable<FunctionDropDownItem> AvailableFunctions =>
        _tagService.TagConfig.GetAvailableFunctions(SelectedDataType)
        .Select(func => new FunctionDropDownItem
        {
            Name = func.Name,
            Description = func.Description
        });

    public bool IsTagCountAPositiveNumber =>
        TagCount != null && ulong.TryParse(TagCount, out _);

    /// <summary>
    /// Parses the address in one of three forms and returns the prefix, so the step commands can
    /// write the same form back: "0x1A" gives (true, 26, "0x"), "16#FF" gives (true, 255, "16#")
    /// and "42" gives (true, 42, null). A bare "0x" or "16#" is too short for the hex branches and
    /// then fails the decimal parse.
    /// </summary>
    public (bool isValid, long? value, string? prefix) IsStartAddressAPositiveNumber
    {
        get
        {
            if (string.IsNullOrEmpty(StartAddress))
            {
                return (false, null, null);
            }

            if (StartAddress.StartsWith("0x") && StartAddress.Length > 2)
            {
                var success = uint.TryParse(StartAddress.Substring(2, StartAddress.Length - 2), NumberStyles.HexNumber,
                    CultureInfo.InvariantCulture, out var u);
                return (success, u, "0x");
            }
            else if (StartAddress.StartsWith("16#") && StartAddress.Length > 3)
            {
                var success = uint.TryParse(StartAddress.Substring(3, StartAddress.Length - 3), NumberStyles.HexNumber,
                    CultureInfo.InvariantCulture, out var u);
                return (success, u, "16#");
            }

            // Without a prefix the text is read as decimal; on failure isValid is false and value
            // is the zero left by TryParse.
            var result = uint.TryParse(StartAddress, out var u1);
            return (result, u1, null);
        }
    }

    public ICommand ConfirmCommand { get; }
    public ICommand CancelCommand { get; }
    public ICommand TagCountBoxLostFocus { get; }
    public ICommand TagCountBoxGotFocus { get; }
    public ICommand TagCountBoxTextChanged { get; }
    public ICommand StartAddressBoxLostFocus { get; }
    public ICommand StartAddressBoxGotFocus { get; }
    public ICommand StartAddressBoxTextChanged { get; }

    private void OnConfirm()
    {
        // The window is found by its DataContext being this instance and is closed with true as
        // the dialog result, posted to the UI thread; without a classic desktop lifetime or a
        // matching window nothing happens.
        if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // Поиск окна по DataContext
            var window = desktop.Windows.FirstOrDefault(w => w.DataContext == this);

            if (window != null)
            {
                Dispatcher.UIThread.Post(() => window.Close(true));
            }
        }
    }

    void OnTagCountBoxLostFocus()
    {
        _tagBoxHasFocus = false;
        OnPropertyChanged(nameof(TagCountButtonsVisible));
    }

    void OnTagCountBoxGotFocus()
    {
        _tagBoxHasFocus = true;
        OnPropertyChanged(nameof(TagCountButtonsVisible));
    }

    void OnTagCountBoxTextChanged()
    {
        OnPropertyChanged(nameof(TagCountButtonsVisible));
    }

    void OnStartAddressBoxLostFocus()
    {
        _startAddressBoxHasFocus = false;
        OnPropertyChanged(nameof(StartAddressButtonsVisible));
    }

    void OnStartAddressBoxGotFocus()
    {
        _startAddressBoxHasFocus = true;
        OnPropertyChanged(nameof(StartAddressButtonsVisible));
    }

    void OnStartAddressBoxTextChanged()
    {
        OnPropertyChanged(nameof(StartAddressButtonsVisible));
    }

    private void OnCancel()
    {
        if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var window = desktop.Windows.FirstOrDefault(w => w.DataContext == this);
            if (window != null)
            {
                Dispatcher.UIThread.Post(() => window.Close(false));
            }
        }
    }

    private string FormatAddress(int address)
    {
        // With AddressFormat.HEX, 255 becomes "16#FF"; otherwise it stays "255".
        if (_addressFormat == AddressFormat.HEX)
        {
            return $"16#{address:X}";
        }
        else
        {
            return $"{address}";
        }
    }

    [RelayCommand]
    private void IncrementTagCount()
    {
        if (long.TryParse(TagCount, out var tagCount))
        {
            TagCount = (tagCount + 1).ToString();
        }
    }

    [RelayCommand]
    private void DecrementTagCount()
    {
        // The > 0 check stops stepping at zero; non-numeric text leaves the count unchanged.
        if (long.TryParse(TagCount, out var tagCount) && tagCount > 0)
        {
            TagCount = (tagCount - 1).ToString();
        }
    }

    /// <summary>
    /// Only a prefix selects uppercase hex output, so (256, "16#") gives "16#100" and (256, null)
    /// gives "256".
    /// </summary>
    private string ConvertToHexIfPrefixExists(long value, string? prefix)
    {
        if (string.IsNullOrEmpty(prefix))
            return value.ToString();
        return prefix + value.ToString("X");
    }
    
    [RelayCommand]
    private void IncrementStartAddress()
    {
        var result = IsStartAddressAPositiveNumber;
        if (result.isValid)
        {
            // Stepping keeps the entered form: "0xFF" becomes "0x100" and "9" becomes "10".
            StartAddress = ConvertToHexIfPrefixExists((long)result.value! + 1, result.prefix);
        }
    }

    [RelayCommand]
    private void DecrementStartAddress()
    {
        var result = IsStartAddressAPositiveNumber;
        // The value > 0 check stops the address at zero.
        if (result.isValid && result.value > 0)
        {
            StartAddress = ConvertToHexIfPrefixExists((long)result.value! - 1, result.prefix);
        }
    }

    public object? TagCountErrorTooltip => GetSimpleErrorTooltip(nameof(TagCount));
    public object? StartAddressErrorTooltip => GetSimpleErrorTooltip(nameof(StartAddress));
    /// <summary>
    /// Builds the tooltip property name for a value property, so "TagCount" gives
    /// "TagCountErrorTooltip"; the validators build the same name inline when they raise the
    /// tooltip change.
    /// </summary>
    public static string GetToolTipPropertyName(string valuePropName)
    {
        return valuePropName + "ErrorTooltip";
    }

    private ParameterValidationResult ValidateStartAddress()
    {
        var propName = nameof(StartAddress);
        // The old entry is removed first, so a value that now passes clears its earlier error.
        _errors.Remove(propName);
        var result = _validationService.ValidateStartAddress(StartAddress,
                ModbusSlaveUILabels.StartAddress);
        if (!result.IsSuccess)
        {
            // Each error entry holds the message first and then the help text.
            _errors[propName] = [result.ErrorMessage ?? string.Empty, result.HelpMessage ?? string.Empty];
            OnErrorsChanged(propName);
            UpdateErrorProperties();
        }

        // Raised on success as well, so the tooltip refreshes after an error is cleared.
        OnPropertyChanged(propName + "ErrorTooltip");

        return result;
    }

    private ParameterValidationResult ValidateTagCount()
    {
        var propName = nameof(TagCount);
        _errors.Remove(propName);
        // The count must be an integer from 1 to MaxRegisters.
        var result = _validationService.ValidateIntegerValue(TagCount, 1, _tagService.TagConfig.MaxRegisters,
            ModbusSlaveUILabels.TagCount);

        if (!result.IsSuccess)
        {
            _errors[propName] = [result.ErrorMessage ?? string.Empty, result.HelpMessage ?? string.Empty];
            OnErrorsChanged(propName);
            UpdateErrorProperties();
        }
        else if ((int)result.ParsedValue > _tagService.TagConfig.MaxRegisters - _currentTagCount)
        {
            // Even within range, the count must fit in the free space: with MaxRegisters 100 and
            // 95 tags present, a count of 6 exceeds 5 and gets the no-space error.
            _errors[propName] =
            [
                TagValidationMessages.NoSpaceForTagsInRegisterMap,
                TagValidationMessages.RemoveTagsHint
            ];
            OnErrorsChanged(propName);
            UpdateErrorProperties();
        }


        OnPropertyChanged(propName + "ErrorTooltip");

        return result;
    }

    public void ValidateInputParameters()
    {
        ErrorMessage = string.Empty;
        HelpText = string.Empty;
        // Both validators run before the check so that each box shows its own error; a failing
        // validator has already raised UpdateErrorProperties, so the early return skips only a
        // repeat.
        var startAddressResult = ValidateStartAddress();
        var tagCountResult = ValidateTagCount();
        if (!tagCountResult.IsSuccess || !startAddressResult.IsSuccess)
        {
            return;
        }

        // Reached only when both checks pass, and refreshes CanCreateTag and the visibility
        // properties after errors were cleared.
        UpdateErrorProperties();
    }

    private void UpdateErrorProperties()
    {
        OnPropertyChanged(nameof(HelpText));
        OnPropertyChanged(nameof(HasExtraErrors));
        OnPropertyChanged(nameof(CanCreateTag));
        OnPropertyChanged(nameof(TagCountButtonsVisible));
        OnPropertyChanged(nameof(StartAddressButtonsVisible));
    }

    /// <summary>
    /// Every edit of the address or count through the generated setter revalidates both fields.
    /// </summary>
    partial void OnStartAddressChanged(string value)
    {
        ValidateInputParameters();
    }

    partial void OnSelectedDataTypeChanged(string value)
    {
        // The function list depends on the data type, so its change is raised first.
        OnPropertyChanged(nameof(AvailableFunctions));
        OnPropertyChanged(nameof(SelectedFunction));
        // A default function for the new type is chosen only when the current selection has no
        // name; otherwise the existing selection is kept.
        if (string.IsNullOrEmpty(SelectedFunction?.Name))
        {
            var function = _tagService.TagConfig.DefaultFunction(_selectedDataType);
            SelectedFunction = new FunctionDropDownItem
            {
                Name = function?.Name ?? string.Empty,
                Description = function?.Description ?? string.Empty,
            };
        }
        ValidateInputParameters();
    }

    partial void OnTagCountChanged(string value)
    {
        ValidateInputParameters();
    }
}
