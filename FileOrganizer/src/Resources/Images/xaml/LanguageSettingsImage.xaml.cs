/*
 * Code-behind for a WPF user control that only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace FileOrganizer.Resources.Images.xaml
{
    /// <summary>
    /// Interaktionslogik für LanguageSettingsImage.xaml
    /// </summary>
    public partial class LanguageSettingsImage : UserControl
    {
        public LanguageSettingsImage()
        {
            // Builds the element tree declared in the paired XAML file.
            InitializeComponent();
        }
    }
}
