using System.Windows.Controls;

namespace FileOrganizer.View.Controls {
    // TUT: user control with code behind
    public partial class NewConditionPanel : UserControl {
        /// <summary>
        /// No DataContext is assigned here; bindings use the inherited one unless the XAML
        /// overrides it.
        /// </summary>
        public NewConditionPanel() {
            this.InitializeComponent();
        }
    }
}
