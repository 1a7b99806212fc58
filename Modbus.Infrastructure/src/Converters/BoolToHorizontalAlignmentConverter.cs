/*
 * Places the knob of a toggle switch: true puts it on the right, anything else on the left.
 */
using System;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;

namespace Modbus.Infrastructure.Presentation.Converters
{
    internal class BoolToHorizontalAlignmentConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => value is true ? HorizontalAlignment.Right : HorizontalAlignment.Left;

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
            => BindingOperations.DoNothing;
    }
}
