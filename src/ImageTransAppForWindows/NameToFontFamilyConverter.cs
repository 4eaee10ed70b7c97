/*
 * Converts a bound font name into a WPF FontFamily by looking it up in App.FontDictionary. It
 * falls back to the family of the system default font when the value is not a string or the name
 * is not in the dictionary, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace ImageTransAppForWindows
{
    public class NameToFontFamilyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            FontFamily fontFamily = new FontFamily(System.Drawing.SystemFonts.DefaultFont.Name);
            FontFamily font;
            if (value is string && App.FontDictionary.TryGetValue((string)value, out font))
            {
                fontFamily = font;
            }
            return fontFamily;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
