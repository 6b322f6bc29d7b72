/*
 * Writes error text to the application log only when a log exists and its status is Enabled; the
 * exception overload sends message and stack trace joined by " - ".
 */
using MinoDor;

using AbLog.Commons.Enumerations;

using System;

namespace FileOrganizer.Helper
{
    public class LogHelper
    {
        public static void LogError(string e)
        {
            if (AbstractApplication.Log?.Status == AbLogStatus.Enabled)
            {
                AbstractApplication.Log?.Error(e);
            }
        }

        internal static void LogError(Exception e)
        {
            LogError(e.Message + " - " + e.StackTrace);
        }
    }
}
