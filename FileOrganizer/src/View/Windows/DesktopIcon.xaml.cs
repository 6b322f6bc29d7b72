/*
 * Shows a small desktop window that takes dropped files and folders, expands the folders into
 * files and passes the whole list to the main view model's rule execution, with a progress circle
 * and an animation as feedback. Its position is saved as fractions of the work area, measured from
 * the nearest corner. SaveLocation, GetRelativeCornerLocation and SetRelativeCornerLocation form a
 * round trip that also restores that spot after display settings change. Changing IconSize resizes
 * the window and circle, then realigns the window to the corner it was nearest. A one-second timer
 * polls the view model's Done flag to replay the animation.
 */
using AlbeLix.Helper;
using FileOrganizer.Helper;
using FileOrganizer.Model;
using FileOrganizer.Model.Enums;
using FileOrganizer.ViewModel.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Application = System.Windows.Application;
using DataFormats = System.Windows.DataFormats;
using DragEventArgs = System.Windows.DragEventArgs;
using Timer = System.Timers.Timer;

namespace FileOrganizer.View.Windows
{
    /// <summary>
    /// Interaction logic for DesktopIcon.xaml
    /// </summary>
    public partial class DesktopIcon : Window
    {
        /// <summary>
        /// Set by the constructor, so the most recently built window is the one ApplyIconSize
        /// reuses.
        /// </summary>
        private static DesktopIcon _instance;

        private readonly MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Position at the last save; Window_MouseUp compares against it so settings are written
        /// only when the window actually moved.
        /// </summary>
        private double _lastTop;
        private double _lastLeft;
        private Timer _timer;
        /// <summary>
        /// Starts as Hidden, so the constructor's first assignment runs the sizing switch unless
        /// the settings also select Hidden.
        /// </summary>
        private DesktopIconSize _iconSize = DesktopIconSize.Hidden;

        public static DesktopIcon Instance => _instance;

        public DesktopIconSize IconSize
        {
            get => _iconSize;
            set
            {
                if (_iconSize != value)
                {
                    _iconSize = value;

                    // Captured before Width and Height change, so realignment works from the old
                    // rectangle. Example on a 1920-wide area: a 125 icon at Left 1000 growing to
                    // 250 lies right of center, so its new Left is 1125 - 250 = 875 and its right
                    // edge stays at 1125.
                    Rect rToRestore = RestoreBounds;

                    switch (_iconSize)
                    {
                        case DesktopIconSize.Hidden:
                            // Hidden only hides the window and keeps its current size and
                            // position.
                            Visibility = Visibility.Hidden;
                            break;
                        case DesktopIconSize.Small:
                            Width = Height = 70;
                            ProgressCircle.Radius = 21;
                            ProgressCircle.StrokeThickness = 3;
                            ani.Diameter = 56;
                            break;
                        case DesktopIconSize.Normal:
                            Width = Height = 125;
                            ProgressCircle.Radius = 55;
                            ProgressCircle.StrokeThickness = 5;
                            ani.Diameter = 100;
                            break;
                        case DesktopIconSize.Big:
                            Width = Height = 250;
                            ProgressCircle.Radius = 110;
                            ProgressCircle.StrokeThickness = 10;
                            ani.Diameter = 200;
                            break;
                    }

                    if (_iconSize != DesktopIconSize.Hidden)
                    {
                        RealignIconLocation(rToRestore);
                        Visibility = Visibility.Visible;
                    }
                }
            }
        }

        public DesktopIcon()
        {
            InitializeComponent();
            _instance = this;

            var settings = App.Settings;
            Topmost = settings.TopmostIcon;
            // The stored index is cast straight to DesktopIconSize, so its values follow the
            // enum's numbering.
            IconSize = (DesktopIconSize)settings.SelectedIndex;
            _mainWindowViewModel = VMContainer.Get<MainWindowViewModel>();

            // A saved relative location wins; otherwise the view model's absolute location is
            // used, and a missing or origin point falls back to the work area's bottom-right
            // corner.
            if (settings.RelativeDesktopIconLocation is Point profileLocation)
            {
                SetRelativeCornerLocation(profileLocation);
            }
            else
            {
                Point? targetLocation = _mainWindowViewModel.IconLocation;

                if (targetLocation == new Point() || !targetLocation.HasValue)
                {
                    targetLocation = GetDefaultLocation();
                }
                EnsureVisible(targetLocation.Value);
            }
            DataContext = _mainWindowViewModel;
        }

        /// <summary>
        /// Any visible size creates the window on first use; the new instance is reached through
        /// Instance because the constructor registers itself. Hidden never creates a window and
        /// only hides an existing one. A null topmost leaves Topmost unchanged.
        /// </summary>
        public static void ApplyIconSize(DesktopIconSize iconSize, bool? topmost = null)
        {
            if (iconSize != DesktopIconSize.Hidden)
            {
                if (Instance == null)
                {
                    new DesktopIcon();
                }
                Instance.IconSize = iconSize;
                if (topmost != null)
                {
                    Instance.Topmost = topmost.Value;
                }
                Instance.Show();
            }
            else
            {
                if (Instance != null)
                {
                    Instance.IconSize = iconSize;
                }
            }
        }

