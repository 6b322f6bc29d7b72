/*
 * Extends the WPF Slider so that pressing the mouse or dragging the thumb blocks value-change
 * handling and reports the blocked state to a SmoothSliderHelper. Drag completion and mouse up
 * lift the block. During a thumb drag, Slider's own auto tool tip, read through reflection, is
 * rewritten to show the position as minutes and seconds of TotalMediaLength.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using FileOrganizer.Helper;

namespace FileOrganizer.View.Controls
{
    internal class SmoothSlider : Slider
    {
        #region Public Properties

        public static readonly DependencyProperty TotalMediaLengthProperty =
            DependencyProperty.Register(
                nameof(TotalMediaLength),
                typeof(TimeSpan),
                typeof(SmoothSlider),
                new PropertyMetadata(TimeSpan.Zero));

        /// <summary>
        /// Notified through OnRaiseUpdateEvent, with the new value, each time
        /// IsUpdatePositionBlocked is assigned.
        /// </summary>
        public SmoothSliderHelper sliderHelper;

        public SmoothSlider()
        {
            sliderHelper = new SmoothSliderHelper();
        }

        public TimeSpan TotalMediaLength
        {
            get { return (TimeSpan) GetValue(TotalMediaLengthProperty); }
            set { SetValue(TotalMediaLengthProperty, value); }
        }

        /// <summary>
        /// FormatAutoToolTipContent only checks that this is non-empty; its text is not applied as
        /// a format.
        /// </summary>
        public string AutoToolTipFormat { get; set; }

        private bool _isUpdatePositionBlocked;

        public bool IsUpdatePositionBlocked
        {
            get => _isUpdatePositionBlocked;
            protected set
            {
                _isUpdatePositionBlocked = value;
                sliderHelper.OnRaiseUpdateEvent(IsUpdatePositionBlocked);
            }
        }

        #endregion

        #region Protected Methods

        protected override void OnThumbDragCompleted(DragCompletedEventArgs e)
        {
            IsUpdatePositionBlocked = false;
            base.OnThumbDragCompleted(e);
            // Dropping the cached tool tip makes the next drag read Slider's field again.
            _autoToolTip = null;
        }

        protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            IsUpdatePositionBlocked = true;
            base.OnThumbDragStarted(e);
            FormatAutoToolTipContent();
        }

        protected override void OnThumbDragDelta(DragDeltaEventArgs e)
        {
            base.OnThumbDragDelta(e);
            FormatAutoToolTipContent();
        }

        /// <summary>
        /// While blocked, the base handling, which raises ValueChanged in RangeBase, is skipped, so
        /// moves during a press or drag are not reported.
        /// </summary>
        protected override void OnValueChanged(double oldValue, double newValue)
        {
            if (!IsUpdatePositionBlocked)
            {
                base.OnValueChanged(oldValue, newValue);
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            IsUpdatePositionBlocked = true;
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            IsUpdatePositionBlocked = false;
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Formats the auto tool tip content.
        /// </summary>
        private void FormatAutoToolTipContent()
        {
            // Runs only when a format is set and TotalMediaLength has a local value, so the unset
            // default of TimeSpan.Zero is not used.
            if (!string.IsNullOrEmpty(AutoToolTipFormat)
                && ReadLocalValue(TotalMediaLengthProperty) != DependencyProperty.UnsetValue)
            {
                // Treats the tool tip content as a fraction of the full length: content 0.5 with
                // 180 seconds gives 90 seconds, shown as 01:30. The mm part holds only the minutes
                // component, so hours are not shown.
                double value = Double.Parse(AutoToolTip.Content.ToString()) * TotalMediaLength.TotalSeconds;

                AutoToolTip.Content = TimeSpan.FromSeconds(value).ToString(@"mm\:ss");
            }
        }

        #endregion

        #region Auto Tool Tip fix

        private ToolTip _autoToolTip;

        public ToolTip AutoToolTip
        {
            get
            {
                if (_autoToolTip == null)
                {
                    // GetValue yields null while Slider's private field is still unset.
                    FieldInfo fieldInfo =
                        typeof(Slider).GetField(
                            "_autoToolTip",
                            BindingFlags.Instance | BindingFlags.NonPublic
                        );

                    _autoToolTip = fieldInfo.GetValue(this) as ToolTip;
                }

                return _autoToolTip;
            }
            set => _autoToolTip = value;
        }

        #endregion
    }
}
