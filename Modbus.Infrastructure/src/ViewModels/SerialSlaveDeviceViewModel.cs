/*
 * Edits a serial slave device on top of the shared slave-device base class. When the model is
 * ready, it copies slave id, comment, poll period, response timeout and retry count into the input
 * properties, restores a saved comment-box height from session storage and then reapplies the
 * master's visual settings. The validation hooks check each numeric field against the serial slave
 * input-id table. The IP address and port hooks are left empty, because a serial link has neither.
 * The base class decides when these hooks run.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Modbus.Application;
using Modbus.Application.Controllers;
using Modbus.Application.Services.Interfaces;
using Modbus.DAL.Contracts;
using Modbus.DAL.InputMapping;
using Modbus.Infrastructure.Presentation.Builders;
using Modbus.Infrastructure.Presentation.Factories.Interfaces;
using Modbus.Infrastructure.Presentation.ViewModels.Base;
using System.Diagnostics.CodeAnalysis;
using Modbus.Application.Properties;
using EditorModule.MessageSystem;

namespace Modbus.Infrastructure.Presentation.ViewModels
{
    internal class SerialSlaveDeviceViewModel : SlaveDeviceBaseViewModel<SerialSlaveDeviceController>
    {
        /// <summary>
        /// All dependencies pass unchanged to the base class; the serial master controller is the
        /// one paired with this device type.
        /// </summary>
        public SerialSlaveDeviceViewModel(
                    // View Model Dependencies             
            IAddTagsDialogViewModelFactory addTagsDialogViewModelFactory,
                    //Application Dependencies     
            IValidationService validationService,
            SerialSlaveDeviceController controller,
            ModbusMasterSerialController masterController,
            ITagMapBuilder tagMapBuilder,
            ITreeDataGridColumnFactory columnFactory,
            ITargetRepository targetRepository,
            ISessionStorageService sessionStorageService,
            IErrorChannel errorChannel) :
            base(addTagsDialogViewModelFactory, validationService, controller, masterController, tagMapBuilder, columnFactory, targetRepository, sessionStorageService, errorChannel)
        {
            // Already initialized in the base class
        }

        /// <summary>
        /// Update the UI after model has been initialized
        /// </summary>
        protected override void UpdateUIFromModel()
        {
            // Without a loaded model there is nothing to copy, so the inputs keep whatever values
            // they already hold.
            if (_model is null) 
                return;

            // Restore CommentBox height from session storage (Visual only, not a domain property)
            var savedHeight = _sessionStorageService.GetAsInt(_model.ComponentUId, SessionConstants.CommentBoxHeight);
            // The pattern 'is > 0' also rejects null, so a missing entry, 0 or a negative height
            // leaves the current height as it is; for example, a stored 0 changes nothing.
            if (savedHeight is > 0)
            {
                _commentBoxHeight = savedHeight.Value;
            }

            // These lines copy domain values into the editable inputs. The comment is shown as
            // stored and is not checked by any hook in this class.
            SlaveIdInput = _model.SlaveId;
            CommentInput = _model.Comment;
            PollPeriodInput = _model.PollPeriod;
            ResponseTimeoutInput = _model.ResponseTimeout;
            RetryCountInput = _model.RetryCount;

            // Restore ModbusMaster visual settings
            ApplyMasterSettings();
        }

        /// <summary>
        /// Left empty because a serial device has no IP address, so this class never records an IP
        /// error.
        /// </summary>
        protected override void ValidateIpAddress()
        {
            // Serial communication. No IP address. Do nothing
        }

        protected override void ValidateSlaveId()
        {
            // The serial input-id table, not the TCP one, defines what counts as a valid id; the
            // error is stored under the input property's name.
            ValidateInput(SlaveIdInput, SerialSlaveDeviceInputId.SlaveId, nameof(SlaveIdInput));
        }

        protected override void ValidatePollPeriod()
        {
            ValidateInput(PollPeriodInput, SerialSlaveDeviceInputId.PollPeriod, nameof(PollPeriodInput));
        }

        /// <summary>
        /// Left empty because a serial device has no port, so this class never records a port
        /// error.
        /// </summary>
        protected override void ValidatePort()
        {
            // Serial communication. No port. Do nothing
        }

        protected override void ValidateResponseTimeout()
        {
            ValidateInput(ResponseTimeoutInput, SerialSlaveDeviceInputId.ResponseTimeout, nameof(ResponseTimeoutInput));
        }

        protected override void ValidateRetryCount()
        {
            ValidateInput(RetryCountInput, SerialSlaveDeviceInputId.RetryCount, nameof(RetryCountInput));
        }
    }
}
