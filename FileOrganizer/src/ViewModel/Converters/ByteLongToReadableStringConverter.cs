/*
 * Turns a signed byte count into a short size string for WPF bindings. It picks a 1024-based unit
 * and rounds to one decimal. The binding parameter "number" returns only the signed figure, "text"
 * returns only the unit, and any other parameter returns both joined by a space. Zero takes its
 * own path and is always reported in MB. Converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace FileOrganizer.ViewModel.Converters
{
    [ValueConversion(typeof(Int64), typeof(string))]
    public class ByteLongToReadableStringConverter : IValueConverter
    {
        /// <summary>
        /// Unit suffixes indexed by the power of 1024 found in Convert, from 0 (B) up to 6 (EB).
        /// </summary>
        string[] suf = { "B", "KB", "MB", "GB", "TB", "PB", "EB" }; //Longs run out around EB

        public object Convert(object size, Type targetType, object parameter, CultureInfo culture)
        {
            
            // The value must be a boxed long; unboxing any other type, even a boxed int, throws
            // InvalidCastException.
            long s = (long)size;
            // The logarithm of zero is negative infinity, so zero is answered before the unit is
            // computed.
            if (s == 0)
            {
                if (parameter != null && parameter.ToString() == "number")
                {
                    return "0";
                }
                if (parameter != null && parameter.ToString() == "text")
                {
                    return "MB";
                }
                return "0 MB";
            }
            // The sign is split off so a negative count gets the same unit as its magnitude, and
            // Math.Sign restores it in the result.
            long bytes = Math.Abs(s);

            // Example: 1,572,864 bytes has a base-1024 log of about 2.06, which floors to 2 (MB)
            // and gives 1572864 / 1024² = 1.5, so "1.5 MB". Counts under 1024 give place 0 (B).
            int place = System.Convert.ToInt32(Math.Floor(Math.Log(bytes, 1024)));
            double num = Math.Round(bytes / Math.Pow(1024, place), 1);
            if(parameter != null && parameter.ToString() == "number")
            {
                return (Math.Sign(s) * num).ToString() ;
            }
            if (parameter != null && parameter.ToString() == "text")
            {
                return suf[place];
            }
            return (Math.Sign(s) * num).ToString() + " " + suf[place] ;
        }
        
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
