/*
 * Code-behind for the popup control; its constructor only loads the XAML-defined layout.
 */
using System.Windows.Controls;
using FileOrganizer.ViewModel.ViewModels;

namespace FileOrganizer.View.Controls {
    public partial class NotifyIconPopup : UserControl {
        public NotifyIconPopup() {
            this.InitializeComponent();
        }
    }
}
