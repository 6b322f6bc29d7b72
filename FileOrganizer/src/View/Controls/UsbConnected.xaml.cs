/*
 * Saves state when the user presses Return in the grid or clicks grid1. Both handlers call Store,
 * which focuses grid1 and then calls SaveState on the MainWindowViewModel returned by VMContainer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FileOrganizer.ViewModel.Interfaces;
using FileOrganizer.ViewModel.ViewModels;
using MessageBox = System.Windows.MessageBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace FileOrganizer.View.Controls {
    // TUT: user control with code behind
    public partial class UsbConnected : UserControl {
        public UsbConnected() {
            this.InitializeComponent();
        }

        private void Grid_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                this.Store(e);
            }
        }

        private void grid1_MouseDown(object sender, MouseButtonEventArgs e) {
            this.Store();
        }

        private void Store(KeyEventArgs e = null) {
            // Focus moves first, so the previously focused input has lost focus before saving.
            grid1.Focus();

            VMContainer.Get<MainWindowViewModel>().SaveState();
        }
    }
}
