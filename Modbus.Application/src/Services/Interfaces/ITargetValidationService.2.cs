using System.Collections.Immutable;
using TargetParser;

namespace Modbus.Application.Services.Interfaces;

/// <summary>
/// Every method returns void, so a passed or failed check is not visible in the signature;
/// reporting is left to the implementation. In ValidateStringProperty, checkedValues is a params
/// array placed after optional parameters. To pass allowed values positionally, channelId and
/// requiredProperty must also be given, or the values must be passed by name.
/// ValidateNumberProperty takes the value as a nullable string, while its bounds are optional uint
/// values, so parsing happens inside the implementation. The enum checks take a nullable
/// ImmutableArray of internal types, so callers may pass no schema types at all.
/// </summary>
internal interface ITargetValidationService
{
    /// <summary>
    /// Проверяет, что все каналы id присутствуют.
    /// </summary>
    void ValidateRequiredChannels(Component component, int[] requiredChannelIds);

    /// <summary>
    /// Проверяет, что значение свойства присутствует в допустимых значениях.
    /// </summary>
    /// <param name="propertyName">Название свойства.</param>
    /// <param name="propertyValue">Значение свойства, которое нужно проверить.</param>
    /// <param name="channelId">ID канала, к которому относится проверяемое свойство.</param>
    /// <param name="requiredProperty">true, если свойства нет в конфигурации - вернуть ошибку, false - вернуть, что все ок.</param>
    /// <param name="checkedValues">Допустимые значения проверяемого свойства.</param>
    void ValidateStringProperty(string propertyName, string propertyValue, string? channelId = null, bool requiredProperty = true, params string[] checkedValues);

    /// <summary>
    /// Проверяет, что Number-свойство находится в допустимом диапазоне от minValue до maxValue.
    /// </summary>
    /// <param name="propertyName">Название свойства.</param>
    /// <param name="propertyValue">Значение свойства, которое нужно проверить.</param>
    /// <param name="channelId">ID канала, к которому относится проверяемое свойство.</param>
    /// <param name="minValue">Минимальное допустимое значение.</param>
    /// <param name="maxValue">Максимальное допустимое значение.</param>
    /// <param name="requiredProperty">true, если свойства нет в конфигурации - вернуть ошибку, false - вернуть, что все ок.</param>
    void ValidateNumberProperty(string propertyName, string? propertyValue, string channelId, uint? minValue = null, uint? maxValue = null, bool requiredProperty = true);

    /// <summary>
    /// Проверяет, что тип свойства - internal, или присутствует в допустимых value.
    /// </summary>
    /// <param name="typeName">Название свойства.</param>
    /// <param name="channelId">ID канала, к которому относится проверяемое свойство.</param>
    /// <param name="standartTypes">Допустимые стандартные типы.</param>
    /// <param name="internalTypes">Внутренние типы из схемы.</param>
    void ValidateInternalOrStandartTypeProperty(string typeName, string channelId, string[] standartTypes, ImmutableArray<InternalType>? internalTypes = null);

    /// <summary>
    /// Проверяет, что указанный тип существует среди internalTypes, и что его свойство internalPropertyName существует, и оно отличается от типов Tag и DeviceTag.
    /// </summary>
    /// <param name="channelId">ID канала, к которому относится проверяемое свойство.</param>
    /// <param name="typeName">Имя типа из Type-компонента, все internal-enum-значения которого надо проверить</param>
    /// <param name="internalTypes">Перечень типов из конфигурации c Category=internal.</param>
    /// <param name="internalPropertyName">Имя свойства типа.</param>
    void ValidateInternalTypeProperty(string typeName, string channelId, string internalPropertyName, ImmutableArray<InternalType>? internalTypes);

    /// <summary>
    /// Проверяет, что указанный тип существует среди internalTypes, и что все его Enum-значения действительно существуют, и не указан Simple-тип.
    /// </summary>
    /// <param name="typeName">Имя типа из Type-компонента, все internal-enum-значения которого надо проверить</param>
    /// <param name="internalTypes">Перечень типов из конфигурации c Category=internal.</param>
    /// <param name="onlySpecifiedEnums">true - проверяет вхождение всех enum-значений internalType в checkedValues, Simple не допускается; false - enum-значения internalType должны быть из списка допустимых стандартных типов(Boolean, Byte и тд), и не должны быть Tag или DeviceTag(Simple типы).</param>
    /// <param name="checkedValues">Допустимые значения enum-значений internalType</param>
    void ValidateInternalTypesEnum(string typeName, ImmutableArray<InternalType>? internalTypes, bool onlySpecifiedEnums = false, params string[] checkedValues);
}
