/*
 * Backs a tutorial popup: the close command raises ButtonClicked with OK, then asks the main
 * window view model to close the popup. Handlers subscribed through the message box interface join
 * both this event and the main window view model's event.
 */
using System;
using System.Windows;
using AlbeLix.Commands;
using AbGui.Controls.Dialogs.AbMessageBox.Interfaces;
using FileOrganizer.ViewModels;

namespace FileOrganizer.ViewModel.ViewModels
{
    public class TutorialViewModel : SerializableBaseViewModel, IDisposable, IAbMessageBoxResultCommand
    {
        [NonSerialized]
        private bool disposedValue = false;

        /// <summary>
        /// Builds a new command on every read; it can always execute.
        /// </summary>
        public RelayCommandGeneric<object> CloseCommand => new RelayCommandGeneric<object>(Close, c => true);

        public int ZIndexMessageBoxPanel => 101;
        
        [field: NonSerialized]
        public event ButtonClicked ButtonClicked;

        event ButtonClicked IAbMessageBoxResultCommand.ButtonClicked
        {
            add
            {
                VMContainer.Get<MainWindowViewModel>().ButtonClicked += value;
                this.ButtonClicked += value;
            }
            remove
            {
                VMContainer.Get<MainWindowViewModel>().ButtonClicked -= value;
                ButtonClicked -= value;
            }
        }

        private void Close(object obj)
        {
            Console.WriteLine("Close");
            // Subscribers hear OK before the popup closes; with none, the call is skipped.
            ButtonClicked?.Invoke(MessageBoxResult.OK);
            VMContainer.Get<MainWindowViewModel>().ClosePopup();
        }


        protected virtual void Dispose(bool disposing)
        {
            // Only flips the flag once; later calls do nothing.
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        ~TutorialViewModel()
        {
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }
    }
}
