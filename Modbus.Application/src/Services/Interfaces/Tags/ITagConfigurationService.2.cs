using Modbus.Application.Services.Tags;
using TargetParser;

namespace Modbus.Application.Services.Interfaces.Tags;

/// <summary>
/// Сервис, управляющий конфигурацией тегов.
/// </summary>
internal interface ITagConfigurationService
{
    /// <summary>
    /// Стандартный тип данных тега.
    /// </summary>
    string DefaultDataType { get; }

    /// <summary>
    /// Получает дефолтную функцию.
    /// </summary>
    /// <param name="type">Тип данных тега.</param>
    TagFunction DefaultFunction(string type);

    /// <summary>
    /// Инициализация конфигурации тегов.
    /// </summary>
    /// <param name="maxRegisters">Максимальное количество регистров.</param>
    /// <param name="tagComponents">Список компонентов тегов.</param>
    void Initialize(int maxRegisters, List<Component> tagComponents);

    /// <summary>
    /// Получает типы данных.
    /// </summary>
    IList<string> GetAvailableDataTypes();

    /// <summary>
    /// Получает функции, доступные к выделению тегу.
    /// </summary>
    /// <param name="type">Тип данных тегов.</param>
    IList<TagFunction> GetAvailableFunctions(string type);

    /// <summary>
    /// Получает размер типа данных в регистрах.
    /// </summary>
    /// <param name="type">Тип данных тега.</param>
    int GetRegisterSize(string type);

    /// <summary>
    /// Получает выравнивание типа данных в регистрах.
    /// </summary>
    /// <param name="type">Тип данных тега.</param>
    int GetAlignment(string type);

    /// <summary>
    /// Выравнивает адрес тега относительно выравнивания типа данных.
    /// </summary>
    /// <param name="address">Адрес.</param>
    /// <param name="alignment">Выравнивание.</param>
    int AlignAddress(int address, int alignment);

    /// <summary>
    /// Находит свободный адрес, относительно других диапазонов.
    /// </summary>
    /// <param name="occupiedRanges">Диапазоны, занятые другими тегами.</param>
    /// <param name="fromAddress">Адрес, от которого следует начинать поиск.</param>
    /// <param name="size">Размер тега.</param>
    /// <param name="alignment">Выравнивание тега.</param>
    int FindNextFreeAddress(List<(int start, int end)> occupiedRanges, int fromAddress, int size, int alignment);

    /// <summary>
    /// Максимальное доступное количество регистров.
    /// </summary>
    int MaxRegisters { get; }

    /// <summary>
    /// Получает словарь битовой маски.
    /// </summary>
    /// <param name="type">Тип данных тегов.</param>
    IDictionary<string, string> GetBitmask(string type);

    /// <summary>
    /// Сброс конфигурации.
    /// </summary>
    void Reset();

    /// <summary>
    /// Признак того, функция Input или нет.
    /// </summary>
    bool? GetIsSwitchableAsInput(string? functionEnumValue);
}
