using System.Collections.Immutable;
using EditorModule.Messages;
using EditorModule.Messages.Commands;
using Modbus.Domain.Aggregates.Base;
using TargetParser;

namespace Modbus.Application.Controllers.Base;

/// <summary>
/// Контроллер управления компонентами/в домене.
/// </summary>
internal interface IDomainController
{
    /// <summary>
    /// Тип агрегата.
    /// </summary>
    public Type ControllerType { get; }

    /// <summary>
    /// Создание компонента.
    /// </summary>
    /// <param name="command">Запрос.</param>
    ImmutableArray<string> Create(CreateComponentCommand command);

    /// <summary>
    /// Переименовывает компонент.
    /// </summary>
    /// <param name="componentId">ID компонента.</param>
    /// <param name="newName">Новое имя.</param>
    /// <param name="isModified">Модифицирован ли файл.</param>
    ImmutableArray<string> Rename(Guid componentId, string newName, out bool isModified);

    /// <summary>
    /// Удаляет компонент.
    /// </summary>
    /// <param name="componentId">ID компонента.</param>
    void Remove(Guid componentId);

    /// <summary>
    /// Удаляет агрегат по ID компновки.
    /// </summary>
    /// <param name="componentId">ID компновки.</param>
    void RemoveByLink(Guid componentId);

    /// <summary>
    /// Сохраняет компонент.
    /// </summary>
    /// <param name="componentId">ID компонента.</param>
    bool Save(Guid componentId);

    /// <summary>
    /// Отменяет изменения на компоненте.
    /// </summary>
    /// <param name="componentId">ID компонента.</param>
    void Rollback(Guid componentId);

    /// <summary>
    /// Сбрасывает все компоненты.
    /// </summary>
    void Reset();

    /// <summary>
    /// Открытие компонента.
    /// </summary>
    /// <param name="command">Запрос.</param>
    void Open(OpenComponentFromFileCommand command);

    /// <summary>
    /// Ищет агрегат по ID.
    /// </summary>
    /// <param name="componentId">ID компонента.</param>
    IAggregate? Find(Guid componentId);

    /// <summary>
    /// Ищет агрегат по ID компновки.
    /// </summary>
    /// <param name="id">ID компновки.</param>
    IAggregate? FindByLink(Guid id);

    /// <summary>
    /// Постоение компонента.
    /// </summary>
    /// <param name="componentId">ID.</param>
    BuildedStandardComponent BuildComponent(Guid componentId);


    /// <summary>
    /// Событие сохранения компонента.
    /// </summary>
    event Action<Guid>? ComponentSaved;

    /// <summary>
    /// Событие переименования компонента.
    /// </summary>
    event Action<Guid>? ComponentRenamed;

    /// <summary>
    /// Событие загрузки компонента.
    /// </summary>
    event Action<Guid>? ComponentLoaded;

    /// <summary>
    /// Событие обнаружения ошибки валидации.
    /// </summary>
    event Action<Guid>? ComponentErrorDetected;

    /// <summary>
    /// Событие устранения последней ошибки валидации.
    /// </summary>
    event Action<Guid>? ComponentErrorFixed;

    /// <summary>
    /// Уведомляет о новой ошибке валидации.
    /// </summary>
    /// <param name="componentId">ID компонента.</param>
    void NotifyValidationErrorDetected(Guid componentId);

    /// <summary>
    /// Уведомляет о том, что последняя ошибка валидации исправлена.
    /// </summary>
    /// <param name="componentId">ID компонента.</param>
    void NotifyAllValidationErrorsFixed(Guid componentId);

    /// <summary>
    /// Валидирует компонент целиком.
    /// </summary>
    /// <param name="componentId">ID.</param>
    bool ValidateComponent(Guid componentId);

    /// <summary>
    /// Проверяет компонент, присылаемый с клиента.
    /// </summary>
    void ValidateTarget(Component component);
}
