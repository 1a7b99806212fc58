/*
 * Declared in the views' resources: true when every bound value is true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia.Data.Converters;

namespace Modbus.Infrastructure.Presentation.Converters
{
    internal class BoolMultiConverter : IMultiValueConverter
    {
        public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
            => values.All(value => value is true);
    }
}
