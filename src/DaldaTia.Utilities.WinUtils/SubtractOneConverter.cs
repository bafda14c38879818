/*
 * One-way binding converter: an `int` comes back one less (for example, 5 becomes 4, and 0 becomes
 * -1). Any other value, including null, is returned unchanged, and converting back always throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DaldaTia.Utilities.WinUtils;

public sealed class SubtractOneConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is int intValue)
        {
            return intValue - 1;
        }

        return value;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
