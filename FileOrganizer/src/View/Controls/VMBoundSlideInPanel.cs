/*
 * Canvas that shows one named child at a time, chosen from ShowableViewModel, and switches between
 * children with eased slide animations. UpdateView runs on load and whenever ShowableViewModel
 * changes. It finds the child whose Name matches the view name for the model, sets its
 * DataContext, and either shows it at once or hands it to ShowContent. ShowContent compares the
 * PositionX/PositionY attached values of the current and next child to pick a direction, then
 * SlideOut and SlideIn move both children along Canvas.Left/Top at the same time. The four offsets
 * shrink both the area children are sized to and the clip rectangle that masks the sliding.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AlbeLix.Extensions;
using AlbeLix.Helper;
using Artefact.Animation;
using FileOrganizer.Helper;
using FileOrganizer.ViewModel.ViewModels;
using FileOrganizer.ViewModels;

namespace FileOrganizer.View.Controls
{
    public class VMBoundSlideInPanel : Canvas
    {
        /// <summary>
        /// Decides which axis GetDirection checks first when both grid coordinates differ; the
        /// constructor sets it to true although the metadata default is false.
        /// </summary>
        public bool HasYDirectionPriority
        {
            get => (bool) GetValue(HasYDirectionPriorityProperty);
            set => SetValue(HasYDirectionPriorityProperty, value);
        }

        /// <summary>
        /// Duration passed to ArtefactAnimator for both the outgoing and the incoming slide.
        /// </summary>
        public double SlideTime
        {
            get => (double) GetValue(SlideTimeProperty);
            set => SetValue(SlideTimeProperty, value);
        }

        /// <summary>
        /// Last clip applied; UpdateMask compares against it to avoid replacing Clip with an
        /// identical geometry.
        /// </summary>
        private Rect _maskRect;

        /// <summary>
        /// Names the edge the incoming child enters from or moves toward. Top brings it down from
        /// above and Bottom up from below. Left brings it in from the right edge and Right in from
        /// the left edge. The current child leaves by the opposite side.
        /// </summary>
        public enum Direction
        {
            Top = 0,
            Left = 1,
            Bottom = 2,
            Right = 3,
        }

        /// <summary>
        /// Set by Show when a slide-in starts, so it already points to the new child while the old
        /// one is still sliding out.
        /// </summary>
        private UIElement _currentSlide;

        /// <summary>
        /// Each offset setter recomputes the clip at once from the current actual size; layout
        /// picks up the offsets on the next measure and arrange.
        /// </summary>
        public double BottomOffset
        {
            get => _bottomOffset;
            set
            {
                _bottomOffset = value;
                this.UpdateMask(this.ActualWidth, this.ActualHeight);
            }
        }

        public double LeftOffset
        {
            get => _leftOffset;
            set
            {
                _leftOffset = value;
                this.UpdateMask(this.ActualWidth, this.ActualHeight);
            }
        }

        public double RightOffset
        {
            get => _rightOffset;
            set
            {
                _rightOffset = value;
                this.UpdateMask(this.ActualWidth, this.ActualHeight);
            }
        }

        public double TopOffset
        {
            get => _topOffset;
            set
            {
                _topOffset = value;
                this.UpdateMask(this.ActualWidth, this.ActualHeight);
            }
        }

        /// <summary>
        /// At design time no Loaded handler is attached, so UpdateView then runs only through
        /// ShowableViewModel changes.
        /// </summary>
        public VMBoundSlideInPanel()
        {
            HasYDirectionPriority = true;
            SlideTime = 0.4;
            this.VerticalAlignment = VerticalAlignment.Stretch;
            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            if (DebugHelper.IsDesignTime())
            {
                return;
            }
            this.Loaded += this.OnLoaded;
        }

        #region PositionX

        /// <summary>
        /// Column of a child in the slide grid; it is registered without metadata, so an unset
        /// value reads as 0. A negative value keeps the child out of the horizontal comparison.
        /// </summary>
        public static readonly DependencyProperty PositionXProperty = DependencyProperty.RegisterAttached(
            "PositionX",
            typeof(int),
            typeof(VMBoundSlideInPanel));

        public static void SetPositionX(UIElement element, int value)
        {
            element.SetValue(PositionXProperty, value);
        }

        public static int GetPositionX(UIElement element)
        {
            return (int) element.GetValue(PositionXProperty);
        }

        #endregion

        #region PositionY

        /// <summary>
        /// Row counterpart of PositionX, used the same way for the vertical comparison.
        /// </summary>
        public static readonly DependencyProperty PositionYProperty = DependencyProperty.RegisterAttached(
            "PositionY",
            typeof(int),
            typeof(VMBoundSlideInPanel));

        public static void SetPositionY(UIElement element, int value)
        {
            element.SetValue(PositionYProperty, value);
        }

        public static int GetPositionY(UIElement element)
        {
            return (int) element.GetValue(PositionYProperty);
        }

        #endregion

        public static readonly DependencyProperty HasYDirectionPriorityProperty = DependencyProperty.Register(
            nameof(HasYDirectionPriority),
            typeof(bool),
            typeof(VMBoundSlideInPanel),
            new PropertyMetadata(false));

        #region ShowableViewModel

        public static readonly DependencyProperty ShowableViewModelProperty = DependencyProperty.Register(
            nameof(ShowableViewModel),
            typeof(SerializableBaseViewModel),
            typeof(VMBoundSlideInPanel),
            new PropertyMetadata(null, PropertyChangedCallback));

        /// <summary>
        /// Any change to ShowableViewModel re-runs UpdateView, which may start a slide; the
        /// callback only accepts VMBoundSlideInPanel instances.
        /// </summary>
        private static void PropertyChangedCallback(
            DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            VMBoundSlideInPanel page = dependencyObject as VMBoundSlideInPanel;
            if (page == null)
            {
                throw new Exception();
            }

            if (dependencyPropertyChangedEventArgs.Property == ShowableViewModelProperty)
            {
                page.UpdateView();
            }
        }

        #endregion

        // not using media timeline because of smoothly view switching effect.
        public static readonly DependencyProperty SlideTimeProperty = DependencyProperty.Register(
            nameof(SlideTime),
            typeof(double), typeof(VMBoundSlideInPanel),
            new PropertyMetadata(0d));

        #region Private Fields

        private double _leftOffset;
        private double _rightOffset;
        private double _topOffset;
        private double _bottomOffset;

        #endregion

        #region Private Methods


        /// <summary>
        /// Every slide, in and out, uses the SineEaseIn curve.
        /// </summary>
        private static PercentHandler GetTransitionType()
        {
            return AnimationTransitions.SineEaseIn;
        }

        /// <summary>
        /// Hidden rather than Collapsed keeps the element's layout space while it cannot be hit or
        /// used.
        /// </summary>
        private static void Hide(UIElement element)
        {
            if (element == null)
            {
                return;
            }

            element.IsHitTestVisible = false;
            element.Visibility = Visibility.Hidden;
            element.IsEnabled = false;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Falls back to the MainViewModel from VMContainer when no model is set, so an unset
        /// property still resolves to a model.
        /// </summary>
        public SerializableBaseViewModel ShowableViewModel
        {
            get
            {
                var showableViewModel = this.GetValue(ShowableViewModelProperty) as SerializableBaseViewModel;
                if (showableViewModel != null)
                {
                    return showableViewModel;
                }
                return VMContainer.Get<MainViewModel>();
            }
            set { SetValue(ShowableViewModelProperty, value); }
        }

        #endregion

        /// <summary>
        /// Expects _currentSlide to be set; UpdateView calls this only after a first child has been
        /// shown.
        /// </summary>
        public void ShowContent(UIElement element)
        {
            // right now, we can only change slider-type-element + slider-type-element

            int? currentX = (int?) _currentSlide.GetValue(PositionXProperty);
            int? currentY = (int?) _currentSlide.GetValue(PositionYProperty);
            int? nextX = (int?) element.GetValue(PositionXProperty);
            int? nextY = (int?) element.GetValue(PositionYProperty);

            if (currentX == null || nextX == null)
            {
                throw new MissingFieldException(PositionXProperty.Name);
            }

            if (currentY == null || nextY == null)
            {
                throw new MissingFieldException(PositionYProperty.Name);
            }

            // Each difference is current minus next, and a negative coordinate on either side
            // drops that axis. Example: current X 2 and next X 1 give 1, which GetDirection maps
            // to Right, so the new child enters from the left.
            int? directionX = currentX < 0 || nextX < 0 ? null : currentX - nextX;
            int? directionY = currentY < 0 || nextY < 0 ? null : currentY - nextY;

            // When neither axis gives a difference, the -1 forces a Left slide, so every switch is
            // animated.
            if ((directionX == null || directionX == 0) && (directionY == null || directionY == 0))
            {
                directionX = -1;
            }

            Direction? direction = GetDirection(directionX, directionY);
            if (!direction.HasValue)
            {
                return;
            }

            // Both animations start together; the old child is hidden only when its slide-out
            // completes.
            SlideOut(_currentSlide, direction.Value, SlideTime);
            SlideIn(element, direction.Value, SlideTime);
        }

        /// <summary>
        /// Children are measured against the space left after the offsets, while the panel reports
        /// the base Canvas size. Example: 800 wide with LeftOffset 50 and RightOffset 30 gives 720.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size size = base.MeasureOverride(availableSize);
            Size _availableSize = new Size(
                Math.Max(0, availableSize.Width - LeftOffset - RightOffset),
                Math.Max(0, availableSize.Height - TopOffset - BottomOffset));

            foreach (UIElement child in InternalChildren)
            {
                child.Measure(_availableSize);
            }

            return size;
        }

        /// <summary>
        /// Each child gets an explicit Width and Height equal to the inner area, and the foreach
        /// cast requires every child to be a FrameworkElement. The clip is then refreshed for the
        /// final size.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            Size size = base.ArrangeOverride(finalSize);
            Size _finalSize = new Size(
                Math.Max(0, size.Width - LeftOffset - RightOffset),
                Math.Max(0, size.Height - TopOffset - BottomOffset));

            foreach (FrameworkElement child in InternalChildren)
            {
                child.Width = _finalSize.Width;
                child.Height = _finalSize.Height;
            }

            this.UpdateMask(finalSize.Width, finalSize.Height);
            return size;
        }

        /// <summary>
        /// Every newly added element starts hidden and parked at Double.MaxValue on both axes, so
        /// it stays out of view until SlideIn positions it; removals are ignored.
        /// </summary>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            if (!(visualAdded is UIElement))
            {
                return;
            }

            UIElement element = (UIElement) visualAdded;

            Hide(element);

            element.SetValue(Canvas.LeftProperty, Double.MaxValue);
            element.SetValue(Canvas.TopProperty, Double.MaxValue);
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            this.UpdateView();
        }

        /// <summary>
        /// At design time the child named MainPage is used. Otherwise the name comes from
        /// FileHelper.GetViewName for the model, and a missing child throws through Guard.
        /// </summary>
        private void UpdateView()
        {
            FrameworkElement nextElement = null;
            if (DebugHelper.IsDesignTime())
            {
                nextElement = this.FindChildByName("MainPage");
            }
            else
            {
                Guard.ThrowIfNull(ShowableViewModel, "ShowableViewModel shouldn't be null");
                string viewName = FileHelper.GetViewName(ShowableViewModel);
                nextElement = this.FindChildByName(viewName);
                Guard.ThrowIfNull(nextElement, "Element shouldn't be null");
            }

            // If the same child is already shown, only its DataContext is refreshed and no slide
            // runs.
            if (nextElement != null && Equals(nextElement, this._currentSlide))
            {
                nextElement.DataContext = this.ShowableViewModel;
                return;
            }

            if (nextElement != null)
            {
                nextElement.DataContext = this.ShowableViewModel;

                if (_currentSlide == null)
                {
                    // For the first child, a zero-duration Top slide moves it straight to its
                    // resting position at TopOffset and LeftOffset.
                    this.SlideIn(nextElement, Direction.Top, 0);
                }
                else
                {
                    this.ShowContent(nextElement);
                }
            }
            else
            {
                Console.WriteLine("SlideInPanel show view: " + ShowableViewModel?.ToString() + "- " +
                                  "does not have a uielement " +
                                  "attached");
            }
        }

        /// <summary>
        /// Returns null for blank names; otherwise returns the first child whose Name matches
        /// exactly, with Children cast to FrameworkElement.
        /// </summary>
        private FrameworkElement FindChildByName(String name)
        {
            return string.IsNullOrWhiteSpace(name)
                ? null
                : this.Children.Cast<FrameworkElement>().FirstOrDefault(child => child.Name == name);
        }

        /// <summary>
        /// Leaves the clip unchanged while no child is visible, for example before the first view
        /// is shown. Example: 800 by 600 with offsets left 50, top 20, right 30 and bottom 10 gives
        /// a clip of Rect(50, 20, 720, 570).
        /// </summary>
        private void UpdateMask(Double width, Double height)
        {
            if (this.InternalChildren.Cast<FrameworkElement>()
                .All(child => child.Visibility != Visibility.Visible))
            {
                return;
            }

            Rect rect = new Rect(LeftOffset, TopOffset, Math.Max(0, width - LeftOffset - RightOffset),
                Math.Max(0, height - TopOffset - BottomOffset));

            if (Equals(rect, _maskRect))
            {
                return;
            }

            _maskRect = rect;
            this.Clip = new RectangleGeometry(_maskRect);
        }

        /// <summary>
        /// Checks the priority axis first and uses the other only when the first is null or zero. A
        /// positive difference maps to Top or Right and a negative one to Bottom or Left. Returns
        /// null when neither axis differs.
        /// </summary>
        private Direction? GetDirection(int? directionX, int? directionY)
        {
            if (HasYDirectionPriority)
            {
                if (directionY != null && directionY != 0)
                {
                    return directionY > 0 ? Direction.Top : Direction.Bottom;
                }

                if (directionX != null && directionX != 0)
                {
                    return directionX > 0 ? Direction.Right : Direction.Left;
                }
            }
            else
            {
                if (directionX != null && directionX != 0)
                {
                    return directionX > 0 ? Direction.Right : Direction.Left;
                }

                if (directionY != null && directionY != 0)
                {
                    return directionY > 0 ? Direction.Top : Direction.Bottom;
                }
            }

            return null;
        }

        /// <summary>
        /// Moves the element fully past the edge opposite the one the new child enters from,
        /// counting the matching offset. For example, Top sends it to ActualHeight plus
        /// BottomOffset, below the panel.
        /// </summary>
        private void SlideOut(UIElement element, Direction direction, double time)
        {
            EaseObject easeObject;
            switch (direction)
            {
                case Direction.Top:
                    easeObject = ArtefactAnimator.AddEase(element, Canvas.TopProperty, this.ActualHeight + BottomOffset, time,
                        GetTransitionType());
                    break;
                case Direction.Left:
                    easeObject = ArtefactAnimator.AddEase(element, Canvas.LeftProperty, -this.ActualWidth - LeftOffset, time,
                        GetTransitionType());
                    break;
                case Direction.Bottom:
                    easeObject = ArtefactAnimator.AddEase(element, Canvas.TopProperty, -this.ActualHeight - TopOffset, time,
                        GetTransitionType());
                    break;
                case Direction.Right:
                    easeObject = ArtefactAnimator.AddEase(element, Canvas.LeftProperty, this.ActualWidth + RightOffset, time,
                        GetTransitionType());
                    break;
                default:
                    throw new NotImplementedException("No GetStoryboard for " + direction);
            }

            // The element is stored on the ease object so OnSlideOutComplete can hide it when the
            // animation ends.
            easeObject.Data = element;
            easeObject.Complete += this.OnSlideOutComplete;
        }

        private void OnSlideOutComplete(EaseObject easeObject, double percent)
        {
            Hide(easeObject.Data as UIElement);
        }

        /// <summary>
        /// Shows the element and records it as current, places it just outside the panel on the
        /// entry side, then eases the moving coordinate to the offset-adjusted resting position.
        /// </summary>
        private void SlideIn(UIElement element, Direction direction, double time)
        {
            Show(element);

            switch (direction)
            {
                case Direction.Top:
                    element.SetValue(Canvas.TopProperty, -this.ActualHeight - TopOffset);
                    element.SetValue(Canvas.LeftProperty, LeftOffset);
                    ArtefactAnimator.AddEase(element, Canvas.TopProperty, TopOffset, time, GetTransitionType());
                    break;
                case Direction.Left:
                    element.SetValue(Canvas.TopProperty, TopOffset);
                    element.SetValue(Canvas.LeftProperty, this.ActualWidth + RightOffset);
                    ArtefactAnimator.AddEase(element, Canvas.LeftProperty, LeftOffset, time, GetTransitionType());
                    break;
                case Direction.Bottom:
                    element.SetValue(Canvas.TopProperty, this.ActualHeight + BottomOffset);
                    element.SetValue(Canvas.LeftProperty, LeftOffset);
                    ArtefactAnimator.AddEase(element, Canvas.TopProperty, TopOffset, time, GetTransitionType());
                    break;
                case Direction.Right:
                    element.SetValue(Canvas.TopProperty, TopOffset);
                    element.SetValue(Canvas.LeftProperty, -this.ActualWidth - LeftOffset);
                    ArtefactAnimator.AddEase(element, Canvas.LeftProperty, LeftOffset, time, GetTransitionType());
                    break;
                default:
                    throw new NotImplementedException("No GetStoryboard for " + direction);
            }
        }

        /// <summary>
        /// Counterpart of Hide that also makes the element the current slide.
        /// </summary>
        private void Show(UIElement element)
        {
            if (element == null)
            {
                return;
            }

            element.IsHitTestVisible = true;
            element.Visibility = Visibility.Visible;
            element.IsEnabled = true;
            this._currentSlide = element;
        }
    }
}
