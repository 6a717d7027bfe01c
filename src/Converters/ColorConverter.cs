/*
 * Turns a bound string into a Color through Color.FromArgb, and any other value, including null,
 * into gray; converting back always throws.
 */
using System.Globalization;

namespace munificence.MoblieApp.Converters;

public class ColorConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is string colorString)
        {
            return Color.FromArgb(colorString);
        }

        return Colors.Gray;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
