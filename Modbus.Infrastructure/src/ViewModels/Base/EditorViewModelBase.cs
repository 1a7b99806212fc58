/*
 * Generic base for editors bound to one aggregate. Load keeps the live model plus a snapshot copy,
 * and the derived OnModelLoaded then pushes model values into the inputs. MarkModified compares
 * the model with the snapshot to set IsModified, and the snapshot is disposed on close. Results
 * from the validation service pass through ProcessValidationResult, which stores per-property
 * messages in _errors. It also tells the controller when the editor as a whole gains its first
 * error or loses its last one.
 */
using Modbus.Application.Common.Validation;
using Modbus.Application.Controllers.Base;
using Modbus.Application.Properties;
using Modbus.Application.Services.Interfaces;
using Modbus.DAL.Contracts;
using Modbus.Domain.Aggregates.Base;
using Modbus.Infrastructure.Presentation.InputMapping;
using EditorModule.MessageSystem;

namespace Modbus.Infrastructure.Presentation.ViewModels.Base;

internal abstract class EditorViewModelBase<TModel, TController>(
    TController controller,
    IValidationService validationService,
    IErrorChannel errorChannel,
    ITargetRepository targetRepository)
    : ValidationViewModel(validationService, errorChannel), ILoadableViewModel<TModel>
    where TModel : IAggregate, IDisposable
    where TController : IDomainController
{
    // ========== FIELDS ==========
    protected TModel? _model;
    /// <summary>
    /// Baseline copy used by MarkModified; this class disposes it in OnClosing but never disposes
    /// _model.
    /// </summary>
    protected TModel? _snapshot;
    protected TController _controller = controller;
    protected ITargetRepository _targetRepository = targetRepository;

    // ========== ABSTRACT METHODS ==========
    protected abstract void OnModelLoaded();
    protected abstract void UpdateUIFromModel();

    // ========== CLOSING ==========
    public override void OnClosing()
    {
        _snapshot?.Dispose();
        _snapshot = default;
        base.OnClosing();
    }

    // ========== PROPERTIES ==========
    public bool IsLoaded => _model != null;
    public string Title => _model?.InstanceName ?? string.Empty;
    public bool IsModified { get; protected set; }

    protected Guid ComponentId => _model?.ComponentUId ?? Guid.Empty;

    // ========== METHODS ==========
    public virtual void Load(TModel model)
    {
        ArgumentNullException.ThrowIfNull(model, nameof(model));
        _model = model;
        // The snapshot is taken before OnModelLoaded so the setters run there compare against it;
        // with no snapshot, MarkModified reports unmodified.
        _snapshot = (TModel)model.GetSnapshot();
        OnModelLoaded();
    }

    public virtual void UpdateSnapshot(TModel model)
    {
        ArgumentNullException.ThrowIfNull(model, nameof(model));
        // Resets the baseline, for example after a save; IsModified is not recomputed here, only
        // at the next MarkModified.
        var previousSnapshot = _snapshot;
        _snapshot = (TModel)model.GetSnapshot();
        previousSnapshot?.Dispose();
    }

    public virtual void MarkModified()
    {
        if (_model == null || _snapshot == null)
        {
            IsModified = false;
        }
        else
        {
            // CompareWith returning true means equal, so any differing field makes IsModified
            // true.
            IsModified = !_model.CompareWith(_snapshot);
        }

        OnPropertyChanged(nameof(IsModified));
    }

    protected void EnsureModelLoaded()
    {
        if (_model == null)
            throw new InvalidOperationException(
                ExceptionMessages.ViewModelNotLoaded);
    }

    protected virtual ParameterValidationResult ProcessValidationResult(
        ParameterValidationResult result,
        string propertyName,
        Action<ParameterValidationResult, IDictionary<string, List<string>>, string>? customErrorHandler = null)
    {
        // HasErrors covers every property, so the notifications below track the whole editor: with
        // errors on two fields, clearing one sends nothing.
        bool hadAnyError = HasErrors;

        _errors.Remove(propertyName);

        // A custom handler replaces the default entry and must write into _errors itself.
        customErrorHandler?.Invoke(result, _errors, propertyName);

        if (customErrorHandler == null && !result.IsSuccess && !string.IsNullOrEmpty(result.ErrorMessage))
        {
            _errors[propertyName] =
            [
                result.ErrorMessage!,
                        result.HelpMessage ?? string.Empty
            ];
        }

        bool hasAnyError = HasErrors;

        if (!hadAnyError && hasAnyError)
        {
            _controller.NotifyValidationErrorDetected(ComponentId);
            _hasNotifiedErrorDetected = true;
        }
        else if (hadAnyError && !hasAnyError && _hasNotifiedErrorDetected)
        {
            // The all-fixed notice is sent only if an error notice was sent earlier.
            _controller.NotifyAllValidationErrorsFixed(ComponentId);
            _hasNotifiedErrorDetected = false;
        }

        // Derives the tooltip property name, for example "BaudRateInput" becomes
        // "BaudRateErrorTooltip".
        OnPropertyChanged(propertyName.Replace("Input", "ErrorTooltip"));
        OnErrorsChanged(propertyName);

        return result;
    }

    /// <summary>
    /// The enums of the target's internal types, by type name; null when the component has no
    /// target or the target no internal types.
    /// </summary>
    protected Dictionary<string, TargetParser.Enum[]>? GetInternalTypeEnums()
    {
        var internalTypes = _targetRepository.Get(ComponentId)?.InternalTypes;
        if (!internalTypes.HasValue)
            return null;

        var enums = new Dictionary<string, TargetParser.Enum[]>();
        foreach (var type in internalTypes.Value)
        {
            if (type.TypeName != null && type.Enums.HasValue)
                enums.TryAdd(type.TypeName, type.Enums.Value.ToArray());
        }
        return enums;
    }

    protected virtual ParameterValidationResult ValidateInput<TInputId>(
        string input,
        TInputId inputId,
        string propertyName)
        where TInputId : struct, System.Enum
    {
        // The enum is passed as its integer value with a label from InputIdToLabelMap; ComponentId
        // is Guid.Empty when no model is loaded.
        var result = _validationService.Validate(
            this.ComponentId,
            input,
            Convert.ToInt32(inputId),
            InputIdToLabelMap.GetLabel(inputId)
        );

        return ProcessValidationResult(result, propertyName, null);
    }
}
