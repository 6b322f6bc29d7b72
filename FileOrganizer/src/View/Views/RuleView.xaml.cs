/*
 * Edits a rule through its own RuleViewModel and saves main window state when a key is pressed in
 * the grid.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FileOrganizer.ViewModel.Interfaces;
using FileOrganizer.ViewModel.ViewModels;
using FileOrganizer.ViewModel.ViewModels.Rules;
using RuleViewModel = FileOrganizer.ViewModel.ViewModels.Rules.RuleViewModel;

namespace FileOrganizer.View.Views {
    public partial class RuleView : UserControl {
        public RuleView() {
            this.InitializeComponent();
            // A DataContext set here overrides any inherited one, so each instance gets a new view
            // model.
            this.DataContext = new RuleViewModel();
        }

        private void Grid_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                grid1.Focus();
            }

            // Runs for every key; only Return moves focus first.
            VMContainer.Get<MainWindowViewModel>().SaveState();
        }
    }
}
