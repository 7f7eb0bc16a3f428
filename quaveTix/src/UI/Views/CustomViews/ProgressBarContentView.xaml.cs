/*
 * Shows a progress bar whose bindable properties are converted and pushed into the named XAML
 * children: gridProgress is the fill, cvBorder's background sits behind it, lblProgressText shows
 * the text and imgProgressGradient is a sliding highlight. Setting ProgressBarProgress works out a
 * target fill width as a percentage of this view's width, then animates gridProgress.WidthRequest
 * to it over one second. Unless custom text is set, the label counts up or down over the same
 * second. Turning on the gradient flag starts a two-second animation that restarts itself from its
 * finished callback until it is aborted. A width change on gridProgressRoot runs the progress
 * handler again so the fill is rescaled.
 */
using System;
using System.ComponentModel;
using quaveTix.Helper;
using quaveTix.Interfaces;
using quaveTix.UI.Helper;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.CustomViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgressBarContentView
    {
        /// <summary>
        /// Animation lengths in milliseconds, as expected by the Xamarin.Forms Animate extension.
        /// </summary>
        const int PROGRESS_ANIMATION_LENGTH = 1000;
        const int PROGRESS_GRADIENT_ANIMATION_LENGTH = 2000;

        /// <summary>
        /// Start and target fill widths, written by OnProgressBarProgressPropertyChanged and read
        /// on every frame by OnProgressAnimation.
        /// </summary>
        double widthRequest;
        double previousWidthRequest;
        /// <summary>
        /// Set only by the gradient handler; it decides whether imgProgressGradient is shown and
        /// animated.
        /// </summary>
        bool isProgressAnimationEnabled;

        /// <summary>
        /// Percentages used to interpolate the label text, so it moves from the old value to the
        /// new one.
        /// </summary>
        double progress;
        double previousProgress;


        public ProgressBarContentView()
        {
            InitializeComponent();
            // Without this subscription the fill would keep a width computed from the old layout
            // after a resize.
            gridProgressRoot.PropertyChanged += OnGridProgressRootChanged;
        }

        void OnGridProgressRootChanged(object sender, PropertyChangedEventArgs eventArgs)
        {
            // The old value is passed as null because the handler never reads it. If
            // ProgressBarProgress is still null, the handler returns at once.
            if (eventArgs.PropertyName == "Width" || eventArgs.PropertyName == "WidthRequest")
            {
                // on device orientation change, update progress width request based on new gridProgress width
                OnProgressBarProgressPropertyChanged(this, null, ProgressBarProgress);
            }
        }

        #region BindableProperties
        public static readonly BindableProperty ProgressBarColorProperty =
            BindableProperty.Create(nameof(ProgressBarColor), typeof(string), typeof(ProgressBarContentView), null, BindingMode.OneWay, propertyChanged: OnProgressBarColorPropertyChanged);

        public string ProgressBarColor
        {
            get => (string)GetValue(ProgressBarColorProperty);
            set => SetValue(ProgressBarColorProperty, value);
        }

        static void OnProgressBarColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Returns before any cast, so the fill keeps its current color when the value is
            // cleared.
            if (newValue is null)
            {
                // avoid default property value conversion
                return;
            }

            string colorValue = newValue.ToString();

            var barContentView = (ProgressBarContentView)bindable;

            // A string the converter cannot turn into a Color raises an exception. It is logged
            // here, and the previous color stays in place.
            var colorTypeConverter = new ColorTypeConverter();
            try
            {
                var color = (Color)colorTypeConverter.ConvertFromInvariantString(colorValue);
                barContentView.gridProgress.BackgroundColor = color;
            }
            catch (Exception ex)
            {
                Logger.WriteLine(ex.Message);
            }
        }


        public static readonly BindableProperty ProgressBarBackgroundColorProperty =
            BindableProperty.Create(nameof(ProgressBarBackgroundColor), typeof(string), typeof(ProgressBarContentView), null, BindingMode.OneWay, propertyChanged: OnProgressBarBackgroundColorPropertyChanged);

        public string ProgressBarBackgroundColor
        {
            get => (string)GetValue(ProgressBarBackgroundColorProperty);
            set => SetValue(ProgressBarBackgroundColorProperty, value);
        }

        /// <summary>
        /// Same pattern as the fill color, but the result is applied to cvBorder's background.
        /// </summary>
        static void OnProgressBarBackgroundColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue is null)
            {
                // avoid default property value conversion
                return;
            }

            string colorValue = newValue.ToString();

            var barContentView = (ProgressBarContentView)bindable;

            var colorTypeConverter = new ColorTypeConverter();
            try
            {
                var color = (Color)colorTypeConverter.ConvertFromInvariantString(colorValue);
                barContentView.cvBorder.BackgroundColor = color;
            }
            catch (Exception ex)
            {
                Logger.WriteLine(ex.Message);
            }
        }


        public static readonly BindableProperty ProgressBarTextColorProperty =
            BindableProperty.Create(nameof(ProgressBarTextColor), typeof(string), typeof(ProgressBarContentView), null, BindingMode.OneWay, propertyChanged: OnProgressBarTextColorPropertyChanged);

        public string ProgressBarTextColor
        {
            get => (string)GetValue(ProgressBarTextColorProperty);
            set => SetValue(ProgressBarTextColorProperty, value);
        }

        /// <summary>
        /// Same pattern again, applied to the label's text color.
        /// </summary>
        static void OnProgressBarTextColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue is null)
            {
                // avoid default property value conversion
                return;
            }

            string colorValue = newValue.ToString();

            var barContentView = (ProgressBarContentView)bindable;

            var colorTypeConverter = new ColorTypeConverter();
            try
            {
                var color = (Color)colorTypeConverter.ConvertFromInvariantString(colorValue);
                barContentView.lblProgressText.TextColor = color;
            }
            catch (Exception ex)
            {
                Logger.WriteLine(ex.Message);
            }
        }


        /// <summary>
        /// Typed as object so it can take a real bool or a string such as "True" from XAML or a
        /// binding.
        /// </summary>
        public static readonly BindableProperty IsProgressGradientAnimationEnabledProperty =
            BindableProperty.Create(nameof(IsProgressGradientAnimationEnabled), typeof(object), typeof(ProgressBarContentView), null, BindingMode.OneWay, propertyChanged: OnIsProgressGradientAnimationEnabledPropertyChanged);

        public object IsProgressGradientAnimationEnabled
        {
            get => GetValue(IsProgressGradientAnimationEnabledProperty);
            set => SetValue(IsProgressGradientAnimationEnabledProperty, value);
        }

        static void OnIsProgressGradientAnimationEnabledPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue is null)
            {
                // avoid default property value conversion
                return;
            }
            // disable progress animation if power save mode is enabled
            if (DependencyService.Get<IPermissionHelper>().CheckPowerSaveModeEnabled())
            {
                // Returning here leaves isProgressAnimationEnabled and the image's visibility as
                // they were.
                return;
            }

            var progressBarContentView = ((ProgressBarContentView)bindable);

            if (newValue is bool)
            {
                bool enabled = (bool)newValue;
                progressBarContentView.isProgressAnimationEnabled = enabled;
            }
            else
            {
                // Comparison ignores case, so "True" and "TRUE" enable it. Anything else,
                // including "1", disables it.
                progressBarContentView.isProgressAnimationEnabled = newValue.ToString().ToLower() == "true";
            }

            // toggle progress gradient animation
            progressBarContentView.imgProgressGradient.IsVisible = progressBarContentView.isProgressAnimationEnabled;
            if (progressBarContentView.isProgressAnimationEnabled)
            {
                // In the finished callback, b is true when the animation was cancelled. Only a run
                // that completes starts the next cycle, which makes the loop endless.
                progressBarContentView.imgProgressGradient.Animate("imgProgressGradient", progressBarContentView.OnProgressGradientAnimation,
                            length: PROGRESS_GRADIENT_ANIMATION_LENGTH, easing: Easing.SinInOut, finished: (d, b) =>
                            {
                                if (!b)
                                {
                                    progressBarContentView.OnProgressGradientAnimationFinished();
                                }
                            });
            }
            else
            {
                // An aborted run reports b as true to its finished callback, so the restart loop
                // stops here.
                progressBarContentView.imgProgressGradient.AbortAnimation("imgProgressGradient");
            }

            // update progress with current progress value to apply default layout/animation settings
            OnProgressBarProgressPropertyChanged(progressBarContentView, progressBarContentView.ProgressBarProgress, progressBarContentView.ProgressBarProgress);
        }

        /// <summary>
        /// time runs from 0 to 1, eased by SinInOut. With a fill width of 200, the image moves from
        /// -200 at time 0 through 0 at 0.5 to 200 at 1.
        /// </summary>
        void OnProgressGradientAnimation(double time)
        {
            // update gradient image position from start to end
            var progressGradientPosition = Lerp(-gridProgress.WidthRequest, gridProgress.WidthRequest, time);
            imgProgressGradient.TranslationX = progressGradientPosition;
        }

        void OnProgressGradientAnimationFinished()
        {
            // This resets to minus the image's own width, not the fill width. The first frame of
            // the new run then places it by Lerp.
            imgProgressGradient.TranslationX = -imgProgressGradient.WidthRequest;
            imgProgressGradient.Animate("imgProgressGradient", OnProgressGradientAnimation,
                        length: PROGRESS_GRADIENT_ANIMATION_LENGTH, easing: Easing.SinInOut, finished: (d, b) =>
                        {
                            if (!b)
                            {
                                OnProgressGradientAnimationFinished();
                            }
                        });
        }


        public static readonly BindableProperty ProgressBarTextProperty =
            BindableProperty.Create(nameof(ProgressBarText), typeof(string), typeof(ProgressBarContentView), null, BindingMode.OneWay, propertyChanged: OnProgressBarTextPropertyChanged);

        public string ProgressBarText
        {
            get => (string)GetValue(ProgressBarTextProperty);
            set => SetValue(ProgressBarTextProperty, value);
        }

        static void OnProgressBarTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue is null)
            {
                // avoid default property value conversion
                return;
            }

            string textValue = newValue.ToString();
            var barContentView = (ProgressBarContentView)bindable;
            barContentView.lblProgressText.Text = textValue;
        }


        public static readonly BindableProperty ProgressBarProgressProperty =
            BindableProperty.Create(nameof(ProgressBarProgress), typeof(object), typeof(ProgressBarContentView), null, BindingMode.OneWay, propertyChanged: OnProgressBarProgressPropertyChanged);

        public object ProgressBarProgress
        {
            get => GetValue(ProgressBarProgressProperty);
            set => SetValue(ProgressBarProgressProperty, value);
        }

        /// <summary>
        /// Runs when ProgressBarProgress changes and when it is called directly for a resize or a
        /// gradient toggle. It always restarts the width animation.
        /// </summary>
        static void OnProgressBarProgressPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue is null)
            {
                // avoid default property value conversion
                return;
            }

            double progress;
            // double, float and int are used directly. Any other type goes through ToString and
            // double.TryParse in the current culture, and a failed parse leaves progress at 0. The
            // value is treated as a percentage and is never clamped.
            switch (newValue)
            {
                case double val:
                    progress = val;
                    break;
                case float val:
                    progress = val;
                    break;
                case int val:
                    progress = val;
                    break;
                default:
                    double.TryParse(newValue.ToString(), out progress);
                    break;
            }

            var barContentView = (ProgressBarContentView)bindable;
            // previousProgress must be saved before progress is overwritten, or the label
            // animation would start from the new value.
            barContentView.previousProgress = barContentView.progress;
            barContentView.progress = progress;
            // If WidthRequest is unset it is -1, so the laid-out Width is used instead. Example:
            // Width 300 and progress 40 give 300 / 100 * 40 = 120. A progress of 150 would give
            // 450, wider than the view.
            barContentView.widthRequest = barContentView.WidthRequest > -1 ? (barContentView.WidthRequest / 100) * progress : (barContentView.Width / 100) * progress;
            // The animation starts from the fill's current width. The unset default of -1 is
            // treated as 0.
            barContentView.previousWidthRequest = barContentView.gridProgress.WidthRequest > 0 ? barContentView.gridProgress.WidthRequest : 0;
            // Aborting the earlier run stops its frame callbacks. The new run starts from whatever
            // width the earlier run had reached.
            barContentView.gridProgress.AbortAnimation("gridProgress");
            barContentView.gridProgress.Animate("gridProgress", barContentView.OnProgressAnimation,
                        length: PROGRESS_ANIMATION_LENGTH, easing: Easing.SinInOut);
        }

        /// <summary>
        /// Called on every frame with time from 0 to 1. totalTime is the change in width, not a
        /// time. Example: previous 60, target 120 and time 0.5 give 60 + 60 * 0.5 = 90.
        /// </summary>
        void OnProgressAnimation(double time)
        {
            var totalTime = widthRequest - previousWidthRequest;
            var newTimeValue = previousWidthRequest + (totalTime * time);
            gridProgress.WidthRequest = newTimeValue;

            if (string.IsNullOrWhiteSpace(ProgressBarText))
            {
                // update progress only, if no specific text value has been set
                var progressValue = previousProgress + ((progress - previousProgress) * time);
                // The cast truncates, so 39.9 is shown as "39 %".
                lblProgressText.Text = $"{(int)progressValue} %";
            }
        }
        #endregion


        #region Helper functions
        /// <summary>
        /// t is clamped to the range 0 to 1, so an out-of-range value gives an end point. Example:
        /// a = -200, b = 200 and t = 1.2 give 200.
        /// </summary>
        double Lerp(double a, double b, double t)
        {
            return a + (b - a) * Math.Clamp(t, 0, 1);
        }
        #endregion
    }
}
