/*
 * Declared in the views' resources: turns a validity flag into an "is invalid" flag.
 */
using System;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace Modbus.Infrastructure.Presentation.Converters
{
    internal class BoolToInvalidTagConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => value is false;

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
            => BindingOperations.DoNothing;
    }
}
