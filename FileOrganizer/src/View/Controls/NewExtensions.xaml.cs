/*
 * Code-behind whose constructor only loads the control's XAML markup via InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace FileOrganizer.View.Controls {
    public partial class NewExtensions : UserControl {
        public NewExtensions() {
            this.InitializeComponent();
        }
    }
}
