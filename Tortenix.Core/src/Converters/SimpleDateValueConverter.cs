/*
 * Formats DateTime values as local-time text and passes every other value through unchanged.
 */
using System;
using System.Globalization;
using MvvmCross;
using MvvmCross.Converters;

namespace Tortenix.Core.Converters
{
    public class SimpleDateValueConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DateTime))
            {
                return value;
            }

            // The parameter must be a format string. With none, "ddd h:mm" gives for example "Mon
            // 2:05" under an English culture.
            var format = parameter ?? "ddd h:mm";

            var dt = (DateTime)value;
            return dt.ToLocalTime().ToString((string)format);
        }
    }
}
