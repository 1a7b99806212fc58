/*
 * Edits the connection, polling and timing settings of a TCP slave device and its tag table. The
 * text inputs mirror model fields, and each Commit command writes one input into the model, marks
 * the editor modified and revalidates it. Load picks a snapshot, then OnModelLoaded fills the
 * inputs, validates them, wires the register map and posts a deferred map reload. Tag edits,
 * removals and additions go through the controller's TagService, then either rebuild the map or
 * refresh its nodes, and end in ValidateTagUpdates. Session storage keeps per-component and
 * per-tag UI state across reloads, such as row height, the last edited tag and address formats.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EditorModule.MessageSystem;
using Modbus.Application;
using Modbus.Application.Controllers.Base;
using Modbus.Application.Services.Interfaces;
using Modbus.Application.Services.Interfaces.Tags;
using Modbus.DAL.Contracts;
using Modbus.Domain.Aggregates;
using Modbus.Domain.Aggregates.Base;
using Modbus.Domain.Enums;
using Modbus.Domain.ValueObjects;
using Modbus.Infrastructure.Presentation.Builders;
using Modbus.Infrastructure.Presentation.Enums;
using Modbus.Infrastructure.Presentation.Events;
using Modbus.Infrastructure.Presentation.Factories.Interfaces;
using Modbus.Infrastructure.Presentation.Views.Dialogs;
using Modbus.Infrastructure.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Modbus.Infrastructure.Presentation.ViewModels.Base
{
    internal abstract partial class SlaveDeviceBaseViewModel<TController> : EditorViewModelBase<TcpSlaveDevice, TController>
        where TController : DomainControllerTagBase
    {
        #region Поля
        protected readonly IAddTagsDialogViewModelFactory _addTagsDialogViewModelFactory;
        /// <summary>
        /// Receives NotifyDeviceChanged when slave id, IP address, port, comment or polling change,
        /// and gets the snapshot when the editor closes.
        /// </summary>
        protected readonly MasterControllerBase _masterController;
        protected readonly ITagMapBuilder _tagMapBuilder;
        protected readonly ITreeDataGridColumnFactory _columnFactory;
        /// <summary>
        /// Keyed by component id for editor state and by tag GUID for a tag's address format.
        /// </summary>
        protected readonly ISessionStorageService _sessionStorageService;

        /// <summary>
        /// Set only by ValidateTagUpdates and folded into HasErrors, so tag table problems count as
        /// editor errors alongside field errors.
        /// </summary>
        private bool _hasTagErrors;
        /// <summary>
        /// Starts visible and is flipped by SetParametersVisible on each pointer release over the
        /// parameters caption.
        /// </summary>
        private bool _parametersVisible = true;
        /// <summary>
        /// Default row height of 48, used until session storage returns a positive stored value for
        /// this component.
        /// </summary>
        protected int _commentBoxHeight = 48;
        #endregion

        #region Конструктор
        public SlaveDeviceBaseViewModel(IAddTagsDialogViewModelFactory addTagsDialogViewModelFactory,
                                        IValidationService validationService,
                                        TController controller,
                                        MasterControllerBase masterController,
                                        ITagMapBuilder tagMapBuilder,
                                        ITreeDataGridColumnFactory columnFactory,
                                        ITargetRepository targetRepository,
                                        ISessionStorageService sessionStorageService,
                                        IErrorChannel errorChannel)
            : base(controller, validationService, errorChannel, targetRepository)
        {
            _addTagsDialogViewModelFactory = addTagsDialogViewModelFactory;
            _tagMapBuilder = tagMapBuilder;
            _masterController = masterController;
            _columnFactory = columnFactory;
            _sessionStorageService = sessionStorageService;
            // Bound in the view; each invocation toggles the parameters panel and raises
            // ParametersVisible.
            ParametersTextPointerReleased = new RelayCommand(SetParametersVisible);
        }
        #endregion

        #region Свойства
        /// <summary>
        /// Set by AddLastTag and cleared by HandleTagAddressLostFocus. While it is true, AddTags
        /// enables a single new tag, and neither AddTags nor HandleTagUpdates stores the last
        /// edited tag.
        /// </summary>
        public bool TagIsBeingAdded { get; set; }
        public bool ParametersVisible => _parametersVisible;
        #endregion

        #region Методы

        #region Переопределяемые
        /// <summary>
        /// In Complex tag-map mode the snapshot is the controller's saved aggregate for this
        /// component. The 'as' cast leaves it null if that aggregate is not a TcpSlaveDevice;
        /// otherwise the model takes its own snapshot. OnClosing later sends this snapshot to the
        /// master.
        /// </summary>
        public override void Load(TcpSlaveDevice model)
        {
            ArgumentNullException.ThrowIfNull(model, nameof(model));

            _model = model;
            if (model.TagMapMode == TagMapMode.ImportedFromConfigurator)
            {
                _snapshot = _controller.FindSavedAggregate(model.ComponentUId) as TcpSlaveDevice;
            }
            else
            {
                _snapshot = model.GetSnapshot();
            }

            OnModelLoaded();
        }

        /// <summary>
        /// Returns early with no model. Copies model values into the input strings and then calls
        /// ApplyMasterSettings last, so master timing overrides the timeout and retry values just
        /// copied.
        /// </summary>
        protected override void UpdateUIFromModel()
        {
            if (_model == null)
            {
                return;
            }

            // Параметры регистровой карты (Высота строки)
            int? commentBoxHeight = _sessionStorageService.GetAsInt(_model.ComponentUId, SessionConstants.CommentBoxHeight);
            // A missing or non-positive stored height keeps the current value, so 0 or a negative
            // number never shrinks the comment box.
            if (commentBoxHeight != null && commentBoxHeight > 0)
            {
                _commentBoxHeight = commentBoxHeight.Value;
            }

            // Параметры Modbus устройства
            SlaveIdInput = _model.SlaveId;
            IpAddressInput = _model.IpAddress;
            PortInput = _model.Port;
            CommentInput = _model.Comment;
            PollPeriodInput = _model.PollPeriod;
            ResponseTimeoutInput = _model.ResponseTimeout;
            RetryCountInput = _model.RetryCount;

            // Параметры связи мастера
            ApplyMasterSettings();
        }

        /// <summary>
        /// Also reused by ImportTagsFromTemplate, so it must tolerate running again on an already
        /// wired register map.
        /// </summary>
        protected override void OnModelLoaded()
        {
            UpdateUIFromModel();
            ValidateAfterLoad();

            // On a repeat load the existing map is kept and its handlers are detached first;
            // without this the subscriptions below would double and each tag edit would be applied
            // twice.
            if (RegisterMap != null)
            {
                RegisterMap.TagUpdated -= HandleTagUpdates;
                RegisterMap.TagsRemoved -= HandleTagRemoval;
                RegisterMap.AddressLostFocus -= HandleTagAddressLostFocus;
            }
            else
            {
                // Created only on the first load and bound to this component's id, so later loads
                // of another model still use the first id.
                RegisterMap = new DeviceRegisterMapViewModel(_tagMapBuilder,
                                                             _controller.TagService,
                                                             _columnFactory,
                                                             _sessionStorageService,
                                                             _controller.LanguageServer,
                                                             _errorChannel,
                                                             _model.ComponentUId);
            }

            RegisterMap.TagUpdated += HandleTagUpdates;
            RegisterMap.TagsRemoved += HandleTagRemoval;
            RegisterMap.AddressLostFocus += HandleTagAddressLostFocus;

            // Posted at ApplicationIdle, so the tag mode, map contents and binding notifications
            // arrive after current UI work; until then the map shows its previous contents.
            // MarkModified below runs before this block.
            Dispatcher.UIThread.Post(() =>
            {
                RegisterMap.SetTagMapMode(_model.TagMapMode);
                ReloadRegisterMap();

                OnPropertyChanged(nameof(RegisterMap));
                OnPropertyChanged(nameof(IsImportedFromConfiguratorMode));
                OnPropertyChanged(nameof(AddTagsButtonText));
                RegisterMap.UpdateDiagnosticAfterLoad();
            }, DispatcherPriority.ApplicationIdle);

            MarkModified();
        }

        /// <summary>
        /// Reruns the whole load path on the current model: the snapshot is retaken (the saved
        /// import), inputs are reread, validated, and the map is rewired and reloaded.
        /// </summary>
        public void ImportTagsFromTemplate()
        {
            Load(_model);
        }

        /// <summary>
        /// Вызывается перед закрытием устройства
        /// </summary>
        public override void OnClosing()
        {
            // The snapshot is captured in a local so the posted notification uses the value
            // present at closing. It reaches the master at Background priority, after closing
            // continues.
            if (_snapshot != null)
            {
                var snapshot = _snapshot;
                Dispatcher.UIThread.Post(() =>
                    _masterController.NotifyDeviceChanged(snapshot),
                    DispatcherPriority.Background);
            }

            // Handlers are detached before the map closes, so late map events cannot reach this
            // editor.
            if (RegisterMap != null)
            {
                RegisterMap.TagUpdated -= HandleTagUpdates;
                RegisterMap.TagsRemoved -= HandleTagRemoval;
                RegisterMap.AddressLostFocus -= HandleTagAddressLostFocus;
                RegisterMap.OnClosing();
            }

            base.OnClosing();
        }

        /// <summary>
        /// Field checks supplied by derived classes, run once after every load so errors show
        /// before any edit.
        /// </summary>
        private void ValidateAfterLoad()
        {
            ValidateSlaveId();
            ValidatePollPeriod();
            ValidateIpAddress();
            ValidatePort();
            ValidateResponseTimeout();
            ValidateRetryCount();
        }
        #endregion

        #region Обработчики событий

        // Установка параметров ведомого устройства Modbus TCP, получаемых извне
        public void ApplyMasterSettingsFromNotification(string responseTimeout, string retryCount)
        {
            // Ignored unless the device follows master settings. Both the model and the inputs are
            // updated so they stay in step, and both fields are revalidated.
            if (_model == null || !_model.IsMasterSettings)
            {
                return;
            }

            _model.ResponseTimeout = responseTimeout;
            _model.RetryCount = retryCount;

            ResponseTimeoutInput = responseTimeout;
            RetryCountInput = retryCount;
            ValidateResponseTimeout();
            ValidateRetryCount();
        }

        /// <summary>
        /// Refreshes rows in place without rebuilding the tree, for edits that do not add or remove
        /// rows, then rechecks tag errors.
        /// </summary>
        public void RefreshRegisterMapNodes()
        {
            TryCatch(() =>
            {
                foreach (var node in RegisterMap?.Nodes ?? Enumerable.Empty<RegisterTreeNode>())
                {
                    node.RefreshNode();
                }

                ValidateTagUpdates();
            });
        }

        private void ReloadRegisterMap()
        {
            TryCatch(() =>
            {
                if (_model == null)
                {
                    return;
                }

                // Loads the displayed tags into the address window from 0 to the service's
                // MaxRegisters.
                RegisterMap?.LoadFromTags(GetDisplayedTags(), 0, _controller.TagService.TagConfig.MaxRegisters);
                ValidateTagUpdates();
            });
        }

        /// <summary>
        /// Used both for display and for validation, so tags hidden in Complex mode never raise tag
        /// errors.
        /// </summary>
        protected List<Tag> GetDisplayedTags()
        {
            if (_model == null)
            {
                return [];
            }

            List<Tag> tags = _model.GetAllTags();

            // Режим Import from Configurator
            if (!IsImportedFromConfiguratorMode)
            {
                return tags;
            }

            return [.. tags.Where(tag => tag.IsEnabled == true)]; // null == false
        }

        public ICommand ParametersTextPointerReleased { get; }
        /// <summary>
        /// Plain toggle with no model dependency; the state is not persisted.
        /// </summary>
        protected void SetParametersVisible()
        {
            _parametersVisible = !_parametersVisible;
            OnPropertyChanged(nameof(ParametersVisible));
        }
        #endregion

        #endregion

        #region Свойства для привязки
        /// <summary>
        /// Both read straight from the model and are raised by the toggle commands; with no model
        /// they show false.
        /// </summary>
        public bool IsPollingEnabled => _model?.IsPollingEnabled ?? false;
        public bool IsMasterCommunicationSettings => _model?.IsMasterSettings ?? false;

        public DeviceRegisterMapViewModel RegisterMap { get; private set; }

        /// <summary>
        /// Complex tag-map mode switches the add button text and hides disabled tags in
        /// GetDisplayedTags.
        /// </summary>
        public bool IsImportedFromConfiguratorMode => _model?.TagMapMode == TagMapMode.ImportedFromConfigurator;
        public string AddTagsButtonText => IsImportedFromConfiguratorMode
                                           ? ModbusSlaveDeviceUILabels.AddTagsFromTemplate
                                           : ModbusSlaveDeviceUILabels.AddTags;

        /// <summary>
        /// Full enum value lists used as sources for the word and byte order selectors.
        /// </summary>
        public IEnumerable<WordOrder> WordOrderValues => Enum.GetValues(typeof(WordOrder)).Cast<WordOrder>();
        public IEnumerable<ByteOrder> ByteOrderValues => Enum.GetValues(typeof(ByteOrder)).Cast<ByteOrder>();

        /// <summary>
        /// The setter is ignored when no model is loaded; otherwise the height is stored per
        /// component, so a later UpdateUIFromModel restores it.
        /// </summary>
        public int CommentBoxHeight
        {
            get => _commentBoxHeight;
            set
            {
                if (_model != null)
                {
                    _commentBoxHeight = value;
                    _sessionStorageService.Store(_model.ComponentUId, SessionConstants.CommentBoxHeight, value);
                    OnPropertyChanged(nameof(CommentBoxHeight));
                }
            }
        }

        /// <summary>
        /// SetByteWordOrder takes both orders, so the setter passes the current byte order
        /// alongside the new word order. With no model the getter yields the enum default.
        /// </summary>
        public WordOrder WordOrderInput
        {
            get => _model?.GetWordOrder() ?? default;
            set => TryCatch(() =>
            {
                _model?.SetByteWordOrder(ByteOrderInput, value);
                MarkModified();
            });
        }

        /// <summary>
        /// Mirror of WordOrderInput, passing the current word order with the new byte order.
        /// </summary>
        public ByteOrder ByteOrderInput
        {
            get => _model?.GetByteOrder() ?? default;
            set => TryCatch(() =>
            {
                _model?.SetByteWordOrder(value, WordOrderInput);
                MarkModified();
            });
        }

        #endregion

        #region Команды

        /// <summary>
        /// Flips polling on the model and notifies the master at once, then raises the binding.
        /// </summary>
        [RelayCommand]
        public void EnablePolling()
        {
            TryCatch(() =>
            {
                if (_model != null)
                {
                    _model.IsPollingEnabled = !_model.IsPollingEnabled;
                    _masterController.NotifyDeviceChanged(_model);
                    OnPropertyChanged(nameof(IsPollingEnabled));
                    MarkModified();
                }
            });
        }

        /// <summary>
        /// Turning master settings on copies the master's timeout and retry count; turning them off
        /// leaves the copied values in place for editing.
        /// </summary>
        [RelayCommand]
        public void UseMasterCommunicationSettings()
        {
            TryCatch(() =>
            {
                if (_model != null)
                {
                    _model.IsMasterSettings = !_model.IsMasterSettings;
                    ApplyMasterSettings();
                    OnPropertyChanged(nameof(IsMasterCommunicationSettings));
                    MarkModified();
                }
            });
        }

        // Применение настроек связи мастера
        protected void ApplyMasterSettings()
        {
            TryCatch(() =>
            {
                if (_model == null)
                {
                    return;
                }

                if (_model.IsMasterSettings)
                {
                    // Looks up the parent by its link id. If it is not a ModbusMasterTcp, nothing
                    // is copied and the device keeps its own timing.
                    if (_controller.FindByLink((Guid)_model.ParentComponentUId) is ModbusMasterTcp masterDevice)
                    {
                        _model.ResponseTimeout = masterDevice.ResponseTimeout;
                        _model.RetryCount = masterDevice.RetryCount;

                        ResponseTimeoutInput = _model.ResponseTimeout;
                        RetryCountInput = _model.RetryCount;
                        ValidateResponseTimeout();
                        ValidateRetryCount();
                    }
                }
            });
        }

        /// <summary>
        /// Commit pattern: the raw input string is written to the model unparsed, then the editor
        /// is marked modified and the field is validated. Slave id, IP address, port and comment
        /// also notify the master.
        /// </summary>
        [RelayCommand]
        public void CommitSlaveId()
        {
            TryCatch(() =>
            {
                EnsureModelLoaded();
                _model.SlaveId = SlaveIdInput;
                _masterController.NotifyDeviceChanged(_model);
                MarkModified();
                ValidateSlaveId();
            });
        }

        [RelayCommand]
        public void CommitIpAddress()
        {
            TryCatch(() =>
            {
                EnsureModelLoaded();
                _model.IpAddress = IpAddressInput;
                _masterController.NotifyDeviceChanged(_model);
                MarkModified();
                ValidateIpAddress();
            });
        }

        [RelayCommand]
        public void CommitPort()
        {
            TryCatch(() =>
            {
                EnsureModelLoaded();
                _model.Port = PortInput;
                _masterController.NotifyDeviceChanged(_model);
                MarkModified();
                ValidatePort();
            });
        }

        /// <summary>
        /// Poll period, retry count and response timeout are committed without notifying the master
        /// controller.
        /// </summary>
        [RelayCommand]
        public void CommitPollPeriod()
        {
            TryCatch(() =>
            {
                EnsureModelLoaded();
                _model.PollPeriod = PollPeriodInput;
                MarkModified();
                ValidatePollPeriod();
            });
        }

        [RelayCommand]
        public void CommitComment()
        {
            TryCatch(() =>
            {
                EnsureModelLoaded();
                _model.Comment = CommentInput;
                _masterController.NotifyDeviceChanged(_model);
                MarkModified();
            });
        }

        [RelayCommand]
        public void CommitRetryCount()
        {
            TryCatch(() =>
            {
                EnsureModelLoaded();
                _model.RetryCount = RetryCountInput;
                MarkModified();
                ValidateRetryCount();
            });
        }

        [RelayCommand]
        public void CommitResponseTimeout()
        {
            TryCatch(() =>
            {
                EnsureModelLoaded();
                _model.ResponseTimeout = ResponseTimeoutInput;
                MarkModified();
                ValidateResponseTimeout();
            });
        }
        #endregion

        #region Методы отображения и редактирования таблицы тегов

        /// <summary>
        /// The dialog starts at address 0 and uses the map's current address format, or format 0
        /// when there is no map. It also receives the current tag count.
        /// </summary>
        public AddTagsSlaveDeviceDialogViewModel CreateAddTagsDialogViewModel()
        {
            return _addTagsDialogViewModelFactory.CreateForSlaveDevice(0,
                                                                       RegisterMap?.CurrentAddressFormat ?? 0,
                                                                       _model?.GetAllTags().Count ?? 0);
        }

        /// <summary>
        /// Receives all model tags, or an empty list when no model is loaded.
        /// </summary>
        public TemplateTagsDialogViewModel CreateTemplateTagsDialogViewModel()
        {
            return new TemplateTagsDialogViewModel(_model?.GetAllTags() ?? []);
        }

        /// <summary>
        /// The dialog applies its selection first; the map reload then shows the result and
        /// revalidates the tags.
        /// </summary>
        public void ApplyTemplateTagsSelection(TemplateTagsDialogViewModel dialogViewModel)
        {
            dialogViewModel.ApplyChanges();
            ReloadRegisterMap();
            MarkModified();
        }

        /// <summary>
        /// Shows a modal dialog centred on the desktop main window. Any failure is routed through
        /// TryCatchAsync.
        /// </summary>
        protected async Task ShowCannotAddTagDialog()
        {
            await TryCatchAsync(async () =>
            {
                var dialog = new CannotAddTagDialogView
                {
                    ShowInTaskbar = false,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };

                Window? mainWindow = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
                await dialog.ShowDialog(mainWindow);
            });
        }

        /// <summary>
        /// Adds one tag after the last edited one. Example: the last tag at address 10 with a
        /// two-register data type gives start 12. If 12 is not below MaxRegisters the start wraps
        /// to 0, and an invalid last address also gives 0.
        /// </summary>
        public void AddLastTag()
        {
            if (_model == null)
            {
                return;
            }

            ITagService tagService = _controller.TagService;
            if (_model.GetAllTags().Count >= tagService.TagConfig.MaxRegisters)
            {
                // The dialog is started without awaiting it, so the method returns at once and no
                // tag is added.
                ShowCannotAddTagDialog();
                return;
            }

            // Начальный адрес = последний валидный + его же размер
            Tag lastTag = _sessionStorageService.GetAsObject(ComponentId, SessionConstants.LastEditedTag) as Tag;
            // A stored last tag is ignored when the model has no valid tags, so the defaults below
            // are used instead.
            if (!_model.GetValidTags().Any())
            {
                lastTag = null;
            }

            int firstAddress;
            string dataType;
            string funcCode;
            if (lastTag != null)
            {
                int potentialStarting = lastTag.IsAddressValid ? lastTag.AddressInt + tagService.GetRegisterSize(lastTag.DataType) : 0;
                firstAddress = potentialStarting < tagService.TagConfig.MaxRegisters ? potentialStarting : 0; // Проверка на выход добавляемого тега за данные
                dataType = lastTag.DataType;
                funcCode = lastTag.FunctionCode;
            }
            else
            {
                firstAddress = 0;
                dataType = tagService.TagConfig.DefaultDataType;
                // The default function code depends on the default data type, or is empty when
                // none is defined.
                funcCode = tagService.TagConfig.DefaultFunction(dataType)?.Name ?? string.Empty;
            }

            // Set before AddTags so the new single tag is enabled and is not recorded as the last
            // edited tag.
            TagIsBeingAdded = true;
            AddTags(firstAddress: firstAddress,
                    dataType: dataType,
                    tagCount: 1,
                    funcCode: funcCode);
        }

        /// <summary>
        /// TagService returns a pair: Item1 holds new tags, registered with the language server;
        /// Item2 holds tags to unregister. Slave id 0 is passed to the service. The map is always
        /// reloaded afterwards.
        /// </summary>
        public void AddTags(int firstAddress, string dataType, int tagCount, string funcCode, string addressName = null)
        {
            TryCatch(() =>
            {
                ITagService tagService = _controller.TagService;

                Tuple<List<Tag>, List<Tag>> result = tagService.AddTags(_model,
                                                                        firstAddress,
                                                                        dataType,
                                                                        tagCount,
                                                                        0); // Дефолтный SlaveId

                _controller.LanguageServer.UnregisterTagList(result.Item2);
                if (result.Item1 != null)
                {
                    // Формат адреса из диалога
                    if (!string.IsNullOrEmpty(addressName))
                    {
                        foreach (Tag tag in result.Item1)
                        {
                            _sessionStorageService.Store(tag.TagGuid, SessionConstants.EditedTagFormat, (int)RegisterTreeNode.ParseFormat(addressName));
                        }
                    }

                    // An empty function code falls back to the data type's default, or to an empty
                    // string when none exists.
                    funcCode = string.IsNullOrEmpty(funcCode) ? tagService.TagConfig.DefaultFunction(dataType)?.Name ?? string.Empty : funcCode;
                    foreach (Tag tag in result.Item1)
                    {
                        tagService.UpdateTag(_model,
                                             tag,
                                             funcCode,
                                             TagUpdateType.FunctionCode);
                    }

                    // Only a single tag from AddLastTag is enabled. Bulk additions from the dialog
                    // keep the state the service gave them.
                    if (result.Item1.Count == 1 && TagIsBeingAdded)
                    {
                        tagService.UpdateTag(
                            _model,
                            result.Item1[0],
                            "true",
                            TagUpdateType.IsBeingAdded);
                    }

                    // For dialog additions the last new tag is stored as a copy, so AddLastTag
                    // continues after it.
                    if (result.Item1.Any() && !TagIsBeingAdded)
                    {
                        _sessionStorageService.Store(ComponentId, SessionConstants.LastEditedTag, result.Item1.Last().FastCopy());
                    }
                }

                _controller.LanguageServer.RegisterTagList(result.Item1);
                ReloadRegisterMap();
                MarkModified();
            });
        }

        protected void HandleTagAddressLostFocus(object sender, TagFieldChangedEventArgs e)
        {
            // Runs only while a tag is being added and no row is cancelling with Escape. The tag's
            // Enabled field is then set to false, the tag is stored as the last edited one and
            // adding mode ends.
            if (TagIsBeingAdded && RegisterMap != null && RegisterMap.Nodes.All(x => !x.IsEscapeCancelling))
            {
                _controller.TagService.UpdateTag(_model,
                                                 e.Tag,
                                                 "false",
                                                 TagUpdateType.IsBeingAdded);
                _sessionStorageService.Store(ComponentId, SessionConstants.LastEditedTag, e.Tag.FastCopy());
                TagIsBeingAdded = false;
            }
        }

        /// <summary>
        /// A false result from UpdateTag means nothing changed, so no refresh, storage or modified
        /// mark happens.
        /// </summary>
        protected void HandleTagUpdates(object sender, TagFieldChangedEventArgs e)
        {
            TryCatch(() =>
            {
                if (!_controller.TagService.UpdateTag(_model, e.Tag, e.NewValue, e.UpdateType, e.BitIndex))
                {
                    return;
                }

                // A delete can change which rows exist, so the map is rebuilt; other
                // edits only refresh the existing nodes.
                if (e.UpdateType is TagUpdateType.Delete)
                {
                    ReloadRegisterMap();
                }
                else
                {
                    RefreshRegisterMapNodes();
                }

                // Deleted tags are never stored as last edited, so AddLastTag does not continue
                // from a removed tag.
                if (!TagIsBeingAdded && e.UpdateType != TagUpdateType.Delete)
                {
                    _sessionStorageService.Store(ComponentId, SessionConstants.LastEditedTag, e.Tag.FastCopy());
                }

                MarkModified();
            });
        }

        /// <summary>
        /// Posted at Normal priority on the UI thread. Results are OR-ed across tags, so one
        /// successful deletion triggers the reload. A null TagService counts as no update.
        /// </summary>
        private void HandleTagRemoval(object sender, TagsRemovedEventArgs e)
        {
            TryCatch(() =>
            {
                Dispatcher.UIThread.Post(() =>
                {
                    bool updated = false;
                    foreach (var tag in e.Tags)
                    {
                        updated |= _controller.TagService?.UpdateTag(_model, tag, null, TagUpdateType.Delete, e.BitIndex) ?? false;
                    }

                    if (!updated)
                    {
                        return;
                    }

                    ReloadRegisterMap();
                    MarkModified();
                }, DispatcherPriority.Normal);
            });
        }
        #endregion

        #region Валидация

        // Расширение, указывающее, есть ли проблемы с таблицей тегов
        public override bool HasErrors => base.HasErrors || _hasTagErrors;

        protected void ValidateTagUpdates()
        {
            // A displayed tag with an invalid address or a diagnostic error marks the table as
            // failing.
            if (GetDisplayedTags().Any(x => !_controller.TagService.IsTagAddressValid(x) || x.HasDiagnosticError))
            {
                // HasErrors is checked before _hasTagErrors is set, so the controller is notified
                // only on the change from no errors to errors. No notice is sent when field errors
                // already exist.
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
                // The all-fixed notice goes out only after an earlier detection notice and when no
                // field errors remain, so the two notices stay paired.
                if (!HasErrors && _hasNotifiedErrorDetected)
                {
                    _controller.NotifyAllValidationErrorsFixed(ComponentId);
                    _hasNotifiedErrorDetected = false;
                }
            }
        }

        /// <summary>
        /// Each tooltip looks up errors by the input property's name, so the names must match the
        /// generated properties below.
        /// </summary>
        public object SlaveIdErrorTooltip => GetSimpleErrorTooltip(nameof(SlaveIdInput));
        public object PollPeriodErrorTooltip => GetSimpleErrorTooltip(nameof(PollPeriodInput));
        public object IpAddressErrorTooltip => GetSimpleErrorTooltip(nameof(IpAddressInput));
        public object PortErrorTooltip => GetSimpleErrorTooltip(nameof(PortInput));
        public object CommentErrorTooltip => GetSimpleErrorTooltip(nameof(CommentInput));
        public object ResponseTimeoutErrorTooltip => GetSimpleErrorTooltip(nameof(ResponseTimeoutInput));
        public object RetryCountErrorTooltip => GetSimpleErrorTooltip(nameof(RetryCountInput));

        #region Свойства, редактируемые пользователем.
        /// <summary>
        /// Generates the bindable SlaveIdInput property. All inputs stay raw strings until a Commit
        /// command copies them to the model.
        /// </summary>
        [ObservableProperty]
        private string _slaveIdInput = string.Empty;

        [ObservableProperty]
        private string _pollPeriodInput = string.Empty;

        [ObservableProperty]
        private string _ipAddressInput = string.Empty;

        [ObservableProperty]
        private string _portInput = string.Empty;

        [ObservableProperty]
        private string _commentInput = string.Empty;

        [ObservableProperty]
        private string _responseTimeoutInput = string.Empty;

        [ObservableProperty]
        private string _retryCountInput = string.Empty;

        /// <summary>
        /// Supplied by derived classes; called after load, after commits and when master timing is
        /// applied.
        /// </summary>
        protected abstract void ValidateIpAddress();
        protected abstract void ValidateSlaveId();
        protected abstract void ValidatePollPeriod();
        protected abstract void ValidatePort();
        protected abstract void ValidateResponseTimeout();
        protected abstract void ValidateRetryCount();
        #endregion

        #endregion
    }
}
