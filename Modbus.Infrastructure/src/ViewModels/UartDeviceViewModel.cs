/*
 * Edits a serial line's transmission mode, baud rate, parity, data bits and stop bits. Each option
 * list is first filled with display names from input-id metadata. On load, a list is replaced by
 * enum type names from GetInternalTypeEnums when that lookup finds any. Every input setter writes
 * to the model, checks that the value is in its list, records or clears an error and marks the
 * editor modified. The serial master controller hears about changes only when the editor closes,
 * through the current snapshot.
 */
using Modbus.Application;
using Modbus.Application.Controllers;
using Modbus.Application.Services.Interfaces;
using Modbus.DAL.Contracts;
using Modbus.DAL.InputMapping;
using Modbus.Domain.Aggregates;
using Modbus.Infrastructure.Presentation.ViewModels.Base;
using System;
using System.Collections.Generic;
using EditorModule.MessageSystem;

namespace Modbus.Infrastructure.Presentation.ViewModels
{
    internal class UartDeviceViewModel : EditorViewModelBase<UartDevice, UartDeviceController>
    {
        /// <summary>
        /// This controller is kept only so the closing notification can reach the serial master.
        /// </summary>
        private readonly ModbusMasterSerialController _masterController;

        /// <summary>
        /// These defaults are displayed only until a model loads. Setters ignore every value while
        /// the model is null, so nothing can change them before then.
        /// </summary>
        private string _transmissionModeInput = "RTU";
        private string _baudRateInput = "9600";
        private string _parityInput = "None";
        private string _dataBitsInput = "8";
        private string _stopBitsInput = "1";

        // View Model Properties
        public IList<string> TransmissionModes { get; private set; }

        public string TransmissionModeInput
        {
            get => _transmissionModeInput;
            // The value goes into the backing field and the model in one statement, and only then
            // is it checked, so a value outside the list is still stored. The change notification
            // for this property comes from ValidateValue, not from the setter itself.
            set
            {
                TryCatch(() =>
                {
                    if (_model is not null)
                    {
                        _model.TransmissionMode = _transmissionModeInput = value;
                        ValidateValue(TransmissionModeInput, nameof(TransmissionModeInput), TransmissionModes, Application.Properties.ValidationMessages.SelectTransmissionModeValue);
                        MarkModified();
                    }
                });
            }
        }

        public IList<string> BaudRates { get; private set; }

        public string BaudRateInput
        {
            get => _baudRateInput;
            set
            {
                TryCatch(() =>
                {
                    if (_model is not null)
                    {
                        // This setter works like the transmission mode setter, except that it
                        // checks against BaudRates; the other setters below follow the same
                        // pattern with their own lists.
                        _model.BaudRate = _baudRateInput = value;
                        ValidateValue(BaudRateInput, nameof(BaudRateInput), BaudRates, Application.Properties.ValidationMessages.SelectBaudrateValue);
                        MarkModified();
                    }
                });
            }
        }

        public IList<string> Parities { get; private set; }

        public string ParityInput
        {
            get => _parityInput;
            set
            {
                TryCatch(() =>
                {
                    if (_model is not null)
                    {
                        _model.Parity = _parityInput = value;
                        ValidateValue(ParityInput, nameof(ParityInput), Parities, Application.Properties.ValidationMessages.SelectParityValue);
                        MarkModified();
                    }
                });
            }
        }

        public IList<string> DataBits { get; private set; }

        public string DataBitsInput
        {
            get => _dataBitsInput;
            set
            {
                TryCatch(() =>
                {
                    if (_model is not null)
                    {
                        _model.DataBits = _dataBitsInput = value;
                        ValidateValue(DataBitsInput, nameof(DataBitsInput), DataBits, Application.Properties.ValidationMessages.SelectDataBitsValue);
                        MarkModified();
                    }
                });
            }
        }

        public IList<string> StopBits { get; private set; }

        public string StopBitsInput
        {
            get => _stopBitsInput;
            set
            {
                TryCatch(() =>
                {
                    if (_model is not null)
                    {
                        _model.StopBits = _stopBitsInput = value;
                        ValidateValue(StopBitsInput, nameof(StopBitsInput), StopBits, Application.Properties.ValidationMessages.SelectStopBitsValue);
                        MarkModified();
                    }
                });
            }
        }

        public UartDeviceViewModel(
            UartDeviceController controller,
            ModbusMasterSerialController masterController,
            IValidationService validationService,
            ITargetRepository targetRepository,
            IErrorChannel errorChannel)
            : base(controller, validationService, errorChannel, targetRepository)
        {
            _masterController = masterController;

            // Initialize combo box options from InputId metadata (single source of truth)
            TransmissionModes = UartDeviceInputId.GetDisplayNames(UartDeviceInputId.InputId.TransmissionMode);
            // The lists are filled here so the choices always have options, even when the enum
            // lookup in UpdateUIFromModel finds nothing and leaves them unchanged.
            BaudRates = UartDeviceInputId.GetDisplayNames(UartDeviceInputId.InputId.Baudrate);
            Parities = UartDeviceInputId.GetDisplayNames(UartDeviceInputId.InputId.Parity);
            DataBits = UartDeviceInputId.GetDisplayNames(UartDeviceInputId.InputId.NumDataBits);
            StopBits = UartDeviceInputId.GetDisplayNames(UartDeviceInputId.InputId.NumStopBits);
        }

        /// <summary>
        /// The order matters: fill the lists and inputs, check them all, then mark the editor
        /// modified.
        /// </summary>
        protected override void OnModelLoaded()
        {
            UpdateUIFromModel();
            ValidateAfterLoad();
            MarkModified();
        }

