/*
 * Upper-cases the first character with current-culture rules and keeps the rest, so "report"
 * becomes "Report"; null and empty input throw.
 */
using System;
using System.Linq;

namespace FileOrganizer.Helper
{
    public static class StringExtensions
    {
        public static string FirstCharToUpper(this string input)
        {
            if (input == null)
                throw new ArgumentNullException(nameof(input));
            else if (input == "")
                throw new ArgumentException("input cannot be empty", nameof(input));

            return input.First().ToString().ToUpper() + input.Substring(1);
        }
    }
}
