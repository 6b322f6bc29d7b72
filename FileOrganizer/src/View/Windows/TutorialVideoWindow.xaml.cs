/*
 * Code-behind for a WPF window that adds no behaviour beyond loading its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace FileOrganizer.View.Windows
{
    /// <summary>
    /// Interaction logic for TutorialVideoWindow.xaml
    /// </summary>
    public partial class TutorialVideoWindow : Window
    {
        public TutorialVideoWindow()
        {
            // Must run before any named XAML element is used.
            InitializeComponent();
        }
    }
}
