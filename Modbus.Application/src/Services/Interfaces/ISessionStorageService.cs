/*
 * Declares a per-component key-value store in which each component Guid owns its own set of
 * values. Values are written as objects through Store and read back either untyped or through
 * typed getters.
 */
using System;

namespace Modbus.Application.Services.Interfaces
{
    /// <summary>
    /// The typed getters depend on what was stored under the key. Of them, only GetAsInt has a
    /// nullable return that can express no value, GetAsString can return a null reference, and
    /// GetAsBool has no such form. Remove takes a nullable Guid and drops the whole store of a
    /// component rather than single keys.
    /// </summary>
    internal interface ISessionStorageService
    {
        /// <summary>
        /// Получает объект из хранилища по ключу компонента и ключу значения
        /// </summary>
        /// <param name="modelId">Идентификатор компонента</param>
        /// <param name="valueKey">Ключ значения</param>
        /// <returns>Объект, хранящийся в хранилище</returns>
        object GetAsObject(Guid modelId, string valueKey);
        
        /// <summary>
        /// Получает целочисленные значения из хранилища по ключу компонента и ключу значения
        /// </summary>
        /// <param name="modelId">Идентификатор компонента</param>
        /// <param name="valueKey">Ключ значения</param>
        /// <returns>Целочисленное значение, хранящееся в хранилище</returns>
        int? GetAsInt(Guid modelId, string valueKey);

        /// <summary>
        /// Получает строку из хранилища по ключу компонента и ключу значения
        /// </summary>
        /// <param name="modelId">Идентификатор компонента</param>
        /// <param name="valueKey">Ключ значения</param>
        /// <returns>Строка, хранящаяся в хранилище</returns>
        string GetAsString(Guid modelId, string valueKey);

        /// <summary>
        /// Получает bool из хранилища по ключу компонента и ключу значения
        /// </summary>
        /// <param name="modelId">Идентификатор компонента</param>
        /// <param name="valueKey">Ключ значения</param>
        /// <returns>Значение bool, хранящееся в хранилище</returns>
        bool GetAsBool(Guid modelId, string valueKey);


        /// <summary>
        /// Сохраняет значение в хранилище по ключу компонента и ключу значения
        /// </summary>
        /// <param name="modelId">Идентификатор компонента</param>
        /// <param name="valueKey">Ключ значения</param>
        /// <param name="value">Значение для сохранения</param>
        void Store(Guid modelId, string valueKey, object value);

        /// <summary>
        /// Удаляет хранилище компонента
        /// </summary>
        /// <param name="modelId">
        /// Идентификатор компонента
        /// </param>
        void Remove(Guid? modelId); 
    }
}
