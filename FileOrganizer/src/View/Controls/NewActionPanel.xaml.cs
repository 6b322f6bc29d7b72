using System.Windows.Controls;

namespace FileOrganizer.View.Controls {
    // TUT: user control with code behind
    public partial class NewActionPanel : UserControl {
        /// <summary>
        /// This only loads the XAML. Bindings use the inherited DataContext unless the XAML sets
        /// one.
        /// </summary>
        public NewActionPanel() {
            this.InitializeComponent();
        }
    }
}
