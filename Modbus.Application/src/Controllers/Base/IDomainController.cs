/*
 * Declares the contract that each component controller implements, so components of different
 * kinds can be created, opened, edited, saved or rolled back, built and validated through one
 * interface. Components are addressed by Guid, either directly or through the reference that
 * another aggregate holds. Controllers report state changes through Guid-carrying events, and the
 * two Notify methods let a caller signal when validation errors appear and when they are all
 * cleared.
 */
using Modbus.Domain.Aggregates.Base;
using EditorModule.Messages;
using EditorModule.Messages.Commands;
using System;
using System.Collections.Immutable;
using TargetParser;

namespace Modbus.Application.Controllers.Base
{
    internal interface IDomainController
    {
        /// <summary>
        /// Exposes a Type by which callers can tell controller implementations apart.
        /// </summary>
        Type ControllerType { get; }

        ImmutableArray<string> Create(CreateComponentCommand command);
        /// <summary>
        /// The out flag reports whether the rename changed anything, separately from the returned
        /// strings.
        /// </summary>
        ImmutableArray<string> Rename(Guid componentId, string newName, out bool isModified);
        void Remove(Guid componentId);
        /// <summary>
        /// RemoveByLink and FindByLink take the Guid that another aggregate holds as its reference,
        /// not the component's own ID, so they must not be swapped with Remove and Find.
        /// </summary>
        void RemoveByLink(Guid componentId);
        bool Save(Guid componentId);
        void Rollback(Guid componentId);
        /// <summary>
        /// Reset takes no ID, so it acts on the controller as a whole rather than on one component.
        /// </summary>
        void Reset();
        void Open(OpenComponentFromFileCommand command);

        /// <summary>
        /// Находит агрегат по его ID
        /// </summary>
        /// <param name="componentId">ID находимого агрегата</param>
        /// <returns></returns>
        IAggregate Find(Guid componentId);

        /// <summary>
        /// Находит агрегат по ссылке из другого агрегата
        /// </summary>
        /// <param name="id">Сслыка на агрегат, который нужно найти</param>
        /// <returns></returns>
        IAggregate FindByLink(Guid id);

        /// <summary>
        /// Выполняет сборку компонента
        /// </summary>
        /// <param name="componentId">ID объекта, который нужно собрать</param>
        /// <returns></returns>
        BuildedStandardComponent BuildComponent(Guid componentId);

        /// <summary>
        /// Событие, вызываемое при сохранении компонента
        /// </summary>
        event Action<Guid> ComponentSaved;

        /// <summary>
        /// Событие, вызываемое при изменении имени компонента
        /// </summary>
        event Action<Guid> ComponentRenamed;

        /// <summary>
        /// Событие, вызываемое при загрузке файла компонента
        /// </summary>
        event Action<Guid> ComponentLoaded;

        /// <summary>
        /// Событие, вызываемое при обновлении компонента
        /// </summary>
        event Action<Guid> ComponentUpdated;

        /// <summary>
        /// Событие, вызываемое при возникновении ошибки валидации
        /// </summary>
        event Action<Guid> ComponentErrorDetected;

        /// <summary>
        /// Событие, вызываемое при устранении ошибки валидации
        /// </summary>
        event Action<Guid> ComponentErrorFixed;

        /// <summary>
        /// Оповещает о возникновении ошибки валидации
        /// </summary>
        /// <param name="componentId">Идентификатор компонента, в котором возникла ошибка</param>
        void NotifyValidationErrorDetected(Guid componentId);

        /// <summary>
        /// Оповещает о том, что все ошибки валидации были устранены
        /// </summary>
        /// <param name="componentId">Идентификатор компонента, в котором были исправлены ошибки</param>
        void NotifyAllValidationErrorsFixed(Guid componentId);

        /// <summary>
        /// Устанавливает валидность компонента
        /// </summary>
        /// <param name="componentId">ID компонента, для которого нужно установить валидность</param>
        /// <param name="throwException">Если значение false, исключение не генерируется</param>
        /// <returns>Результат операции</returns>
        bool ValidateComponent(Guid componentId, bool throwException = false);

        /// <summary>
        /// ValidateTarget works on a parsed TargetParser Component instead of a Guid, unlike
        /// ValidateComponent.
        /// </summary>
        void ValidateTarget(Component component);

        ImmutableArray<string> GetTargetConnectionGroups(Guid componentId);

        void LinkToDevice(Guid componentId, Guid extComponentId, string tagMap);
    }
}
