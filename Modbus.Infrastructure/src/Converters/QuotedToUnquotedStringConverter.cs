/*
 * Shows a quoted text (an IP address is stored as '192.168.0.1') without its quotes.
 */
using System;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace Modbus.Infrastructure.Presentation.Converters
{
    internal class QuotedToUnquotedStringConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => value?.ToString()?.Trim('\'');

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
            => BindingOperations.DoNothing;
    }
}
