using Modbus.Application.Services.Tags;
using Modbus.Domain.Aggregates.Base;
using Modbus.Domain.Enums;
using Modbus.Domain.ValueObjects;

namespace Modbus.Application.Services.Interfaces.Tags;

/// <summary>
/// Сервис управления тегами.
/// </summary>
internal interface ITagService
{
    /// <summary>
    /// Конфигурация тегов.
    /// </summary>
    ITagConfigurationService TagConfig { get; }

    /// <summary>
    /// Распределение тегов.
    /// </summary>
    ITagAllocationService TagAllocator { get; }

    /// <summary>
    /// Тип сервиса.
    /// </summary>
    TagServiceType ServiceType { get; }

    /// <summary>
    /// Валидность тега.
    /// </summary>
    /// <param name="tag">Тег.</param>
    bool IsTagValid(Tag tag);


    /// <summary>
    /// Добавляет указанное кол-во тегов заданного типа.
    /// </summary>
    /// <param name="model">Агрегат.</param>
    /// <param name="firstAddress">Неиспользуемый адрес.</param>
    /// <param name="dataType">Тип данных тегов.</param>
    /// <param name="tagCount">Создаваемое количество тегов.</param>
    /// <param name="startAddress">Стартовый адрес тегов.</param>
    List<Tag>? AddTags(ITagAggregate model, int firstAddress, string dataType, int tagCount, int startAddress);

    /// <summary>
    /// Обновить любое поле тега.
    /// </summary>
    /// <param name="model">Агрегат.</param>
    /// <param name="tag">Тег.</param>
    /// <param name="value">Новое значение.</param>
    /// <param name="updateType">Тип обновления тега.</param>
    /// <param name="bitIndex">Какой бит требуется записать.</param>
    bool UpdateTag(ITagAggregate model, Tag tag, string value, TagUpdateType updateType, int? bitIndex = null);

    /// <summary>
    /// Применяет новый стартовый адрес.
    /// </summary>
    /// <param name="model">Модель.</param>
    /// <param name="startAddress">Заданный стартовый адрес.</param>
    void ApplyNewStartAddress(ITagAggregate model, int startAddress);

    /// <summary>
    /// Находит максимально используемый адрес.
    /// </summary>
    /// <param name="tags">Теги.</param>
    /// <param name="startAddress">Первый адрес.</param>
    int GetMaximumUsedAddress(IEnumerable<Tag> tags, int startAddress);

    /// <summary>
    /// Получает конечный адрес, даже, если тег слишком большой.
    /// </summary>
    /// <param name="tag">Тег.</param>
    int GetMaximumUsedEndAddress(Tag tag);

    /// <summary>
    /// Register size of a data type in registers. It has the same signature as
    /// TagConfig.GetRegisterSize, exposed on the service itself.
    /// </summary>
    int GetRegisterSize(string type);

    /// <summary>
    /// Takes the whole aggregate, whereas TagAllocator.CanChangeStartAddress takes a tag
    /// collection. Callers working with a model use this overload.
    /// </summary>
    bool CanChangeStartAddress(ITagAggregate model, int startAddress);
}
