/*
 * Base of every component controller. It keeps the aggregates of one component kind through its
 * repository and their parsed target descriptions through the target repository, and does the
 * project-tree jobs the same way for every kind. Create parses and registers the target, lets the
 * derived controller make the aggregate with its channel defaults, and saves it. Open registers the
 * target and loads the files; Save, Rollback, Rename and Remove work on the repository and its
 * files. Derived controllers supply ControllerType, BuildComponent and ValidateComponent, and raise
 * nothing themselves: the six events are raised here.
 */
using EditorModule.Messages;
using EditorModule.Messages.Commands;
using Modbus.Application.Properties;
using Modbus.Application.Services.Interfaces;
using Modbus.DAL.Contracts;
using Modbus.Domain.Aggregates.Base;
using System.Collections.Immutable;
using TargetParser;

namespace Modbus.Application.Controllers.Base;

internal abstract class DomainControllerBase : IDomainController
{
    /// <summary>
    /// Limits of a component name and of its folder path joined with the name, and the characters a
    /// name may not hold, as the ExceptionMessages texts state them.
    /// </summary>
    private const int MaxComponentNameLength = 225;
    private const int MaxFilePathLength = 255;
    private static readonly char[] InvalidNameCharacters = ['\\', '/', ':', '*', '?', '"', '<', '>', '|', '='];

    protected readonly IRepository _repository;
    protected readonly ITargetRepository _targetRepository;
    protected readonly ITargetParser _targetParser;
    protected readonly IValidationService _validationService;
    protected readonly ITargetValidationService _targetValidationService;

    protected DomainControllerBase(IRepository repository, ITargetRepository targetRepository, ITargetParser targetParser, IValidationService validationService, ITargetValidationService targetValidationService)
    {
        _repository = repository;
        _targetRepository = targetRepository;
        _targetParser = targetParser;
        _validationService = validationService;
        _targetValidationService = targetValidationService;
    }

    public event Action<Guid> ComponentSaved;
    public event Action<Guid> ComponentRenamed;
    public event Action<Guid> ComponentLoaded;
    public event Action<Guid> ComponentUpdated;
    public event Action<Guid> ComponentErrorDetected;
    public event Action<Guid> ComponentErrorFixed;

    public abstract Type ControllerType { get; }

    public abstract BuildedStandardComponent BuildComponent(Guid componentId);

    public abstract bool ValidateComponent(Guid componentId, bool throwException = false);

    /// <summary>
    /// The message a failed tag check reports.
    /// </summary>
    protected string tagValidationFailed => ValidationMessages.TagAddressInvalid;

    /// <summary>
    /// Returns the files the new component was saved to, the JSON file first. On any failure the
    /// registered target is dropped again and the error comes wrapped in ComponentIsNotCreated.
    /// </summary>
    public virtual ImmutableArray<string> Create(CreateComponentCommand command)
    {
        Guid componentId = command.ComponentUId;
        CheckComponentName(command.ComponentName, command.ComponentPath);

        try
        {
            // The target comes first: Create(Guid, name, path) reads its channel defaults from it.
            RegisterTarget(componentId, command.TargetComponent);
            IAggregate aggregate = Create(componentId, command.ComponentName, command.ComponentPath);
            _repository.Save(aggregate);

            return aggregate.GetFilePath();
        }
        catch (Exception ex)
        {
            _targetRepository.Unregister(componentId);
            throw new InvalidOperationException(string.Format(ExceptionMessages.ComponentIsNotCreated, componentId) + " " + ex.Message, ex);
        }
    }

    /// <summary>
    /// Makes the aggregate of the controller's kind with the defaults of its target channels; each
    /// controller overrides it.
    /// </summary>
    protected virtual IAggregate Create(Guid componentUid, string componentName, string componentPath)
    {
        throw new NotSupportedException(string.Format(ExceptionMessages.ComponentIsNotCreated, componentUid));
    }

    /// <summary>
    /// Parses the target description and keeps it under the component id. A null component or
    /// empty content registers nothing, so an earlier registration stays.
    /// </summary>
    protected virtual void RegisterTarget(Guid componentId, TargetComponent? component)
    {
        string? xml = component?.Content;

        if (!string.IsNullOrEmpty(xml))
        {
            Component target = _targetParser.ParseComponent(xml);
            ValidateTarget(target);
            _targetRepository.Register(componentId, target);
        }
    }

    /// <summary>
    /// A description without channels gives the controller no defaults to read.
    /// </summary>
    public virtual void ValidateTarget(Component component)
    {
        if (component.InputOutputConfigs.FirstOrDefault()?.Channels.IsDefaultOrEmpty is not false)
            throw new InvalidDataException(ExceptionMessages.TargetComponentMissingChannels);
    }

    public virtual void Open(OpenComponentFromFileCommand command)
    {
        // Tag targets must be known before the files load, because the CSV tags are read against
        // their channels.
        RegisterTarget(command.ComponentUId, command.TargetComponent);
        _repository.Load(command.ComponentUId, command.FileNames);
        ComponentLoaded?.Invoke(command.ComponentUId);
    }

    /// <summary>
    /// False when the component is unknown or its files could not be written.
    /// </summary>
    public virtual bool Save(Guid componentId)
    {
        if (Find(componentId) is not IAggregate aggregate)
            return false;

        try
        {
            _repository.Save(aggregate);
        }
        catch (Exception)
        {
            return false;
        }

        ComponentSaved?.Invoke(componentId);
        return true;
    }

