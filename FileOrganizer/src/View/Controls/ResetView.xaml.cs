/*
 * Constructor-only code-behind: InitializeComponent builds the control from its XAML markup.
 */
using System.Windows.Controls;

namespace FileOrganizer.View.Controls {
    public partial class ResetView : UserControl {
        public ResetView() {
            this.InitializeComponent();
        }
    }
}
