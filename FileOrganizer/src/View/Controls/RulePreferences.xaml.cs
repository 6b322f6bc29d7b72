using System.Windows;
using System.Windows.Controls;
using FileOrganizer.ViewModel.ViewModels;

namespace FileOrganizer.View.Controls {
    // TUT: user control with code behind
    public partial class RulePreferences : UserControl {
        /// <summary>
        /// This only loads the XAML. The DataContext is inherited unless the XAML sets one.
        /// </summary>
        public RulePreferences() {
            this.InitializeComponent();
        }
    }
}
