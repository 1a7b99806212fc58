using Modbus.Application.Properties;
using System.Globalization;

namespace Modbus.Application.Common.Converters;

/// <summary>
/// Класс для преобразования между префиксом маски подсети и точечно-десятичной записью.
/// </summary>
internal static class NetMaskConverter
{
    /// <summary>
    /// Преобразует префикс маски в точечно-десятичный формат.
    /// </summary>
    /// <param name="value">Префикс маски подсети или десятичное число.</param>
    /// <returns>Точечная десятичная представление маски.</returns>
    /// <exception cref="InvalidOperationException">Некорректный формат маски или значение является пустым.</exception>
    public static string FromPrefixOrDotted(string value)
    {
        // Null, empty or whitespace-only input is rejected before trimming, so a blank value never
        // reaches parsing.
        if (string.IsNullOrWhiteSpace(value))
            throw new InvalidOperationException(ExceptionMessages.InvalidSubnetMaskPrefix);

        value = value.Trim();

        // Any dot means dotted notation. It is returned as given (trimmed); only the count of four
        // parts is checked here.
        if (value.Contains('.'))
        {
            var parts = value.Split('.');
            if (parts.Length != 4)
                throw new InvalidOperationException(ExceptionMessages.InvalidSubnetMaskPrefix);

            return value;
        }

        if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var prefixLength))
            throw new InvalidOperationException(ExceptionMessages.InvalidSubnetMaskPrefix);

        // A prefix is the number of leading one bits in a 32-bit mask, so only 0 to 32 can be
        // turned into four octets.
        if (prefixLength is < 0 or > 32)
            throw new InvalidOperationException(ExceptionMessages.InvalidSubnetMaskPrefix);

        if (prefixLength == 0)
            return "0.0.0.0";

        // Subtraction binds tighter than a shift, so this is -1 << (32 - prefix). Example: a
        // prefix of 24 gives 0xFFFFFF00, which is 255.255.255.0.
        var mask = unchecked(-1 << 32 - prefixLength);

        // The mask is negative as an int, so the unsigned shift keeps sign bits out of the higher
        // octets.
        uint byte1 = (uint)(mask >>> 24 & 0xFF);
        uint byte2 = (uint)(mask >>> 16 & 0xFF);
        uint byte3 = (uint)(mask >>> 8 & 0xFF);
        uint byte4 = (uint)(mask & 0xFF);

        return $"{byte1}.{byte2}.{byte3}.{byte4}";
    }

    /// <summary>
    /// Конвертирует маску из точечного десятичного формата в префикс.
    /// </summary>
    /// <param name="value">Точечная десятичная маска.</param>
    /// <returns>Префикс маски подсети (количество установленных битов).</returns>
    /// <exception cref="InvalidOperationException">Некорректный формат маски.</exception>
    public static string FromDottedToPrefix(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            throw new InvalidOperationException(ExceptionMessages.InvalidSubnetMaskPrefix);

        value = value.Trim();
        var parts = value.Split('.');

        if (parts.Length != 4)
            throw new InvalidOperationException(ExceptionMessages.InvalidSubnetMaskPrefix);

        var bytes = new byte[4];
        for (var i = 0; i < 4; i++)
            if (!byte.TryParse(parts[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out bytes[i]))
                throw new InvalidOperationException(ExceptionMessages.InvalidSubnetMaskPrefix);

        // The bytes widen to int, and a first octet of 128 or more makes the result negative. The
        // uint cast below restores the bit pattern.
        var mask = bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3];

        if (!IsValidSubnetMask((uint)mask))
            throw new InvalidOperationException(ExceptionMessages.InvalidSubnetMaskPrefix);

        var prefixLength = 0;
        for (var m = (uint)mask; (m & 0x80000000) != 0; m <<= 1)
            prefixLength++;

        return prefixLength.ToString();
    }

    private static bool IsValidSubnetMask(uint mask)
    {
        var inverted = ~mask + 1;
        return (inverted & inverted - 1) == 0;
    }
}
