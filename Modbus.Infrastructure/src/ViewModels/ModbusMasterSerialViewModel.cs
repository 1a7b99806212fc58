/*
 * Edits a serial master model through string input fields. On load, the model's pause, timeout and
 * retry values are copied into observable input properties and validated, and a device map view
 * model is built and filled from the model's devices. Each Commit command writes one input back
 * into the model, marks the editor modified and revalidates that field. Toggle commands flip flags
 * on the model and raise change notification by hand, because those properties read straight
 * through to the model. Scrolling runs LoadMoreCells, which asks the device map to extend itself
 * while IsLoadingMore guards against overlap.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Modbus.Application.Controllers;
using Modbus.Application.Services.Interfaces;
using Modbus.DAL.Contracts;
using Modbus.DAL.InputMapping;
using Modbus.Domain.Aggregates;
using Modbus.Infrastructure.Presentation.Factories.Interfaces;
using Modbus.Infrastructure.Presentation.ViewModels.Base;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows.Input;
using EditorModule.MessageSystem;

namespace Modbus.Infrastructure.Presentation.ViewModels
{
    internal partial class ModbusMasterSerialViewModel : EditorViewModelBase<ModbusMasterSerial, ModbusMasterSerialController>
    {
        /// <summary>
        /// The view can only read this; SetParametersVisible is the one place that changes it, and
        /// it raises the notification itself.
        /// </summary>
        public bool ParametersVisible
        {
            get { return _parametersVisible; }
        }
        /// <summary>
        /// Starts true, so the parameters panel opens expanded.
        /// </summary>
        private bool _parametersVisible = true;

        /// <summary>
        /// Used only to build the device map in OnModelLoaded, as is the session storage service
        /// below.
        /// </summary>
        private readonly ITreeDataGridColumnFactory _columnFactory;
        private readonly ISessionStorageService _sessionStorageService;
        public ModbusMasterSerialViewModel(
            IValidationService validationService,
            ModbusMasterSerialController controller,
            ITreeDataGridColumnFactory columnFactory,
            ITargetRepository targetRepository,
             ISessionStorageService sessionStorageService,
             IErrorChannel errorChannel)
        :
            base(controller, validationService, errorChannel, targetRepository)
        {
            _columnFactory = columnFactory;
            _sessionStorageService = sessionStorageService;

            // This is the scroll-triggered load; CanLoadMoreCells and the IsLoadingMore guard keep
            // one extension running at a time.
            LoadMoreCellsCommand = new AsyncRelayCommand(LoadMoreCells, CanLoadMoreCells); 
            ParametersTextPointerReleased = new RelayCommand(SetParametersVisible);
        }

        private bool _isLoadingMore;
        /// <summary>
        /// This is true for the whole awaited extension and reset in a finally block, so a throwing
        /// ExtendMapAsync does not block later scroll loads.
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
            // Returns without work before a model is loaded or while another load is in flight, so
            // repeated scroll events during one await do not start a second extension.
            if (_model == null || IsLoadingMore) return;

            IsLoadingMore = true;
            try
            {
                // DeviceMap stays null until OnModelLoaded runs; the flag is still cleared in that
                // case.
                if (DeviceMap != null)
                    await DeviceMap.ExtendMapAsync();
            }
            finally
            {
                IsLoadingMore = false;
            }
        }

        #region EditorViewModelBase оверрайды
        /// <summary>
        /// Copies the model values into the bound input strings, and the generated setters raise
        /// change notification so the text boxes refresh. Does nothing when no model is loaded.
        /// </summary>
        protected override void UpdateUIFromModel()
        {
            if (_model == null) return;

            InterrequestPauseInput = _model.InterrequestPause;
            ResponseTimeoutInput = _model.ResponseTimeout;
            RetryCountInput = _model.RetryCount;
        }


        /// <summary>
        /// Order matters here. The inputs are filled before ValidateAfterLoad reads them, and
        /// DeviceMap must exist before RefreshDevicesList, whose null-conditional call would
        /// otherwise do nothing. DeviceMap has a plain private setter, so its change is announced
        /// by hand.
        /// </summary>
        protected override void OnModelLoaded() 
        { 
            UpdateUIFromModel();
            ValidateAfterLoad();
            DeviceMap = new MasterSerialDeviceMapViewModel(_columnFactory, _errorChannel, ComponentId, _sessionStorageService);
            OnPropertyChanged(nameof(DeviceMap));
            RefreshDevicesList();


            MarkModified();
        }
        /// <summary>
        /// After the base applies the new model, the device map is reloaded so its rows match the
        /// snapshot's devices.
        /// </summary>
        public override void UpdateSnapshot(ModbusMasterSerial model)
        {
            base.UpdateSnapshot(model);
            RefreshDevicesList(); // ← Обновляем список устройств
        }


        /// <summary>
        /// Checks all three inputs right after load, so errors in stored values show before the
        /// user edits anything.
        /// </summary>
        private void ValidateAfterLoad()
        {
            // === Валидируем поля ввода ===
            ValidateInput(ResponseTimeoutInput, ModbusMasterSerialInputId.ResponseTimeout, nameof(ResponseTimeoutInput)); //2
            ValidateInput(InterrequestPauseInput, ModbusMasterSerialInputId.InterrequestPause, nameof(InterrequestPauseInput)); //4
            ValidateInput(RetryCountInput, ModbusMasterSerialInputId.RetryCount, nameof(RetryCountInput)); //3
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
        /// Pushes the model's stored link, timeout and retry count to the controller before the
        /// base closing logic runs.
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
        /// When DeviceMap is null, the null-conditional call skips evaluating its argument, so the
        /// model is not touched.
        /// </summary>
        private void RefreshDevicesList()
        {
            DeviceMap?.LoadDevices(_model!.Devices);
        }
        /// <summary>
        /// Lets other code reload the map after device parameters change; it reuses the full
        /// reload.
        /// </summary>
        public void UpdateDeviceParameters()
        {
            RefreshDevicesList();
        }
        #endregion DeviceMapPanel

        #region Device map panels
        public MasterSerialDeviceMapViewModel DeviceMap { get; private set; }

        #endregion SerialPortView Map  
          

        #region Field Editing
        /// <summary>
        /// Computed from the model with no backing field, so EnableProtocol must raise its change
        /// notification. Returns false when no model is loaded.
        /// </summary>
        public bool IsProtocolEnabled
        {
            get => _model?.IsProtocolEnabled ?? false;
        }

        [ObservableProperty]
        private string _retryCountInput = string.Empty;

        [ObservableProperty]
        private string _responseTimeoutInput = string.Empty;

        [ObservableProperty]
        private string _interrequestPauseInput = string.Empty;

        /// <summary>
        /// This toggles rather than sets: each call flips the flag, so true becomes false.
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
        /// The raw input string is written to the model before validation runs. The model and
        /// controller therefore receive the value whether or not it passes, and validation only
        /// updates the error state.
        /// </summary>
        [RelayCommand]
        public void CommitRetryCount() => TryCatch(() =>
        {
            EnsureModelLoaded();
            _model!.RetryCount = RetryCountInput;
            // The controller receives both current input values, timeout and retry count,
            // together.
            _controller.NotifyCommunicationParametersChanged(_model.Link, ResponseTimeoutInput, RetryCountInput);
            MarkModified();
            ValidateInput(RetryCountInput, ModbusMasterSerialInputId.RetryCount, nameof(RetryCountInput)); //3
        });

        [RelayCommand]
        public void CommitResponseTimeout() => TryCatch(() =>
        {
            EnsureModelLoaded();
            _model!.ResponseTimeout = ResponseTimeoutInput;
            _controller.NotifyCommunicationParametersChanged(_model.Link, ResponseTimeoutInput, RetryCountInput);
            MarkModified();
            ValidateInput(ResponseTimeoutInput, ModbusMasterSerialInputId.ResponseTimeout, nameof(ResponseTimeoutInput)); //2
        });

        /// <summary>
        /// Unlike the other commits, the pause is only stored in the model; the controller is not
        /// notified.
        /// </summary>
        [RelayCommand]
        public void CommitInterrequestPause() => TryCatch(() =>
        {
            EnsureModelLoaded();
            _model!.InterrequestPause = InterrequestPauseInput;

            MarkModified();
            ValidateInput(InterrequestPauseInput, ModbusMasterSerialInputId.InterrequestPause, nameof(InterrequestPauseInput)); //4
        });



        /// <summary>
        /// Each tooltip and its ValidateInput call use nameof of the same input property, so the
        /// lookup key stays consistent after a rename.
        /// </summary>
        public object? ResponseTimeoutErrorTooltip => GetSimpleErrorTooltip(nameof(ResponseTimeoutInput));
        public object? InterrequestPauseErrorTooltip => GetSimpleErrorTooltip(nameof(InterrequestPauseInput));
        public object? RetryCountErrorTooltip => GetSimpleErrorTooltip(nameof(RetryCountInput));

        #endregion
    }
}
