using System.Windows;
using System.Windows.Controls;

namespace FileOrganizer.View.Views
{
    /// <summary>
    /// Interaktionslogik für MainView.xaml
    /// </summary>
    public partial class MainView : UserControl
    {
        public MainView()
        {
            // Builds the view from its XAML; named elements are unset beforehand.
            InitializeComponent();
        }
    }
}
