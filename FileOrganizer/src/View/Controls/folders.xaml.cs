/*
 * WPF user control whose content and any bindings live in its XAML; the code-behind only triggers
 * loading that markup.
 */
using FileOrganizer.View.CustomWindows;
using FileOrganizer.View.Models.MainView.ControlsModels;
using FileOrganizer.View.Models.MainView.ControlsModels.Bindings;
using System.Windows;
using System.Windows.Controls;

namespace FileOrganizer.View.Controls
{
    /// <summary>
    /// Interaction logic for Folders.xaml
    /// </summary>
    public partial class Folders : UserControl
    {
        public Folders()
        {
            // Builds the control from its XAML, so later constructor code can use its named
            // elements.
            InitializeComponent();
        }
    }
}
