using Modbus.Domain.ValueObjects;

namespace Modbus.Application.Services.Interfaces.Tags;

/// <summary>
/// Сервис, управляющий выделением тегов.
/// </summary>
internal interface ITagAllocationService
{
    /// <summary>
    /// Выделяет указанное количество тегов.
    /// </summary>
    /// <param name="existingTags">Остальные теги.</param>
    /// <param name="type">Тип тега.</param>
    /// <param name="count">Количество тегов.</param>
    /// <param name="startAddress">Стартовый адрес.</param>
    /// <param name="firstAddress">Противоположный стартовый адрес.</param>
    List<Tag> AllocateTags(IReadOnlyCollection<Tag> existingTags, string type, int count, int startAddress, int firstAddress);

    /// <summary>
    /// Предпросмотр диапазона созданния тегов.
    /// </summary>
    /// <param name="existingTags">Остальные созданные теги.</param>
    /// <param name="type">Тип тегов.</param>
    /// <param name="count">Количество тегов.</param>
    /// <param name="startAddress">Первый адрес.</param>
    /// <param name="firstAddress">Неиспользуемый адрес.</param>
    (int start, int end) PreviewAllocationRange(IReadOnlyCollection<Tag> existingTags, string type, int count, int startAddress, int firstAddress);

    /// <summary>
    /// Перераспределяет теги согласно выравнивания.
    /// </summary>
    /// <param name="tags">Теги.</param>
    /// <param name="startAddress">Стартовый адрес.</param>
    void Reallocate(IReadOnlyCollection<Tag> tags, int startAddress);

    /// <summary>
    /// Можно ли изменить первый адрес функций.
    /// </summary>
    /// <param name="existingTags">Существующие теги.</param>
    /// <param name="startAddress">Новый первый адрес.</param>
    bool CanChangeStartAddress(IReadOnlyCollection<Tag> existingTags, int startAddress);
}
