/*
 * Formats a double bound in WPF as a whole-number percentage padded to a fixed width, for one-way
 * display. Values that are not double become an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace ImageTransAppForWindows.Converters
{
    public class PercentConverter : MarkupExtension, IValueConverter
    {
        private readonly object len;

        public PercentConverter(object len)
        {
            this.len = len;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = "";
            if (value is double)
            {
                double val = (double)value;
                System.Globalization.NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;
                nfi.PercentDecimalDigits = 0;
                text = val.ToString("P", nfi);
                // The inner Format builds an alignment item such as {0, 5} from len, which
                // right-aligns the percent text in five characters; a negative len left-aligns it.
                text = string.Format(string.Format("{{0, {0}}}", len), text);
            }
            return text;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