    /// <summary>
    /// Reads the saved files again; the result replaces the edited aggregate in memory.
    /// </summary>
    public virtual void Rollback(Guid componentId)
    {
        _repository.ForceReload(componentId);
        ComponentLoaded?.Invoke(componentId);
    }

    /// <summary>
    /// The saved state moves to files under the new name and the aggregate in memory takes the new
    /// name; edits not yet saved stay unsaved, and isModified tells whether there are any.
    /// </summary>
    public virtual ImmutableArray<string> Rename(Guid componentId, string newName, out bool isModified)
    {
        IAggregate aggregate = Find(componentId)
            ?? throw new InvalidOperationException(string.Format(ExceptionMessages.ComponentNotFound, componentId));
        CheckComponentName(newName, aggregate.ComponentPath);

        try
        {
            IAggregate saved = FindSavedAggregate(componentId);
            isModified = !aggregate.CompareWith(saved);

            // The old files are found through the aggregate, so they go before it is renamed.
            _repository.DeleteFromFile(componentId);
            aggregate.SetInstanceName(newName);
            saved.SetInstanceName(newName);
            _repository.SaveToFile(saved);
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException(string.Format(ExceptionMessages.ComponentIsNotRenamed, componentId) + " " + ex.Message, ex);
        }

        ComponentRenamed?.Invoke(componentId);
        return aggregate.GetFilePath();
    }

    /// <summary>
    /// Deletes the component's files and drops it and its target description.
    /// </summary>
    public virtual void Remove(Guid componentId)
    {
        _repository.Delete(componentId);
        _targetRepository.Unregister(componentId);
    }

    public virtual void RemoveByLink(Guid componentId)
    {
        if (FindByLink(componentId) is IAggregate aggregate)
            Remove(aggregate.ComponentUId);
    }

    /// <summary>
    /// Forgets every component of this controller (the files stay) and their target descriptions.
    /// </summary>
    public virtual void Reset()
    {
        foreach (IAggregate aggregate in _repository.GetAll())
            _targetRepository.Unregister(aggregate.ComponentUId);

        _repository.Reset();
    }

    public IAggregate Find(Guid componentId) => _repository.Get(componentId);

    public IAggregate FindByLink(Guid id) => _repository.GetAll().FirstOrDefault(x => x.Link == id);

    /// <summary>
    /// The component as its files hold it, read apart from the one in memory; null when the
    /// component is unknown.
    /// </summary>
    public IAggregate? FindSavedAggregate(Guid componentId)
    {
        if (Find(componentId) is not IAggregate aggregate)
            return null;

        return _repository.LoadFromFile(componentId, aggregate.GetFilePath());
    }

    public ImmutableArray<string> GetTargetConnectionGroups(Guid componentId) => _targetRepository.GetConnectionGroups(componentId);

    /// <summary>
    /// Only the slave device controllers import a device's tag map.
    /// </summary>
    public virtual void LinkToDevice(Guid componentId, Guid extComponentId, string tagMap)
    {
        throw new NotSupportedException();
    }

    public void NotifyValidationErrorDetected(Guid componentId) => ComponentErrorDetected?.Invoke(componentId);

    public void NotifyAllValidationErrorsFixed(Guid componentId) => ComponentErrorFixed?.Invoke(componentId);

    protected void NotifyComponentUpdated(Guid componentId) => ComponentUpdated?.Invoke(componentId);

    /// <summary>
    /// The channel's default value, or the fallback when there is no description, no channel or no
    /// default.
    /// </summary>
    protected static string GetDefaultValue(Component? component, Channel? channel, string fallback)
    {
        if (component is null || string.IsNullOrEmpty(channel?.DefaultValue))
            return fallback;

        return channel.DefaultValue;
    }

    /// <summary>
    /// The value name, such as "UART_PARITIES.PARITY_NONE", of the channel's default in the enum
    /// type enumTypeName; a bare default ("PARITY_NONE") is qualified with the type name. Without
    /// an internal type of that name the built-in tables know the value names; a target that
    /// declares the type must hold the value in it.
    /// </summary>
    protected string GetInternalTypeDefaultValue(Channel? channel, string enumTypeName, ImmutableArray<InternalType>? internalTypes)
    {
        string? defaultValue = channel?.DefaultValue;
        if (string.IsNullOrEmpty(defaultValue))
            return string.Empty;

        string valueName = defaultValue.Contains('.') ? defaultValue : $"{enumTypeName}.{defaultValue}";

        if (internalTypes?.Any(x => x.TypeName == enumTypeName) is true)
            _targetValidationService.ValidateInternalTypesEnum(enumTypeName, internalTypes, false, valueName);

        return valueName;
    }

    /// <summary>
    /// Rejects a name that is empty, holds a forbidden character, or is too long alone or with its
    /// folder.
    /// </summary>
    private static void CheckComponentName(string name, string path)
    {
        if (string.IsNullOrWhiteSpace(name))
            throw new ArgumentException(ExceptionMessages.InstanceNameCannotBeEmpty, nameof(name));
        if (name.IndexOfAny(InvalidNameCharacters) >= 0)
            throw new ArgumentException(ExceptionMessages.ComponentNameInvalidCharacter, nameof(name));
        if (name.Length > MaxComponentNameLength)
            throw new ArgumentException(ExceptionMessages.ComponentNameTooLong, nameof(name));
        if (Path.Combine(path ?? string.Empty, name).Length > MaxFilePathLength)
            throw new ArgumentException(ExceptionMessages.FilePathTooLong, nameof(name));
    }
}
