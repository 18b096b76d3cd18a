/*
 * Formats a bound value as text for WPF bindings: its ToString result is placed into a mask passed
 * as the converter parameter, at each %VALUE% placeholder; converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace AudioRecorderFree.Classes.Converters
{
    [ValueConversion(typeof(Int32), typeof(string))]
    public class IntToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string sResult = value.ToString();

            string sMaskPattern = parameter as string;
            // A missing or empty mask yields the bare value, and a mask lacking the placeholder
            // gets it appended, so "Track " with 5 gives "Track 5".
            if (sMaskPattern == null || sMaskPattern.Length < 1)
            {
                sMaskPattern = "%VALUE%";
            }
            else
            {
                if (!sMaskPattern.Contains("%VALUE%"))
                {
                    sMaskPattern = sMaskPattern + "%VALUE%";
                }
            }

            return sMaskPattern.Replace("%VALUE%", sResult);
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
