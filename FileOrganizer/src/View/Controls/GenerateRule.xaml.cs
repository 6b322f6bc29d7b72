using System.Windows.Controls;

namespace FileOrganizer.View.Controls {
    // TUT: user control with code behind
    public partial class GenerateRule : UserControl {
        /// <summary>
        /// This only loads the XAML. The DataContext is inherited unless the XAML sets one.
        /// </summary>
        public GenerateRule() {
            this.InitializeComponent();
        }
    }
}
