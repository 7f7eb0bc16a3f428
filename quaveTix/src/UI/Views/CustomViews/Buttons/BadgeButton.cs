/*
 * Draws a round icon button from nested frames. An outer ring frame's padding shows a band of
 * RootColor around an inner frame that holds the image. A badge frame shares the same grid cell,
 * drawn at its top right. Every bindable property uses one change handler that calls UpdateView,
 * which recomputes sizes, corner radii, colours, image, badge text and badge visibility from the
 * current values. The constructor calls UpdateView once so the defaults take effect. All child
 * views are input transparent, so taps reach the control's own recognizer, which forwards them to
 * the callback given to SetTapCallback.
 */
using System;
using quaveTix.Helper;
using Xamarin.Forms;

namespace quaveTix.UI.Views.CustomViews.Buttons
{
    /// <summary>
    /// A round icon button in a coloured ring, with a small badge at its top right corner that
    /// shows BadgeText; the badge is hidden while BadgeText is empty.
    /// </summary>
    public class BadgeButton : ContentView
    {
        /// <summary>
        /// Ring thickness. It is the ring frame's padding, and twice this value is the difference
        /// between the outer and the inner diameter.
        /// </summary>
        private const double RING_WIDTH = 2;

        private readonly Grid _root;
        private readonly Frame _ringFrame;
        private readonly Frame _buttonFrame;
        private readonly Image _image;
        private readonly Frame _badgeFrame;
        private readonly Label _badgeLabel;

        /// <summary>
        /// Stays null until SetTapCallback is called, so taps before that do nothing.
        /// </summary>
        private Action _tapCallback;

        #region BindableProperties

        /// <summary>
        /// Each of the seven properties uses OnBadgePropertyChanged, so changing any one of them
        /// re-applies the whole look, not only the affected part.
        /// </summary>
        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(BadgeButton), null, propertyChanged: OnBadgePropertyChanged);

