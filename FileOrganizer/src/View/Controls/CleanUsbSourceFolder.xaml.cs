using System.Windows.Controls;

namespace FileOrganizer.View.Controls {
    // TUT: user control with code behind
    public partial class CleanUsbSourceFolder : UserControl {
        /// <summary>
        /// No DataContext is set here; bindings inherit the parent's unless the XAML sets one.
        /// </summary>
        public CleanUsbSourceFolder() {
            this.InitializeComponent();
        }
    }
}
