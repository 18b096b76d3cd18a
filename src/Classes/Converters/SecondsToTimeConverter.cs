/*
 * Formats a number of seconds as a string for WPF bindings, using the converter parameter as a
 * custom TimeSpan format with optional bracketed markers: [h\:] shows hours only when hours or
 * days exist, [d\.] puts a localized day count in front, and [\.fff] appends milliseconds.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace AudioRecorderFree.Classes.Converters
{
    [ValueConversion(typeof(Double), typeof(string))]
    public class SecondsToTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double dValue = 0.0;
            if (!double.TryParse(value.ToString(), out dValue))
            {
                throw new ArgumentException("Cannot convert value to double");
            }

            TimeSpan ts = TimeSpan.FromSeconds(dValue);
            string sResult = parameter as string;
            if (sResult == null || sResult.Length < 1)
            {
                sResult = @"hh\:mm\:ss";
            }

            
            // With [d\.][h\:]mm\:ss[\.fff] and 90061.5 seconds, the markers leave h\:mm\:ss, which
            // gives 1:01:01, then "1 Day 1:01:01", and finally "1 Day 1:01:01.500".
            if (sResult.Contains("[h\\:]"))
            {
                // ts.Hours excludes whole days, so the Days test keeps a zero hour visible past a
                // full day.
                sResult = sResult.Replace("[h\\:]", (ts.Hours > 0 || ts.Days > 0) ? "h\\:" : "");
            }

            bool bShowDays = false;
            if (sResult.Contains("[d\\.]"))
            {
                sResult = sResult.Replace("[d\\.]", "");
                bShowDays = ts.Days > 0;
            }

            bool bAddMilliSeconds = false;
            if (sResult.Contains("[\\.fff]"))
            {
                sResult = sResult.Replace("[\\.fff]", "");
                bAddMilliSeconds = true;
            }

            // All bracket markers are removed by now, because TimeSpan.ToString throws a
            // FormatException on unescaped literal characters.
            sResult = ts.ToString(sResult);
            if (bShowDays)
            {
                sResult = ts.Days.ToString() + " " + (ts.Days == 1 ? Ash_Lang2.Interop.Lang._("AudioRecorder.SecondsToTimeConverter.day", "Day") : Ash_Lang2.Interop.Lang._("AudioRecorder.SecondsToTimeConverter.days", "Days")) + " " + sResult;
            }

            if (bAddMilliSeconds)
            {
                sResult = sResult + "." + ts.Milliseconds.ToString("000");
            }

            return sResult;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
