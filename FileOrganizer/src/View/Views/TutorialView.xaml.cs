/*
 * Uses the TutorialViewModel from VMContainer as the data context and starts the anim element on
 * double-click, mouse enter or mouse down.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FileOrganizer.View.Controls.DesktopIcon;
using FileOrganizer.ViewModel.Interfaces;
using FileOrganizer.ViewModel.ViewModels;

namespace FileOrganizer.View.Views {
    public partial class TutorialView : UserControl {
        public TutorialView() {
            this.InitializeComponent();
            // Unlike RuleView, the data context comes from VMContainer rather than a new instance.
            this.DataContext = VMContainer.Get<TutorialViewModel>();
        }

        private void anim_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            this.ToggleAnimation();
        }

        /// <summary>
        /// Despite its name, this only calls Start; nothing here stops the animation.
        /// </summary>
        private void ToggleAnimation() {
            this.anim.Start();
        }

        private void Grid_MouseEnter(object sender, MouseEventArgs e) {
            this.anim.Start();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e) {
            this.anim.Start();
        }
    }
}
