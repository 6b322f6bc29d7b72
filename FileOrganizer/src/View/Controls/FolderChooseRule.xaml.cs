using System.Windows;
using System.Windows.Controls;
using FileOrganizer.ViewModel.ViewModels;

namespace FileOrganizer.View.Controls {
    // TUT: user control with code behind
    public partial class FolderChooseRule : UserControl {
        /// <summary>
        /// No DataContext is set here; bindings inherit the parent's unless the XAML sets one.
        /// </summary>
        public FolderChooseRule() {
            this.InitializeComponent();
        }
    }
}
