using System;
using System.Windows.Threading;

namespace AlbeLix.Collections
{
    public static class WPFControlThreadingExtensions
    {
        /// <summary>
        ///     WPF control's dispatcher invocation - that will invoke if
        ///     current thread doesn't match target thread
        /// </summary>
        public static void InvokeIfRequired(this Dispatcher disp, Action action, DispatcherPriority priority)
        {
            // Runs the action directly when already on the dispatcher's thread; otherwise it
            // blocks until the dispatcher has run it at the given priority.
            if (disp.Thread != System.Threading.Thread.CurrentThread)
            {
                disp.Invoke(priority, action);
            } else
                action();
        }
    }
}
