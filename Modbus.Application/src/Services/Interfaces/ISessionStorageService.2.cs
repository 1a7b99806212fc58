using Modbus.Domain.ValueObjects;

namespace Modbus.Application.Services.Interfaces;

/// <summary>
/// Values are keyed by both model ID and value key. Remove takes a nullable model ID, so callers
/// may pass one that is not set.
/// </summary>
internal interface ISessionStorageService
{
    /// <summary>
    /// Получить объект сессии по ключу
    /// </summary>
    /// <param name="modelId">Id модели</param>
    /// <param name="valueKey">Ключ объекта</param>
    object? GetAsObject(Guid modelId, string valueKey);

    /// <summary>
    /// Returns a nullable result, unlike GetAsBool, which always returns a plain bool.
    /// </summary>
    int? GetAsInt(Guid modelId, string valueKey);

    /// <summary>
    /// Returns a nullable result, like GetAsInt.
    /// </summary>
    string? GetAsString(Guid modelId, string valueKey);

    /// <summary>
    /// Получить значение объекта сессии по ключу
    /// </summary>
    /// <param name="modelId">Id модели</param>
    /// <param name="valueKey">Ключ объекта</param>
    /// <returns>Значение объекта</returns>
    bool GetAsBool(Guid modelId, string valueKey);

    /// <summary>
    /// Положить объект в сессионное хранилище.
    /// </summary>
    void Store(Guid modelId, string valueKey, object value);

    /// <summary>
    /// Очистка сессии по ID модели
    /// </summary>
    /// <param name="modelId">Id модели</param>
    void Remove(Guid? modelId);
}
