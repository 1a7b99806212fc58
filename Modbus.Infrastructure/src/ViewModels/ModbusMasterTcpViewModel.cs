/*
 * Edits a network master model with the same flow as the serial editor, plus a parallel-polling
 * toggle. On load, the pause, timeout and retry strings are copied into observable inputs and
 * validated against ModbusMasterTcpInputId entries. A device map view model is then built and
 * filled from the model's devices. Commit commands write one input into the model, mark the editor
 * modified and revalidate it. The timeout and retry commits also pass both current values to the
 * controller. Toggles flip model flags and raise notifications by hand, and scroll loading extends
 * the device map under the IsLoadingMore guard.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Modbus.Application.Controllers;
using Modbus.Application.Services.Interfaces;
using Modbus.DAL.Contracts;
using Modbus.DAL.InputMapping;
using Modbus.Domain.Aggregates;
using Modbus.Domain.Aggregates.Base;
using Modbus.Infrastructure.Presentation.Factories.Interfaces;
using Modbus.Infrastructure.Presentation.ViewModels.Base;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows.Input;
using EditorModule.MessageSystem;

namespace Modbus.Infrastructure.Presentation.ViewModels
{
    internal partial class ModbusMasterTcpViewModel : EditorViewModelBase<ModbusMasterTcp, ModbusMasterTcpController>
    {
        /// <summary>
        /// The view can only read this; SetParametersVisible is the one place that flips it and
        /// raises the notification.
        /// </summary>
        public bool ParametersVisible 
        { 
            get { return _parametersVisible; } 
        }
        /// <summary>
        /// Starts true, so the parameters panel is expanded at first.
        /// </summary>
        private bool _parametersVisible = true;


        /// <summary>
        /// Held only to construct the device map in OnModelLoaded, together with the session
        /// storage service.
        /// </summary>
        private readonly ITreeDataGridColumnFactory _columnFactory;
        private readonly ISessionStorageService _sessionStorageService;
        public ModbusMasterTcpViewModel(IValidationService validationService,
                                        ModbusMasterTcpController controller,
                                        ITreeDataGridColumnFactory columnFactory,
                                        ITargetRepository targetRepository,
                                        ISessionStorageService sessionStorageService,
                                        IErrorChannel errorChannel)
        : base(controller, validationService, errorChannel, targetRepository)
        {
            _columnFactory = columnFactory;
            _sessionStorageService = sessionStorageService;

            // This command runs on scroll; CanLoadMoreCells and the guard inside LoadMoreCells
            // keep one extension at a time.
            LoadMoreCellsCommand = new AsyncRelayCommand(LoadMoreCells, CanLoadMoreCells);
            ParametersTextPointerReleased = new RelayCommand(SetParametersVisible);

        }
        #region Scroll
        private bool _isLoadingMore;
        /// <summary>
        /// This is true for the whole awaited extension and cleared in a finally block, so a failed
        /// ExtendMapAsync does not block further loads.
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

                    // Синхронизация состояния команды
                    (LoadMoreCellsCommand as AsyncRelayCommand)?.NotifyCanExecuteChanged();
                }
            }
        }
        public ICommand LoadMoreCellsCommand { get; }
        private bool CanLoadMoreCells() => !IsLoadingMore;
        private async Task LoadMoreCells()
        {
            // Skips work before a model exists or while a previous load is still awaiting, so a
            // burst of scroll events triggers one extension.
            if (_model == null || IsLoadingMore) return;

            IsLoadingMore = true;
            try
            {
                // DeviceMap is null until OnModelLoaded; the flag is reset in that case too.
                if(DeviceMap != null) 
                    await DeviceMap.ExtendMapAsync(); 
            }
            finally
            {
                IsLoadingMore = false;
            }
        }
        #endregion Scroll

        #region EditorViewModelBase оверрайды
        /// <summary>
        /// Copies model values into the bound inputs, and the generated setters notify the view.
        /// Does nothing without a model.
        /// </summary>
        protected override void UpdateUIFromModel()
        {
            if (_model == null) return;

            InterrequestPauseInput = _model.InterrequestPause;
            ResponseTimeoutInput = _model.ResponseTimeout;
            RetryCountInput = _model.RetryCount;
        }
        /// <summary>
        /// Inputs are filled before ValidateAfterLoad reads them, and DeviceMap is created before
        /// RefreshDevicesList, which would otherwise skip through its null-conditional call.
        /// DeviceMap's private setter raises no notification, so the change is announced here.
        /// </summary>
        protected override void OnModelLoaded()
        {
            UpdateUIFromModel();
            ValidateAfterLoad();
            DeviceMap = new MasterTcpDeviceMapViewModel(_columnFactory, _errorChannel, ComponentId, _sessionStorageService);
            OnPropertyChanged(nameof(DeviceMap));
            RefreshDevicesList();

            MarkModified();
        }

        /// <summary>
        /// After the base applies the new model, the device map is reloaded from its devices.
        /// </summary>
        public override void UpdateSnapshot(ModbusMasterTcp model)
        {
            base.UpdateSnapshot(model);
            RefreshDevicesList(); // ← Обновляем список устройств
        }


        /// <summary>
        /// Validates the stored values at load, so tooltips report bad saved settings before any
        /// edit.
        /// </summary>
        private void ValidateAfterLoad()
        {
            // === Валидируем поля ввода ===
            ValidateInput(ResponseTimeoutInput, ModbusMasterTcpInputId.ResponseTimeout, nameof(ResponseTimeoutInput)); //2
            ValidateInput(InterrequestPauseInput, ModbusMasterTcpInputId.InterrequestPause, nameof(InterrequestPauseInput)); //5
            ValidateInput(RetryCountInput, ModbusMasterTcpInputId.RetryCount, nameof(RetryCountInput)); //4
        }
        #endregion

        #region ParametersVisible
        public ICommand ParametersTextPointerReleased { get; }
        private void SetParametersVisible()
        {
            _parametersVisible = !_parametersVisible;
            OnPropertyChanged(nameof(ParametersVisible));
        }
        #endregion ParametersVisible


        /// <summary>
        /// Pushes the model's stored link, timeout and retry count to the controller, then runs the
        /// base closing logic.
        /// </summary>
        public override void OnClosing()
        {
            if (_model != null)
            {
                _controller.NotifyCommunicationParametersChanged(_model.Link,
                                                                _model.ResponseTimeout,
                                                                _model.RetryCount);
            }
            base.OnClosing();
        }

        #region DeviceMapPanel
        /// <summary>
        /// If DeviceMap is null, the argument is never evaluated and the model is not read.
        /// </summary>
        private void RefreshDevicesList()
        {
            DeviceMap?.LoadDevices(_model!.Devices);
        }
        /// <summary>
        /// Every call reloads the whole device list from the model.
        /// </summary>
        public void UpdateDeviceParameters(IAggregate slaveDevice)
        {
            RefreshDevicesList();
        }
        #endregion DeviceMapPanel



        #region Device map panels
        public MasterTcpDeviceMapViewModel DeviceMap
        {
            get;
            private set;
        }


        #endregion SerialPortView Map  


        #region Field Editing
        /// <summary>
        /// Computed from the model without a backing field, so EnableProtocol raises its
        /// notification by hand. Returns false when no model is loaded.
        /// </summary>
        public bool IsProtocolEnabled
        {
            get => _model?.IsProtocolEnabled ?? false;
        }
        /// <summary>
        /// Like IsProtocolEnabled, this reads through to the model and returns false without one;
        /// EnableUseParallelPoll raises its notification.
        /// </summary>
        public bool UseParallelPoll
        {
            get => _model?.UseParallelPoll ?? false;
        }

        [ObservableProperty]
        private string _retryCountInput = string.Empty;

        [ObservableProperty]
        private string _responseTimeoutInput = string.Empty;

        [ObservableProperty]
        private string _interrequestPauseInput = string.Empty;

        /// <summary>
        /// This toggles the flag, so invoking it twice restores the original value.
        /// </summary>
        [RelayCommand]
        public void EnableProtocol() => TryCatch(() =>
        {
            EnsureModelLoaded();
            _model!.IsProtocolEnabled = !_model!.IsProtocolEnabled;
            OnPropertyChanged(nameof(IsProtocolEnabled));
            MarkModified();
        });
        /// <summary>
        /// Flips parallel polling on the model. The controller is not notified; the change is only
        /// stored and marked modified.
        /// </summary>
        [RelayCommand]
        public void EnableUseParallelPoll() => TryCatch(() =>
        {
            EnsureModelLoaded();
            _model!.UseParallelPoll = !_model!.UseParallelPoll;
            OnPropertyChanged(nameof(UseParallelPoll));
            MarkModified();
        });


        /// <summary>
        /// The raw string reaches the model and the controller before validation runs, so an
        /// invalid value is still stored and only flagged for RetryCountErrorTooltip.
        /// </summary>
        [RelayCommand]
        public void CommitRetryCount() => TryCatch(() =>
        {
            EnsureModelLoaded();
            _model!.RetryCount = RetryCountInput;
            // The timeout and retry inputs are sent together, so the controller always gets the
            // current pair.
            _controller.NotifyCommunicationParametersChanged(_model.Link, ResponseTimeoutInput, RetryCountInput);
            MarkModified();
            ValidateInput(RetryCountInput, ModbusMasterTcpInputId.RetryCount, nameof(RetryCountInput)); //4
        });


        [RelayCommand]
        public void CommitResponseTimeout() => TryCatch(() =>
        {
            EnsureModelLoaded();
            _model!.ResponseTimeout = ResponseTimeoutInput;
            _controller.NotifyCommunicationParametersChanged(_model.Link, ResponseTimeoutInput, RetryCountInput);
            MarkModified();
            ValidateInput(ResponseTimeoutInput, ModbusMasterTcpInputId.ResponseTimeout, nameof(ResponseTimeoutInput)); //2
        });

        /// <summary>
        /// The pause is only stored in the model; unlike the timeout and retry commits, the
        /// controller is not told.
        /// </summary>
        [RelayCommand]
        public void CommitInterrequestPause() => TryCatch(() =>
        {
            EnsureModelLoaded();
            _model!.InterrequestPause = InterrequestPauseInput;
            MarkModified();
            ValidateInput(InterrequestPauseInput, ModbusMasterTcpInputId.InterrequestPause, nameof(InterrequestPauseInput)); //5
        });



        /// <summary>
        /// The tooltips and ValidateInput both use nameof of the input property, so the error
        /// lookup key stays in step after a rename.
        /// </summary>
        public object? ResponseTimeoutErrorTooltip => GetSimpleErrorTooltip(nameof(ResponseTimeoutInput));
        public object? InterrequestPauseErrorTooltip => GetSimpleErrorTooltip(nameof(InterrequestPauseInput));
        public object? RetryCountErrorTooltip => GetSimpleErrorTooltip(nameof(RetryCountInput));

        #endregion
    }
}
