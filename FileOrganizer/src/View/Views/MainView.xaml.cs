/*
 * Code-behind with only a constructor that loads the view's XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace FileOrganizer.View.Views {
    public partial class MainView : UserControl {
        public MainView() {
            this.InitializeComponent();
        }
    }
}
