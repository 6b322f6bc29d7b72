/*
 * Code-behind for a WPF user control whose visuals are declared in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace FileOrganizer.Resources.Images.xaml
{
    /// <summary>
    /// Interaktionslogik für UpdateSettingsImage.xaml
    /// </summary>
    public partial class UpdateSettingsImage : UserControl
    {
        public UpdateSettingsImage()
        {
            // Creates the markup's elements when the control is constructed.
            InitializeComponent();
        }
    }
}
