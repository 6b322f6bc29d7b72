/*
 * WPF user control whose content is defined entirely by its XAML markup; the code-behind
 * contributes no logic of its own.
 */
using FileOrganizer.View.CustomWindows;
using FileOrganizer.View.Models.MainView.ControlsModels;
using FileOrganizer.View.Models.MainView.ControlsModels.Bindings;
using System.Windows;
using System.Windows.Controls;

namespace FileOrganizer.View.Controls
{
    /// <summary>
    /// Interaction logic for Log.xaml
    /// </summary>
    public partial class Log : UserControl
    {
        public Log()
        {
            // Builds the control from its XAML, so any logic added here must follow this call.
            InitializeComponent();
        }
    }
}
