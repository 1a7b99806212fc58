/*
 * Declared in the views' resources: an error flag as a cell background, the invalid-cell colour
 * when true and transparent otherwise.
 */
using System;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace Modbus.Infrastructure.Presentation.Converters
{
    internal class BoolToBackgroundConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => value is true ? new SolidColorBrush(Color.FromRgb(65, 12, 28)) : Brushes.Transparent;

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
            => BindingOperations.DoNothing;
    }
}
