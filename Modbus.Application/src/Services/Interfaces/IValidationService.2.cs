using Modbus.Application.Common.Validation;

namespace Modbus.Application.Services.Interfaces;

/// <summary>
/// Валидатор для кастомных параметров.
/// </summary>
internal interface IValidationService
{
    /// <summary>
    /// Валидирует заданное значение.
    /// </summary>
    /// <param name="componentId">ID компонента.</param>
    /// <param name="input">Введенное значение.</param>
    /// <param name="inputId">ID параметра.</param>
    /// <param name="parameterName">Имя параметра.</param>
    ParameterValidationResult Validate(Guid componentId, string input, int? inputId, string? parameterName = null);

    /// <summary>
    /// Валидирует значение, заданное пользователем.
    /// </summary>
    /// <param name="input">Введенное значение.</param>
    /// <param name="label">Название группы параметров.</param>
    ParameterValidationResult ValidateEmptyOrWhitespace(string input, string label);

    /// <summary>
    /// Валидирует количество тегов заданного типа.
    /// </summary>
    /// <param name="input">Введенное значение.</param>
    /// <param name="minValue">Минимальное значение.</param>
    /// <param name="maxValue">Максимальное значение.</param>
    /// <param name="label">Название группы параметров.</param>
    ParameterValidationResult ValidateTagCount(string input, int minValue, int maxValue, string label);

    /// <summary>
    /// Валидирует адрес тега.
    /// </summary>
    /// <param name="address">Введенный адрес.</param>
    /// <param name="minAddress">Минимальный адрес тега.</param>
    /// <param name="maxAddress">Максимальный адрес тега.</param>
    /// <param name="label">Название группы параметров.</param>
    ParameterValidationResult ValidateTagAddress(string address, int? minAddress, int? maxAddress, string label);

    /// <summary>
    /// Валидирует начальный адрес.
    /// </summary>
    /// <param name="input">Введенный адрес.</param>
    /// <param name="label">Название группы параметров.</param>
    ParameterValidationResult ValidateStartAddress(string input, string label);

    /// <summary>
    /// Валидирует маску подсети.
    /// </summary>
    /// <param name="input">Введенное значение.</param>
    /// <param name="label">Название группы параметров.</param>
    ParameterValidationResult ValidateSubnetMask(string input, string label);

    /// <summary>
    /// Валидирует источник.
    /// </summary>
    /// <param name="input">Введенный источник.</param>
    /// <param name="label">Название группы параметров.</param>
    /// <param name="typesize">Кол-во типов.</param>
    ParameterValidationResult ValidateIpAddress(string input, string label, int typesize);
}
