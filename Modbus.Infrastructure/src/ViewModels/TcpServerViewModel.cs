/*
 * Edits a TCP server's subnet mask, TCP port and maximum connection count. On load it copies the
 * model's three values into observable string inputs, validates all three and marks the editor
 * modified. Each commit command writes the input to the model first and validates afterwards, so a
 * rejected entry is still stored and only flagged. Errors are keyed by input property name, which
 * is also the key each tooltip property uses to read them back.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Modbus.Application.Common.Validation.Models;
using Modbus.Application.Controllers;
using Modbus.Application.Services.Interfaces;
using Modbus.DAL.Contracts;
using Modbus.DAL.InputMapping;
using Modbus.Domain.Aggregates;
using Modbus.Infrastructure.Presentation.ViewModels.Base;
using EditorModule.MessageSystem;

namespace Modbus.Infrastructure.Presentation.ViewModels
{
    internal partial class TcpServerViewModel : EditorViewModelBase<TcpServer, TcpServerController>
    {
        /// <summary>
        /// The toolkit generates SubnetMaskInput with change notification from this field; it stays
        /// empty until a model is loaded.
        /// </summary>
        [ObservableProperty]
        private string _subnetMaskInput = string.Empty;

        [ObservableProperty]
        private string _tcpPortInput = string.Empty;

        [ObservableProperty]
        private string _maxConnectionsInput = string.Empty;

        public TcpServerViewModel(
            TcpServerController controller,
            IValidationService validationService,
            ITargetRepository targetRepository,
            IErrorChannel errorChannel)
            : base(controller, validationService, errorChannel, targetRepository)
        {
        }

        /// <summary>
        /// The inputs must be filled before validation runs, otherwise the empty defaults would be
        /// validated instead of the loaded values.
        /// </summary>
        protected override void OnModelLoaded()
        {
            UpdateUIFromModel();
            ValidateAfterLoad();
            // The editor is marked modified on every load, even when the user has not edited
            // anything.
            MarkModified();
        }

        protected override void UpdateUIFromModel()
        {
            if (_model is null)
                return;

            SubnetMaskInput = _model.SubnetMask;
            TcpPortInput = _model.TcpPort;
            MaxConnectionsInput = _model.MaxConnections;
        }

        /// <summary>
        /// The subnet mask goes through its own validator, while port and connection count use the
        /// generic range check keyed by TCP server input ids.
        /// </summary>
        private void ValidateAfterLoad()
        {
            ValidateSubnetMask(SubnetMaskInput, nameof(SubnetMaskInput));
            ValidateInput(TcpPortInput, TcpServerInputId.TcpPort, nameof(TcpPortInput));
            ValidateInput(MaxConnectionsInput, TcpServerInputId.MaxConnections, nameof(MaxConnectionsInput));
        }

        #region commands

        /// <summary>
        /// The toolkit drops the 'On' prefix and exposes this method as CommitSubnetMaskCommand.
        /// </summary>
        [RelayCommand]
        public void OnCommitSubnetMask()
        {
            // Any exception is handed to TryCatch from the base class; with no model loaded, the
            // command does nothing.
            TryCatch(() =>
            {
                if (_model is not null)
                {
                    // The value is stored before it is checked, so an invalid mask reaches the
                    // model and is only marked with an error.
                    _model.SubnetMask = SubnetMaskInput;
                    ValidateSubnetMask(SubnetMaskInput, nameof(SubnetMaskInput));
                    MarkModified();
                }
            });
        }

        [RelayCommand]
        public void OnCommitTcpPort()
        {
            TryCatch(() =>
            {
                if (_model is not null)
                {
                    // This follows the same order as the subnet mask commit: store first, then
                    // validate and mark modified.
                    _model.TcpPort = TcpPortInput;
                    ValidateInput(TcpPortInput, TcpServerInputId.TcpPort, nameof(TcpPortInput));
                    MarkModified();
                }
            });
        }

        [RelayCommand]
        public void OnCommitMaxConnections()
        {
            TryCatch(() =>
            {
                if (_model is not null)
                {
                    _model.MaxConnections = MaxConnectionsInput;
                    ValidateInput(MaxConnectionsInput, TcpServerInputId.MaxConnections, nameof(MaxConnectionsInput));
                    MarkModified();
                }
            });
        }

        #endregion

        #region validation

        private void ValidateSubnetMask(string input, string propertyName)
        {
            if (_model is null) return;
            // The check is tied to this component's UId, and TcpMasterNetwork.SubnetMaskChannelId is
            // passed as a third argument; the result is then recorded under the given property
            // name.
            var result = _validationService.ValidateSubnetMask(_model.ComponentUId, input, TcpMasterNetwork.SubnetMaskChannelId);
            ProcessValidationResult(result, propertyName);
        }

        #endregion

        #region properties

        /// <summary>
        /// These getters are computed on each read, so a view sees new errors only when it reads
        /// the property again.
        /// </summary>
        public object SubnetMaskErrorTooltip => GetSimpleErrorTooltip(nameof(SubnetMaskInput));

        public object TcpPortErrorTooltip => GetSimpleErrorTooltip(nameof(TcpPortInput));

        public object MaxConnectionsErrorTooltip => GetSimpleErrorTooltip(nameof(MaxConnectionsInput));

        #endregion
    }
}
