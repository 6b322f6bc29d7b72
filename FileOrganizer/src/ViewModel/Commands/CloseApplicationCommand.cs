/*
 * Implements a command that ends the whole WPF application when executed.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace FileOrganizer.ViewModel.Commands
{
    public class CloseApplicationCommand : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // Passes 1 to Shutdown, so the process exits with code 1 rather than 0.
            Application.Current.Shutdown(1);
        }

        public event EventHandler CanExecuteChanged
        {
            // Forwards subscriptions to CommandManager.RequerySuggested, so WPF re-queries
            // CanExecute on its own schedule.
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }
    }
}
