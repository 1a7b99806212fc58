/*
 * Shows an enum value as text: the EnumMessages label named after the enum type and value (for
 * example "WordOrderSwap"), or the value's own name when there is no such label.
 */
using System;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Modbus.Infrastructure.Properties;

namespace Modbus.Infrastructure.Presentation.Converters
{
    internal class EnumToLocalizedStringConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is not Enum enumValue)
                return value?.ToString();

            return EnumMessages.ResourceManager.GetString(enumValue.GetType().Name + enumValue, culture)
                   ?? enumValue.ToString();
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
            => BindingOperations.DoNothing;
    }
}