        /// <summary>
        /// Called on a timer thread, so the work is marshalled to the UI dispatcher before touching
        /// the view model or the animation; clearing Done makes each completion start the animation
        /// only once.
        /// </summary>
        private void HandleTimer()
        {
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                if (_mainWindowViewModel?.Done == true)
                {
                    _mainWindowViewModel.Done = false;
                    ani.Start();
                }
            }));
        }

        private void Grid_Drop(object sender, DragEventArgs e)
        {
            // hack to start animation directly
            ani.Start();

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Folders in the drop are expanded to files by FileHelper before any rule runs.
                var dragDropFiles = new List<string>((string[])e.Data.GetData(DataFormats.FileDrop));
                var dropFiles = FileHelper.FoldersToFiles(dragDropFiles);
                _mainWindowViewModel.ExecuteAllRulesFromDesktopIcon(dropFiles);
            }
        }

        private void Grid_Initialized(object sender, EventArgs e)
        {
            // Waits 100 ms on a pool thread, then starts the animation on the UI dispatcher.
            ThreadPool.QueueUserWorkItem(new WaitCallback((_) =>
            {
                Thread.Sleep(100);
                Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                {
                    ani.Start();
                }));
            }));
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            _timer?.Stop();

            // SystemEvents is static and would otherwise keep a reference to this window after it
            // closes.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;

            SaveLocation();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once, so an existing timer is re-enabled instead of adding
            // a second one.
            if (_timer == null)
            {
                _timer = new Timer(1000);
                _timer.Elapsed += (senderd, ed) => { HandleTimer(); };
                _timer.Start();
            }
            else if (!_timer.Enabled)
            {
                _timer.Enabled = true;
            }

            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
        }

        /// <summary>
        /// Bottom-right corner of the work area; for a 1920x1040 area and a 125 icon this is (1795,
        /// 915).
        /// </summary>
        private Point GetDefaultLocation()
        {
            Rect workArea = SystemParameters.WorkArea;

            return new Point(
                workArea.Right - Width,
                workArea.Bottom - Height);
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void Window_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            ShowContextMenu();
        }

        private void ShowContextMenu()
        {
            if (ContextMenu == null)
            {
                ContextMenu = new ContextMenu();
            }

            if (ContextMenu.DataContext == null)
            {
                ContextMenu.DataContext = DataContext;
            }

            ContextMenu.IsOpen = true;
        }

        private void Window_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Saves only when the position changed since the last save.
            if (Top != _lastTop || Left != _lastLeft)
            {
                SaveLocation();
            }

            if (e.ChangedButton == MouseButton.Right)
                ShowContextMenu();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        private void Window_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            _mainWindowViewModel.ShowMainWindowCommand.Execute(null);
        }

        /// <summary>
        /// Last saved corner-relative position, reapplied when display settings change.
        /// </summary>
        private Point _relativeLocation;

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            SetRelativeCornerLocation(_relativeLocation);
        }

        /// <summary>
        /// Clamps each axis between 0 and the work area's far edge minus the window size; X 1900
        /// with width 125 on a 1920 area becomes 1795, and -30 becomes 0. Every placement is then
        /// persisted.
        /// </summary>
        private void EnsureVisible(Point newLocation)
        {
            Rect workArea = SystemParameters.WorkArea;
            Left = Math.Max(0, Math.Min(newLocation.X, workArea.Right - Width));
            Top = Math.Max(0, Math.Min(newLocation.Y, workArea.Bottom - Height));

            SaveLocation();
        }

        /// <summary>
        /// Calculates a logical position to the nearest corner
        /// based on given bounds and move the icon there.
        /// </summary>
        /// <param name="previousBounds"></param>
        private void RealignIconLocation(Rect previousBounds)
        {
            // With no previous bounds there is no corner to keep, so the position is left to the
            // caller.
            if (previousBounds.IsEmpty)
            {
                return;
            }

            Rect workArea = SystemParameters.WorkArea;
            Point center = new Point(
                workArea.Width / 2,
                workArea.Height / 2);
            // On each axis, the half of the work area the old bounds start in decides which edge
            // is kept: the right or bottom edge past the center, otherwise the left or top.
            Point newLocation = new Point
            {
                X = previousBounds.X >= center.X ?
                    previousBounds.Right - Width :
                    previousBounds.Left,

                Y = previousBounds.Y >= center.Y ?
                    previousBounds.Bottom - Height :
                    previousBounds.Top
            };

            EnsureVisible(newLocation);
        }

        /// <summary>
        /// Returns the nearest corner of the window as fractions of the work area. Example on
        /// 1920x1040 with a 125 icon: Left 1795, Top 915 is past center on both axes, giving
        /// (1920/1920, 1040/1040) = (1, 1); Left 10, Top 20 gives (10/1920, 20/1040).
        /// </summary>
        private Point GetRelativeCornerLocation()
        {
            Rect workArea = SystemParameters.WorkArea;
            Point center = new Point(
                workArea.Width / 2,
                workArea.Height / 2);
            double left = Left, top = Top;

            if (Left >= center.X)
            {
                left += Width;
            }
            if (Top >= center.Y)
            {
                top += Height;
            }

            return new Point(
                left / workArea.Width,
                top / workArea.Height);
        }

        /// <summary>
        /// Inverse of GetRelativeCornerLocation: fractions of 0.5 or more mark a far edge, so the
        /// window size is subtracted. Example: (1, 1) on a 2560x1400 area with a 125 icon gives
        /// (2435, 1275).
        /// </summary>
        private void SetRelativeCornerLocation(Point location)
        {
            Rect workArea = SystemParameters.WorkArea;
            double widthOffset = location.X >= 0.5 ? Width : 0;
            double heightOffset = location.Y >= 0.5 ? Height : 0;

            location.X = workArea.Width * location.X - widthOffset;
            location.Y = workArea.Height * location.Y - heightOffset;
            EnsureVisible(location);
        }

        private void SaveLocation()
        {
            // Runs on every move, resize and display change, so settings are written to disk each
            // time.
            _relativeLocation = GetRelativeCornerLocation();

            App.Settings.RelativeDesktopIconLocation = _relativeLocation;
            App.Settings.Save();

            _lastTop = Top;
            _lastLeft = Left;
        }
    }
}
