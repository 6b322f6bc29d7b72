/*
 * WPF user control whose content is defined entirely by its XAML markup; the code-behind holds no
 * fields or handlers.
 */
using FileOrganizer.View.CustomWindows;
using FileOrganizer.View.Models.MainView.ControlsModels;
using FileOrganizer.View.Models.MainView.ControlsModels.Bindings;
using System.Windows;
using System.Windows.Controls;

namespace FileOrganizer.View.Controls
{
    /// <summary>
    /// Interaction logic for DefaultFolder.xaml
    /// </summary>
    public partial class DefaultFolder : UserControl
    {
        public DefaultFolder()
        {
            // Builds the control from its XAML, so any logic added to this constructor must run
            // after this call.
            InitializeComponent();
        }
    }
}
