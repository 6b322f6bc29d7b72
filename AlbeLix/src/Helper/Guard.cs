/*
 * Argument checks that throw on null, blank or out-of-range values. Every check throws
 * ArgumentNullException, including the numeric ones, so callers must catch that type.
 */
using System;
using AlbeLix.Models;

namespace AlbeLix.Helper
{
    public static class Guard
    {
        public static void ThrowIfNull(object objectToCheck, string parameterName)
        {
            if (objectToCheck == null)
            {
                throw new ArgumentNullException(parameterName);
            }
        }

        public static void ThrowIfNullOrWhitespace(string objectToCheck, string parameterName)
        {
            if (string.IsNullOrWhiteSpace(objectToCheck))
            {
                throw new ArgumentNullException(parameterName);
            }
        }

        /// <summary>
        /// Rejects zero and negatives: 0 throws, 1 passes.
        /// </summary>
        public static void ThrowIfNullorLess(int objectToCheck, string parameterName)
        {
            if (objectToCheck <= 0)
            {
                throw new ArgumentNullException(parameterName);
            }
        }

        /// <summary>
        /// Zero is allowed here: 0 passes, -1 throws.
        /// </summary>
        public static void ThrowIfLessThanNull(int objectToCheck, string parameterName)
        {
            if (objectToCheck < 0)
            {
                throw new ArgumentNullException(parameterName);
            }
        }
        
        /// <summary>
        /// Both bounds are inclusive: with min 1 and max 10, both 1 and 10 pass, while 0 and 11
        /// throw.
        /// </summary>
        public static void ThrowIfOutOfBounds(int objectToCheck, int minValue, int maxValue, string parameterName)
        {
            if (objectToCheck > maxValue || objectToCheck < minValue)
            {
                throw new ArgumentNullException(parameterName);
            }
        }

        public static void ValidateAppInformation(AppInformation appInformation)
        {
            // The object is checked first, so reading Features cannot throw a
            // NullReferenceException.
            ThrowIfNull(appInformation, nameof(appInformation));
            ThrowIfNull(appInformation.Features, nameof(appInformation.Features));
        }
    }
}
