/*
 * Code-behind for the settings view; the constructor only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace FileOrganizer.View.Views {
    public partial class SettingsView : UserControl {
        public SettingsView() {
            this.InitializeComponent();
        }
    }
}
