/*
 * Checks whether a name matches any culture known to .NET, ignoring case, and returns false for
 * null or empty names.
 */
using System.Globalization;
using System.Linq;

namespace AlbeLix.Helper
{
    public class CultureHelper
    {
        public static bool IsCultureExist(string cultureName)
        {
            if (string.IsNullOrEmpty(cultureName))
                return false;
            return CultureInfo.GetCultures(CultureTypes.AllCultures).Any(culture => string.Equals(culture.Name, cultureName, System.StringComparison.CurrentCultureIgnoreCase));
        }
    }
}
