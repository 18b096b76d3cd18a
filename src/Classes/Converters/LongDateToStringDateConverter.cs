/*
 * Shows a long timestamp as a date string in WPF bindings, turning it into a DateTime with
 * Utils.getDateTimeFromPeruTime and filling in the app's selected date pattern.
 */
using Peru;
using System;
using System.Globalization;
using System.Windows.Data;

namespace AudioRecorderFree.Classes.Converters
{
    [ValueConversion(typeof(Int64), typeof(string))]
    class LongDateToStringDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            long lValue = 0;
            // The value is parsed from its text form, so any value whose ToString is a whole
            // number works, and other text throws.
            if (!long.TryParse(value.ToString(), out lValue))
            {
                throw new ArgumentException("Cannot convert value to long");
            }

            DateTime result = Utils.getDateTimeFromPeruTime(lValue);
            string sFormat = AppInfo.PropertiesInfo.SelectedDateFormat;
            if (sFormat == null || sFormat.Length < 1)
            {
                sFormat = "dd.MM.yyyy";
            }

            // Only dd, MM and yyyy are replaced, as plain text, and everything else stays literal,
            // so the default gives "05.03." and then the year for day 5 of month 3.
            sFormat = sFormat.Replace("dd", result.Day.ToString("D2"));
            sFormat = sFormat.Replace("MM", result.Month.ToString("D2"));
            sFormat = sFormat.Replace("yyyy", result.Year.ToString());

            return sFormat;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
