/*
 * Implements a command that switches the main window between maximized and normal size.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace FileOrganizer.ViewModel.Commands
{
    public class ToggleApplicationSizeCommand : ICommand
    {
        public void Execute(object parameter)
        {
            // Any state other than Maximized counts as not maximized, so Normal and Minimized both
            // become Maximized; only Maximized goes back to Normal.
            Application.Current.MainWindow.WindowState = Application.Current.MainWindow.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;
    }
}
