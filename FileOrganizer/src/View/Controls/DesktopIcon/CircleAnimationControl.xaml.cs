/*
 * A WPF user control that plays a storyboard resource keyed "AimAnimation" and exposes start,
 * pause, stop and resume methods for it. An integer Diameter dependency property is copied into a
 * CircleAnimationViewModel, which the constructor sets as the DataContext. Once the control is
 * loaded, each Diameter change also restarts the storyboard.
 */
using System.Windows;
using System.Windows.Controls;

namespace FileOrganizer.View.Controls.DesktopIcon
{
    /// <summary>
    /// Interaction logic for CircleAnimationControl.xaml
    /// </summary>
    public partial class CircleAnimationControl : UserControl
    {

        public CircleAnimationControl()
        {
            InitializeComponent();
            // The DataContext must be set here, before any Diameter change, because
            // DiameterPropertyChanged casts it to CircleAnimationViewModel.
            DataContext = new CircleAnimationViewModel();
            ((System.Windows.Media.Animation.Storyboard)Resources["AimAnimation"]).Completed += Animation_completed;
        }


        public void Start()
        {
            ((System.Windows.Media.Animation.Storyboard)Resources["AimAnimation"]).Begin();
        }

        public void Pause()
        {
            ((System.Windows.Media.Animation.Storyboard)Resources["AimAnimation"]).Pause();
        }

        public void Stop()
        {
            ((System.Windows.Media.Animation.Storyboard)Resources["AimAnimation"]).Stop();
        }

        public void Continue()
        {
            ((System.Windows.Media.Animation.Storyboard)Resources["AimAnimation"]).Resume();
        }

        #region DependencyProperties
        // CircleAnimationControl.Diameter property
        public int Diameter
        {
            get { return (int)GetValue(DiameterProperty); }
            set { SetValue(DiameterProperty, value); }
        }

        public int HalfDiameter
        {
            // Integer division truncates, so a Diameter of 25 gives 12.
            get { return (int)GetValue(DiameterProperty) / 2; }
        }

        public static readonly System.Windows.DependencyProperty DiameterProperty = System.Windows.DependencyProperty.Register(
            "Diameter",
            typeof(int),
            typeof(CircleAnimationControl),
            new PropertyMetadata(DiameterPropertyChanged)
        );
        private static void DiameterPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CircleAnimationControl control = d as CircleAnimationControl;
            // Skips the update when d is not a CircleAnimationControl.
            if (control is null is false)
            {
                ((CircleAnimationViewModel)control.DataContext).CircleDiameter = (int)e.NewValue;
                // Before loading, only the view model is updated, and the Loaded handler copies
                // Diameter again. After loading, each change calls Begin, which restarts the
                // animation from its start.
                if (control.IsLoaded)
                {
                    control.Start();
                }
            }
        }

        #endregion


        #region EventHandlers
        private void Animation_completed(object sender, System.EventArgs e)
        {
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ((CircleAnimationViewModel)DataContext).CircleDiameter = Diameter;
            // Writes the rendered width and height to the console.
            System.Console.WriteLine(ActualWidth.ToString() + " x " + ActualHeight.ToString());
        }
        #endregion

    }
}
