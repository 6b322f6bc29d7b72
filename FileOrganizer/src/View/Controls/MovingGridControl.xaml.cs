using System.Windows.Controls;

namespace FileOrganizer.View.Controls {
    // TUT: user control with code behind
    public partial class MovingGridControl : UserControl {
        /// <summary>
        /// No DataContext is assigned here; bindings use the inherited one unless the XAML
        /// overrides it.
        /// </summary>
        public MovingGridControl() {
            this.InitializeComponent();
        }
    }
}
