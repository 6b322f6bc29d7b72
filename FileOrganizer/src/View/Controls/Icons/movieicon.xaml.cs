/*
 * WPF user control whose content is defined entirely by its XAML markup; the code-behind adds no
 * state or behavior.
 */
using FileOrganizer.View.CustomWindows;
using FileOrganizer.View.Models.MainView.ControlsModels;
using FileOrganizer.View.Models.MainView.ControlsModels.Bindings;
using System.Windows;
using System.Windows.Controls;


namespace FileOrganizer.View.Controls.Icons
{
    /// <summary>
    /// Interaction logic for MovieIcon.xaml
    /// </summary>
    public partial class MovieIcon : UserControl
    {
        public MovieIcon()
        {
            // Builds the control from its XAML, so any constructor code that uses named elements
            // must come after this call.
            InitializeComponent();
        }
    }
}
