/*
 * Formats a bound value with a composite format string passed as the converter parameter. A
 * parameter starting with "___" names an application resource, and that resource's string becomes
 * the format. In the designer the result is an empty string, and an unset value is passed through.
 * When no usable format remains, the value is returned only if it is a string, otherwise null.
 */
using AlbeLix.Helper;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace FileOrganizer.ViewModel.Converters
{
    [ValueConversion(typeof(object), typeof(string))]
    public class StringFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // At design time the empty string keeps the designer from showing format placeholders
            // or failing on missing data.
            if (DebugHelper.IsDesignTime())
            {
                return "";
            }

            var paramString = parameter as string;
            // Returning UnsetValue lets the binding behave as if it produced no value, for example
            // by using its fallback.
            if (value == DependencyProperty.UnsetValue)
            {
                return DependencyProperty.UnsetValue;
            }
            if (string.IsNullOrWhiteSpace(paramString))
            {
                // `as string` gives null for a value that is not a string, so a non-string value
                // without a format shows nothing.
                return value as string;
            }

            if (!string.IsNullOrWhiteSpace(paramString) && paramString.StartsWith("___"))
            {
                // TrimStart removes every leading underscore, not only three, so "___Key" and
                // "____Key" both look up "Key".
                paramString = paramString.TrimStart(new char[] { '_' });
                try
                {
                    // A resource that is not a string becomes null here. If the lookup throws, the
                    // exception is swallowed and the trimmed key itself stays as the format.
                    paramString = Application.Current.FindResource(paramString) as string;

                }
#pragma warning disable CS0168 // Variable ist deklariert, wird aber nie verwendet
                catch (Exception e)
#pragma warning restore CS0168 // Variable ist deklariert, wird aber nie verwendet
                {

                }
            }
            // Catches a resource that was missing as a string or is blank after the lookup.
            if (string.IsNullOrWhiteSpace(paramString))
            {
                return value as string;
            }

            // Example: the format "{0} files" with the value 3 gives "3 files", using the
            // binding's culture for numbers and dates.
            return string.Format(culture, paramString, value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
