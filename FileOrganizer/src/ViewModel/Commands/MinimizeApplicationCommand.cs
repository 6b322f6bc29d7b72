/*
 * Implements a command that minimizes the application's main window; it can always run.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace FileOrganizer.ViewModel.Commands
{
    public class MinimizeApplicationCommand : ICommand
    {
        public void Execute(object parameter)
        {
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
            // Raises CanExecuteChanged after minimizing, though CanExecute always returns true
            // anyway.
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;
    }
}
