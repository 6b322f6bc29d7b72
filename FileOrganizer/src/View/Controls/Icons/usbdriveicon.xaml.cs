/*
 * WPF user control whose content comes entirely from its XAML; the code-behind only loads that
 * markup.
 */
using FileOrganizer.View.CustomWindows;
using FileOrganizer.View.Models.MainView.ControlsModels;
using FileOrganizer.View.Models.MainView.ControlsModels.Bindings;
using System.Windows;
using System.Windows.Controls;
using static System.Net.Mime.MediaTypeNames;


namespace FileOrganizer.View.Controls.Icons
{
    /// <summary>
    /// Interaction logic for UsbDriveIcon.xaml
    /// </summary>
    public partial class UsbDriveIcon : UserControl
    {
        public UsbDriveIcon()
        {
            // Builds the control from its XAML markup and sets any fields declared with x:Name,
            // which stay null until this call.
            InitializeComponent();
        }
    }
}
