/*
 * Edits a UART configuration through four string inputs: baud rate, parity, data bits and stop
 * bits. Each input writes straight into the loaded model, is checked against a list of allowed
 * names, and then triggers a comparison with the saved snapshot. The allowed lists start from
 * fixed display names. Once a model is loaded, each list is replaced by names from the target's
 * enum table when that table has entries. Loading runs refresh, full validation and the
 * modification check in that order, and every setter does nothing until a model is present.
 */
using System.Diagnostics.CodeAnalysis;
using Modbus.Application.Controllers;
using Modbus.Application.Properties;
using Modbus.Application.Services.Interfaces;
using Modbus.DAL.Contracts;
using Modbus.DAL.InputMapping;
using Modbus.Infrastructure.Presentation.ViewModels.Base;
using EditorModule.MessageSystem;

namespace Modbus.Infrastructure.Presentation.ViewModels;

internal class UartViewModel
    : EditorViewModelBase<Domain.Aggregates.Uart, UartController>
{
    #region Properties

    public IList<string> BaudRates { get; private set; }
    private string _baudRateInput = "9600";
    public string BaudRateInput
    {
        get => _baudRateInput;
        // The setter body is wrapped so any exception goes to the error channel instead of
        // escaping into the binding; the other three inputs follow the same pattern.
        set => TryCatch(() =>
        {
            if (_model == null)
                return;
            // The backing field and the model change together before validation, so an invalid
            // value is still stored and only flagged in _errors; MarkModified then compares the
            // changed model with the snapshot.
            _model.BaudRate = _baudRateInput = value;
            ValidateValue(BaudRateInput, nameof(BaudRateInput), BaudRates,
            ValidationMessages.SelectBaudrateValue);
            MarkModified();
        });
    }

    public IList<string> Parities { get; private set; }
    private string _parityInput = "None";
    public string ParityInput
    {
        get => _parityInput;
        set => TryCatch(() =>
        {
            if (_model == null)
                return;
            _model.Parity = _parityInput = value;
            ValidateValue(ParityInput, nameof(ParityInput), Parities,
                ValidationMessages.SelectParityValue);
            MarkModified();
        });
    }

    public IList<string> DataBits { get; private set; }
    private string _dataBitsInput = "8";
    public string DataBitsInput
    {
        get => _dataBitsInput;
        set => TryCatch(() =>
        {
            if (_model == null)
                return;
            _model.DataBits = _dataBitsInput = value;
            ValidateValue(DataBitsInput, nameof(DataBitsInput), DataBits,
                ValidationMessages.SelectDataBitsValue);
            MarkModified();
        });
    }

    public IList<string> StopBits { get; private set; }
    private string _stopBitsInput = "1";
    public string StopBitsInput
    {
        get => _stopBitsInput;
        set => TryCatch(() =>
        {
            if (_model == null)
                return;
            _model.StopBits = _stopBitsInput = value;
            ValidateValue(StopBitsInput, nameof(StopBitsInput), StopBits,
                ValidationMessages.SelectStopBitsValue);
            MarkModified();
        });
    }

    #endregion

    /// <summary>
    /// Lists start from the fixed display names so the inputs have choices before any model is
    /// loaded.
    /// </summary>
    public UartViewModel(UartController controller, IValidationService validationService, ITargetRepository targetRepository, IErrorChannel errorChannel)
        : base(controller, validationService, errorChannel, targetRepository)
    {
        this.BaudRates = UartInputId.GetDisplayNames(UartInputId.InputId.Baudrate);
        this.Parities = UartInputId.GetDisplayNames(UartInputId.InputId.Parity);
        this.DataBits = UartInputId.GetDisplayNames(UartInputId.InputId.NumDataBits);
        this.StopBits = UartInputId.GetDisplayNames(UartInputId.InputId.NumStopBits);
    }

    /// <summary>
    /// UpdateUIFromModel must run first so that validation below uses the target's lists and the
    /// model's values.
    /// </summary>
    protected override void OnModelLoaded()
    {
        UpdateUIFromModel();
        ValidateAfterLoad();
        MarkModified();
    }

    /// <summary>
    /// A list is replaced only when the target table yields a non-empty name list; otherwise the
    /// constructor's list stays. The inputs are assigned through their setters, so each field is
    /// validated and MarkModified runs once per field.
    /// </summary>
    protected override void UpdateUIFromModel()
    {
        if (_model == null) return;

        if (GetNameListFromEnumArrayForType(UartInputId.InputId.Baudrate, out var baudRates))
        {
            this.BaudRates = baudRates!;
            OnPropertyChanged(nameof(BaudRates));
        }

        if (GetNameListFromEnumArrayForType(UartInputId.InputId.Parity, out var parities))
        {
            this.Parities = parities!;
            OnPropertyChanged(nameof(Parities));
        }

        if (GetNameListFromEnumArrayForType(UartInputId.InputId.NumDataBits, out var dataBits))
        {
            this.DataBits = dataBits!;
            OnPropertyChanged(nameof(DataBits));
        }

        if (GetNameListFromEnumArrayForType(UartInputId.InputId.NumStopBits, out var stopBits))
        {
            this.StopBits = stopBits!;
            OnPropertyChanged(nameof(StopBits));
        }

        BaudRateInput = _model.BaudRate;
        ParityInput = _model.Parity;
        DataBitsInput = _model.DataBits;
        StopBitsInput = _model.StopBits;
    }
    /// <summary>
    /// Looks up names in GetInternalTypeEnums under the enum type name for id. Returns true only
    /// when the table exists, has the key and holds at least one entry; enums is never null
    /// afterwards, but is empty on false.
    /// </summary>
    internal bool GetNameListFromEnumArrayForType(UartInputId.InputId id, [NotNullWhen(true)] out List<string>? enums)
    {
        enums = [];
        var enumsLists = GetInternalTypeEnums();
        if (enumsLists != null && enumsLists.TryGetValue(
            UartInputId.GetEnumTypeName(id),
            out var names) && names.Length > 0)
        {
            foreach (var n in names)
                enums.Add(n.Name!);
            return true;
        }
        return false;
    }

    #region Validation

    /// <summary>
    /// Runs the same list check as the setters for all four fields, using the lists current after
    /// load.
    /// </summary>
    private void ValidateAfterLoad()
    {
        ValidateValue(BaudRateInput, nameof(BaudRateInput), BaudRates,
            ValidationMessages.SelectBaudrateValue);
        ValidateValue(ParityInput, nameof(ParityInput), Parities,
            ValidationMessages.SelectParityValue);
        ValidateValue(DataBitsInput, nameof(DataBitsInput), DataBits,
            ValidationMessages.SelectDataBitsValue);
        ValidateValue(StopBitsInput, nameof(StopBitsInput), StopBits,
            ValidationMessages.SelectStopBitsValue);
    }

    /// <summary>
    /// Old errors for propertyName are cleared first, so a valid value removes a stale entry. An invalid
    /// value gets two messages: the generic not-selected text and the field-specific hint. Unlike
    /// ProcessValidationResult, this path does not notify the controller; it only raises
    /// PropertyChanged for the input and its error tooltip.
    /// </summary>
    private void ValidateValue(string value, string propertyName, IList<string> validList, string errorText)
    {
        _errors.Remove(propertyName);

        if (!ValidateInList(value, validList))
        {
            _errors[propertyName] =
            [
                ValidationMessages.ValueIsNotSelected,
                errorText
            ];
        }

        OnPropertyChanged(propertyName);
        OnPropertyChanged(propertyName.Replace("Input", "ErrorTooltip"));
    }

    private bool ValidateInList(string input, IList<string> validList)
    {
        // Null or empty fails before the lookup; for example, "9600" passes only if the current
        // BaudRates contains that exact string.
        return !string.IsNullOrEmpty(input) && validList.Contains(input);
    }
    #endregion
    #region ToolTips
    /// <summary>
    /// Tooltips are keyed by the input property name, the same key ValidateValue uses in _errors.
    /// </summary>
    public object BaudRateErrorTooltip => GetSimpleErrorTooltip(
        nameof(BaudRateInput)
    );

    public object ParityErrorTooltip => GetSimpleErrorTooltip(
        nameof(ParityInput)
    );
    public object StopBitsErrorTooltip => GetSimpleErrorTooltip(
        nameof(StopBitsInput)
    );

    public object DataBitsErrorTooltip => GetSimpleErrorTooltip(
        nameof(DataBitsInput)
    );
    #endregion
}
