/*
 * Declared in the views' resources: the bitmask expander caption, close when expanded and open
 * otherwise.
 */
using System;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Modbus.Infrastructure.Properties;

namespace Modbus.Infrastructure.Presentation.Converters
{
    internal class BoolToExpanderTextConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => value is true ? ModbusSlaveUILabels.CloseBitMask : ModbusSlaveUILabels.OpenBitMask;

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
            => BindingOperations.DoNothing;
    }
}
