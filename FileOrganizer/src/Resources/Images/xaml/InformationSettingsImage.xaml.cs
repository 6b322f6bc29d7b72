/*
 * Code-behind for a WPF user control whose content comes wholly from its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace FileOrganizer.Resources.Images.xaml
{
    /// <summary>
    /// Interaktionslogik für InformationSettingsImage.xaml
    /// </summary>
    public partial class InformationSettingsImage : UserControl
    {
        public InformationSettingsImage()
        {
            // Loads the markup; without it the control stays empty.
            InitializeComponent();
        }
    }
}
