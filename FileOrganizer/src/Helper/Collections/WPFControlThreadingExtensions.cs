/*
 * Runs an action on a dispatcher's thread: directly when the caller is already on it, otherwise
 * synchronously through Invoke at the given priority.
 */
using System;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Threading;

namespace FileOrganizer.Helper.Collections
{
  public static class WPFControlThreadingExtensions
  {
    public static void InvokeIfRequired(this Dispatcher disp, Action action, DispatcherPriority priority)
    {
      if (disp.Thread != System.Threading.Thread.CurrentThread)
        disp.Invoke(priority, action);
      else
        action();
    }
  }
}
