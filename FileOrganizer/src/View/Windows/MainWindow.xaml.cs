/*
 * Hosts the main window. Closing only hides it, and its taskbar entry is dropped while minimized
 * or hidden. The data context starts as the MainWindowViewModel and is replaced by each
 * MainViewModel the container reports as constructed. The tutorial, and optionally its video, is
 * shown the first time the window is activated.
 */
using System;
using System.ComponentModel;
using System.Windows;
using AlbeLix.Helper;
using FileOrganizer.ViewModel.ViewModels;

namespace FileOrganizer.View.Windows
{
    public partial class MainWindow
    {
        private bool _initialviewsShown;

        public MainWindow()
        {
            InitializeComponent();

            // In the designer the constructor stops before any view model lookup.
            if (DebugHelper.IsDesignTime())
            {
                return;
            }

            DataContext = VMContainer.Get<MainWindowViewModel>();

            VMContainer.RegisterForChanges<MainViewModel>(ViewModelChanged);
        }

        private void ViewModelChanged(ViewModelEventEnum eventType, object viewModel)
        {
            if (eventType != ViewModelEventEnum.ViewModelContructed)
            {
                return;
            }

            DataContext = viewModel;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling the close and hiding keeps this instance alive so it can be shown again.
            e.Cancel = true;
            Visibility = Visibility.Hidden;
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Minimized || Visibility == Visibility.Hidden)
            {
                ShowInTaskbar = false;
            }
            else
            {
                ShowInTaskbar = true;
            }
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // Activated fires on every focus gain, so the flag limits the tutorial to the first
            // activation of this window.
            if (!_initialviewsShown)
            {
                var settingsVm = VMContainer.Get<SettingsViewModel>();
                var mainWindowVm = VMContainer.Get<MainWindowViewModel>();

                if (settingsVm.InitialTutorial)
                {
                    settingsVm.ShowTutorialCommand.Execute(null);

                    if (App.Settings.ShowTutorialVideo)
                    {
                        mainWindowVm.ShowTutorialVideo(true);
                    }
                }

                _initialviewsShown = true;
            }
        }
    }
}
