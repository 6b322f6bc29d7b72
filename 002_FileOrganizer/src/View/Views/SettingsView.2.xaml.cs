using System.Windows;
using System.Windows.Controls;

namespace FileOrganizer.View.Views
{
    /// <summary>
    /// Interaktionslogik für SettingsView.xaml
    /// </summary>
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            // Builds the view from its XAML; named elements are unset beforehand.
            InitializeComponent();
        }
    }
}