        protected override void UpdateUIFromModel()
        {
            if (_model is null)
                return;

            // A list is replaced only when the lookup returns true. For example, if no enum types
            // are found for Parity, Parities keeps its display names from the constructor.
            if (GetNameListFromEnumArrayForType(UartDeviceInputId.InputId.Baudrate, out var baudRateArray)) 
                BaudRates = baudRateArray;
            if (GetNameListFromEnumArrayForType(UartDeviceInputId.InputId.Parity, out var parityArray)) 
                Parities = parityArray;
            if (GetNameListFromEnumArrayForType(UartDeviceInputId.InputId.NumDataBits, out var dataBitsArray)) 
                DataBits = dataBitsArray;
            if (GetNameListFromEnumArrayForType(UartDeviceInputId.InputId.NumStopBits, out var stopBitsArray)) 
                StopBits = stopBitsArray;
            if (GetNameListFromEnumArrayForType(UartDeviceInputId.InputId.TransmissionMode, out var transmissionModes)) 
                TransmissionModes = transmissionModes;
            OnPropertyChanged(nameof(BaudRates));
            OnPropertyChanged(nameof(Parities));
            OnPropertyChanged(nameof(DataBits));
            OnPropertyChanged(nameof(StopBits));
            OnPropertyChanged(nameof(TransmissionModes));

            // All lists are replaced before any value is assigned, so each setter validates
            // against the final list. Each assignment also marks the editor modified.
            BaudRateInput = _model.BaudRate;
            ParityInput = _model.Parity;
            DataBitsInput = _model.DataBits;
            StopBitsInput = _model.StopBits;
            TransmissionModeInput = _model.TransmissionMode;
        }

        #region WF API surface

        /// <summary>
        /// The notification is sent only when a snapshot exists, and it is sent before
        /// base.OnClosing runs.
        /// </summary>
        public override void OnClosing()
        {
            // Notify MasterVM (truth holder) of our domain changes when we close.
            // This captures lazy validation changes (e.g., TransmissionModeInput)
            // that aren't explicitly committed by user input.
            if (_snapshot is not null)
            {
                _masterController.NotifyDeviceChanged(_snapshot);
            }
            
            base.OnClosing();
        }
        #endregion

        #region helpers

        /// <summary>
        /// The enum type array is looked up by the type name mapped to the id, and each entry's
        /// Name is collected in array order. The method returns false when the dictionary is null,
        /// the key is missing or the array is empty.
        /// </summary>
        internal bool GetNameListFromEnumArrayForType(UartDeviceInputId.InputId id, out List<string> enums)
        {
            // The out list is always assigned, so callers get an empty list rather than null when
            // the method returns false.
            enums = [];

            var internalEnums = GetInternalTypeEnums();
            if (internalEnums is not null && internalEnums.TryGetValue(UartDeviceInputId.GetEnumTypeName(id), out var enumEntries) && enumEntries.Length > 0)
            {
                foreach (var entry in enumEntries)
                {
                    enums.Add(entry.Name);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each current input is checked again against its current list, so values held by the
        /// model but missing from the list keep their errors.
        /// </summary>
        private void ValidateAfterLoad()
        {
            ValidateValue(BaudRateInput, nameof(BaudRateInput), BaudRates, Application.Properties.ValidationMessages.SelectBaudrateValue);
            ValidateValue(ParityInput, nameof(ParityInput), Parities, Application.Properties.ValidationMessages.SelectParityValue);
            ValidateValue(DataBitsInput, nameof(DataBitsInput), DataBits, Application.Properties.ValidationMessages.SelectDataBitsValue);
            ValidateValue(StopBitsInput, nameof(StopBitsInput), StopBits, Application.Properties.ValidationMessages.SelectStopBitsValue);
            ValidateValue(TransmissionModeInput, nameof(TransmissionModeInput), TransmissionModes, Application.Properties.ValidationMessages.SelectTransmissionModeValue);
        }

        /// <summary>
        /// Any old error is cleared first, so a valid value ends with no entry. An invalid one gets
        /// two messages: the general not-selected text, then the field-specific one.
        /// </summary>
        private void ValidateValue(string value, string propertyName, IList<string> validList, string errorText)
        {
            // Should remove the error if it exists, because user has committed a new value (maybe the same as before)
            _errors.Remove(propertyName);

            if (!ValidateInList(value, validList))
                _errors[propertyName] = new List<string>() { Application.Properties.ValidationMessages.ValueIsNotSelected, errorText };

            // The notification is raised whether or not the value passed, so bindings on the input
            // property and its error tooltip refresh after every check.
            OnPropertyChanged(propertyName);
            OnPropertyChanged(propertyName.Replace("Input", "ErrorTooltip"));
        }

        private bool ValidateInList(string input, IList<string> validList)
        {
            // Null or empty input always fails. Otherwise the list's Contains decides, so for
            // example "9600 " with a trailing space does not match "9600".
            return !string.IsNullOrEmpty(input) && validList.Contains(input);
        }

        #endregion

        #region properties
        /// <summary>
        /// Each tooltip reads the errors stored under its input property's name by ValidateValue.
        /// </summary>
        public object TransmissionModeErrorTooltip => GetSimpleErrorTooltip(nameof(TransmissionModeInput));
        public object BaudRateErrorTooltip => GetSimpleErrorTooltip(nameof(BaudRateInput));
        public object ParityErrorTooltip => GetSimpleErrorTooltip(nameof(ParityInput));
        public object StopBitsErrorTooltip => GetSimpleErrorTooltip(nameof(StopBitsInput));
        public object DataBitsErrorTooltip => GetSimpleErrorTooltip(nameof(DataBitsInput));
        #endregion
    }
}
