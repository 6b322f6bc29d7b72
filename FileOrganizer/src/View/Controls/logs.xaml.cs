/*
 * WPF user control whose content and any bindings come entirely from its XAML; the code-behind
 * holds no state.
 */
using FileOrganizer.View.CustomWindows;
using FileOrganizer.View.Models.MainView.ControlsModels;
using FileOrganizer.View.Models.MainView.ControlsModels.Bindings;
using System.Windows;
using System.Windows.Controls;

namespace FileOrganizer.View.Controls
{
    /// <summary>
    /// Interaction logic for Logs.xaml
    /// </summary>
    public partial class Logs : UserControl
    {
        public Logs()
        {
            // Builds the control from its XAML, so named elements are usable only after this call
            // returns.
            InitializeComponent();
        }
    }
}
