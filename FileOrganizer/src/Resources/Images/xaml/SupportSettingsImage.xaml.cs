/*
 * Code-behind for a WPF user control with no logic beyond loading its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace FileOrganizer.Resources.Images.xaml
{
    /// <summary>
    /// Interaktionslogik für SupportSettingsImage.xaml
    /// </summary>
    public partial class SupportSettingsImage : UserControl
    {
        public SupportSettingsImage()
        {
            // Without this call the control would render nothing.
            InitializeComponent();
        }
    }
}