        /// <summary>
        /// Colour of the badge text.
        /// </summary>
        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(BadgeButton), Color.White, propertyChanged: OnBadgePropertyChanged);

        public static readonly BindableProperty BadgeColorProperty =
            BindableProperty.Create(nameof(BadgeColor), typeof(Color), typeof(BadgeButton), Color.Red, propertyChanged: OnBadgePropertyChanged);

        public static readonly BindableProperty ButtonColorProperty =
            BindableProperty.Create(nameof(ButtonColor), typeof(Color), typeof(BadgeButton), Colors.ButtonDefaultBackgroundColor, propertyChanged: OnBadgePropertyChanged);

        /// <summary>
        /// Colour of the ring around the button.
        /// </summary>
        public static readonly BindableProperty RootColorProperty =
            BindableProperty.Create(nameof(RootColor), typeof(Color), typeof(BadgeButton), Color.Transparent, propertyChanged: OnBadgePropertyChanged);

        /// <summary>
        /// Defaults to null, so a new button shows no badge until text is set.
        /// </summary>
        public static readonly BindableProperty BadgeTextProperty =
            BindableProperty.Create(nameof(BadgeText), typeof(string), typeof(BadgeButton), null, propertyChanged: OnBadgePropertyChanged);

        /// <summary>
        /// Diameter of the whole button, ring included.
        /// </summary>
        public static readonly BindableProperty ButtonRootSizeProperty =
            BindableProperty.Create(nameof(ButtonRootSize), typeof(double), typeof(BadgeButton), 40.0, propertyChanged: OnBadgePropertyChanged);

        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public Color BadgeColor
        {
            get => (Color)GetValue(BadgeColorProperty);
            set => SetValue(BadgeColorProperty, value);
        }

        public Color ButtonColor
        {
            get => (Color)GetValue(ButtonColorProperty);
            set => SetValue(ButtonColorProperty, value);
        }

        public Color RootColor
        {
            get => (Color)GetValue(RootColorProperty);
            set => SetValue(RootColorProperty, value);
        }

        public string BadgeText
        {
            get => (string)GetValue(BadgeTextProperty);
            set => SetValue(BadgeTextProperty, value);
        }

        public double ButtonRootSize
        {
            get => (double)GetValue(ButtonRootSizeProperty);
            set => SetValue(ButtonRootSizeProperty, value);
        }

        #endregion

        public BadgeButton()
        {
            _image = new Image
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                InputTransparent = true
            };

            _buttonFrame = new Frame
            {
                HasShadow = false,
                InputTransparent = true,
                Content = _image
            };

            // Holds the button frame inside a RING_WIDTH padding, so the RootColor background
            // stays visible only as a band around the inner circle.
            _ringFrame = new Frame
            {
                HasShadow = false,
                Padding = new Thickness(RING_WIDTH),
                InputTransparent = true,
                Content = _buttonFrame
            };

            _badgeLabel = new Label
            {
                FontSize = 10,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                InputTransparent = true
            };

            // End and Start pin the badge to the top right of the grid cell it shares with the
            // ring. Its small padding keeps short counts compact.
            _badgeFrame = new Frame
            {
                HasShadow = false,
                Padding = new Thickness(4, 1),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                InputTransparent = true,
                Content = _badgeLabel
            };

            _root = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // Both children sit in the grid's only cell. The badge is added second so it is drawn
            // over the ring.
            _root.Children.Add(_ringFrame);
            _root.Children.Add(_badgeFrame);

            Content = _root;

            // Because the image, label and frames are all input transparent, a tap anywhere on the
            // button reaches this recognizer instead of being taken by a child.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += OnTapped;
            GestureRecognizers.Add(tapGestureRecognizer);

            // Applies the default values once, since the property-changed handler does not run for
            // a property's default.
            UpdateView();
        }

        /// <summary>
        /// The callback runs on every tap while the button is enabled; a new call replaces the
        /// previous callback.
        /// </summary>
        public void SetTapCallback(Action tapCallback)
        {
            _tapCallback = tapCallback;
        }

        /// <summary>
        /// While IsEnabled is false the tap is dropped but the callback is kept, so it works again
        /// once the control is re-enabled.
        /// </summary>
        private void OnTapped(object sender, EventArgs eventArgs)
        {
            if (IsEnabled)
            {
                _tapCallback?.Invoke();
            }
        }

        /// <summary>
        /// Shared by every bindable property of this class; it casts the sender and re-applies the
        /// full view.
        /// </summary>
        private static void OnBadgePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((BadgeButton)bindable).UpdateView();
        }

        private void UpdateView()
        {
            // With the default size 40, innerSize is 40 − 2·2 = 36. Math.Max holds it at 0 when
            // ButtonRootSize is below 4, so radius and padding never go negative.
            var size = ButtonRootSize;
            var innerSize = Math.Max(0, size - 2 * RING_WIDTH);

            _root.WidthRequest = size;
            _root.HeightRequest = size;

            _ringFrame.BackgroundColor = RootColor;
            // Half the size turns the square frame into a circle, for example a radius of 20 at
            // size 40.
            _ringFrame.CornerRadius = (float)(size / 2);

            _buttonFrame.BackgroundColor = ButtonColor;
            // At innerSize 36 the radius is 18, and the padding set below is 7.2 on each side,
            // leaving 21.6 units for the image.
            _buttonFrame.CornerRadius = (float)(innerSize / 2);
            // The icon takes the middle 60 % of the inner circle.
            _buttonFrame.Padding = new Thickness(innerSize * 0.2);

            _image.Source = ImageSource;

            _badgeLabel.Text = BadgeText;
            _badgeLabel.TextColor = TextColor;
            _badgeFrame.BackgroundColor = BadgeColor;
            // The badge radius follows the button size, for example 40 / 6 ≈ 6.67.
            _badgeFrame.CornerRadius = (float)(size / 6);
            // Null and empty text both hide the badge. The label text is still assigned, so it is
            // already current when the badge becomes visible again.
            _badgeFrame.IsVisible = !string.IsNullOrEmpty(BadgeText);
        }
    }
}
