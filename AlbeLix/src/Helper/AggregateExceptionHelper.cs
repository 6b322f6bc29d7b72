/*
 * Flattens nested aggregate exceptions into one inner-exception list, or returns null for null
 * input.
 */
using System;
using System.Collections.Generic;

namespace AlbeLix.Helper
{
    public class AggregateExceptionHelper
    {
        public static IReadOnlyCollection<Exception> GetInnerExceptions(AggregateException exception)
        {
            return exception?.Flatten().InnerExceptions;
        }
    }
}
