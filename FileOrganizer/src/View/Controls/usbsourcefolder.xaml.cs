/*
 * WPF user control whose content is defined entirely by its XAML markup; the code-behind contains
 * no handlers or state.
 */
using FileOrganizer.View.CustomWindows;
using FileOrganizer.View.Models.MainView.ControlsModels;
using FileOrganizer.View.Models.MainView.ControlsModels.Bindings;
using System.Windows;
using System.Windows.Controls;

namespace FileOrganizer.View.Controls
{
    /// <summary>
    /// Interaction logic for UsbSourceFolder.xaml
    /// </summary>
    public partial class UsbSourceFolder : UserControl
    {
        public UsbSourceFolder()
        {
            // Builds the control from its XAML, so any x:Name fields are null before this call and
            // set after it.
            InitializeComponent();
        }
    }
}
