/*
 * Immutable outcome of a parameter check, created only through Success or Fail. Success carries
 * the parsed value. Fail carries the error text, an optional help message and a code, and the
 * parts a result does not set stay null or zero.
 */
namespace Modbus.Application.Common.Validation;

internal class ParameterValidationResult
{
    private ParameterValidationResult(bool success, string error, object value, string helpMessage, int errorCode = 0)
    {
        ErrorCode = errorCode;
        IsSuccess = success;
        ErrorMessage = error;
        ParsedValue = value;
        HelpMessage = helpMessage;
    }

    public static ParameterValidationResult Success(object value = null) =>
        new(true, null, value, null);

    /// <summary>
    /// parameterId becomes the ErrorCode of the project error the failure turns into.
    /// </summary>
    public static ParameterValidationResult Fail(string error, string helpMessage = null, int parameterId = 0) =>
        new(false, error, null, helpMessage, parameterId);

    /// <summary>
    /// Casts without converting, so asking for a type other than the stored one throws; a failed
    /// result holds null, which throws for a value-type T.
    /// </summary>
    public T GetValue<T>() => (T)ParsedValue;
    public bool IsSuccess { get; }
    public string ErrorMessage { get; }
    public string HelpMessage { get; }
    public object ParsedValue { get; }
    public int ErrorCode { get; }
}
