/*
 * Declares the tag operations used on an aggregate, built on a configuration service for per-type
 * rules and an allocation service for addresses. CanChangeStartAddress takes the same old and new
 * start addresses as ApplyNewStartAddress, so the check can be run before the tags are moved.
 * GetMaximumUsedEndAddress and IsTagAddressValid answer per tag, while the editing methods act on
 * the whole model.
 */
using Modbus.Application.Services.Tags;
using Modbus.Domain.Aggregates.Base;
using Modbus.Domain.Enums;
using Modbus.Domain.ValueObjects;
using System;
using System.Collections.Generic;

namespace Modbus.Application.Services.Interfaces.Tags
{
    /// <summary>
    /// Every editing method receives the ITagAggregate it works on as an argument rather than
    /// taking it from the service. Data types are passed as strings, the same keys the
    /// configuration service uses.
    /// </summary>
    internal interface ITagService
    {
        /// <summary>
        /// Exposes the underlying configuration and allocation services, so callers can reach their
        /// finer operations; GetRegisterSize here has the same signature as the configuration
        /// service's.
        /// </summary>
        ITagConfigurationService TagConfig { get; }
        ITagAllocationService TagAllocator { get; }

        /// <summary>
        /// Reports which TagServiceType the instance serves, so callers can tell the slave and
        /// slave-device implementations apart.
        /// </summary>
        TagServiceType ServiceType {  get; }

        /// <summary>
        /// Добавляет теги
        /// </summary>
        /// <param name="model">Агрегат</param>
        /// <param name="firstAddress">Первый адрес</param>
        /// <param name="dataType">Тип данных</param>
        /// <param name="tagCount">Количество тегов</param>
        /// <param name="startAddress">Стартовый адрес</param>
        /// <returns>Кортеж списков: добавленные теги, удаленные теги</returns>
        Tuple<List<Tag>, List<Tag>> AddTags(ITagAggregate model, int firstAddress, string dataType, int tagCount, int startAddress);

        /// <summary>
        /// Проверяет адрес тега на валидность
        /// </summary>
        /// <param name="tag">Тег</param>
        /// <returns>True, если адрес тега входит в доступный диапазон адресов</returns>
        bool IsTagAddressValid(Tag tag);

        /// <summary>
        /// Обновляет теги после изменения параметра тега
        /// </summary>
        /// <param name="model">Агрегат</param>
        /// <param name="tag">Тег, параметры которого хотим изменить</param>
        /// <param name="value">Значение параметра для обновления</param>
        /// <param name="updateType">Тип параметра тега</param>
        /// <param name="bitIndex">Индекс бита (для битовых тегов)</param>
        /// <returns>True, если нужно переразметить адреса всех тегов, если false - только обновить тег</returns>

        bool UpdateTag(ITagAggregate model, Tag tag, string value, TagUpdateType updateType, int? bitIndex = null);

        /// <summary>
        /// Перемещает теги после изменения стартового адреса
        /// </summary>
        /// <param name="model">Агрегат</param>
        /// <param name="lastStartAddress">Старый стартовый адрес</param>
        /// <param name="newStartAddress">Новый стартовый адрес</param>
        void ApplyNewStartAddress(ITagAggregate model, int lastStartAddress, int newStartAddress);

        /// <summary>
        /// Определяет самый правый адрес (конец) у тега
        /// </summary>
        /// <param name="tag">Тег</param>
        int GetMaximumUsedEndAddress(Tag tag);

        /// <summary>
        /// Получает размер тега, который занимает тип данных
        /// </summary>
        /// <param name="type">Тип данных тега</param>
        /// <returns></returns>
        int GetRegisterSize(string type);

        /// <summary>
        /// Проверяет, можно ли сдвинуть теги на новый адрес
        /// </summary>
        /// <param name="model">Агрегат</param>
        /// <param name="lastStartAddress">Текущий стартовый адрес</param>
        /// <param name="newStartAddress">Новый стартовый адрес</param>
        bool CanChangeStartAddress(ITagAggregate model, int lastStartAddress, int newStartAddress);
    }
}
