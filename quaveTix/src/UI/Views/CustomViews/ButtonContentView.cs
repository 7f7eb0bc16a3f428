/*
 * Builds a tappable rounded button from a Frame that holds a one-row Grid containing an icon, an
 * optional separator line and a text label. Every bindable property except TappedCommand triggers
 * a full rebuild in UpdateView, which resolves the background colour, applies sizes and margins,
 * and recreates the grid columns and children from scratch. Changing IsAutoFontSizeEnabled first
 * swaps the label for a new one and then rebuilds. A tap on the view is ignored while it is
 * disabled; otherwise it raises Tapped and then runs TappedCommand if the command allows it.
 */
using System;
using System.Linq;
using System.Windows.Input;
using quaveTix.Helper;
using quaveTix.UI.Helper;
using Xamarin.Forms;

namespace quaveTix.UI.Views.CustomViews
{
    /// <summary>
    /// A tappable rounded button with a text and an optional tinted icon. A tap raises Tapped and
    /// runs TappedCommand.
    /// </summary>
    public class ButtonContentView : ContentView
    {
        /// <summary>
        /// Matched case-insensitively by ResolveColor.
        /// </summary>
        public const string COLOR_POSITIVE = "Positive";
        public const string COLOR_NEGATIVE = "Negative";

        /// <summary>
        /// Default puts text and icon side by side; Grid gives the icon its own column, split off
        /// from the text by a thin line.
        /// </summary>
        public enum ButtonLayoutType
        {
            Default,
            Grid
        }

        /// <summary>
        /// Raised only while the view is enabled and always before TappedCommand runs.
        /// </summary>
        public event EventHandler Tapped;

        /// <summary>
        /// Carries the background colour, corners, margin and padding of the button.
        /// </summary>
        private readonly Frame _frame;
        private readonly Grid _grid;
        private readonly ColorImageView _image;
        private readonly BoxView _separator;
        /// <summary>
        /// Not readonly because a change of IsAutoFontSizeEnabled replaces the label.
        /// </summary>
        private Label _label;

        #region BindableProperties

        /// <summary>
        /// Each of these layout properties calls OnLayoutPropertyChanged, so any change rebuilds
        /// the whole button.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(ButtonContentView), null, propertyChanged: OnLayoutPropertyChanged);

        /// <summary>
        /// -1 marks "not set": UpdateView only applies values above 0, so 0 or -1 leave the label's
        /// current font size.
        /// </summary>
        public static readonly BindableProperty TextSizeProperty =
            BindableProperty.Create(nameof(TextSize), typeof(double), typeof(ButtonContentView), -1.0, propertyChanged: OnLayoutPropertyChanged);

        public static readonly BindableProperty TextAlignmentProperty =
            BindableProperty.Create(nameof(TextAlignment), typeof(TextAlignment), typeof(ButtonContentView), TextAlignment.Center, propertyChanged: OnLayoutPropertyChanged);

        /// <summary>
        /// Typed object so that XAML and code can pass "Positive", "Negative", any colour string or
        /// a Color.
        /// </summary>
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(object), typeof(ButtonContentView), null, propertyChanged: OnLayoutPropertyChanged);

        /// <summary>
        /// A float, because it is copied straight to Frame.CornerRadius.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(ButtonContentView), 5f, propertyChanged: OnLayoutPropertyChanged);

        /// <summary>
        /// Applied as the frame's outer margin; the default is 5 on every side.
        /// </summary>
        public static readonly BindableProperty ButtonMarginProperty =
            BindableProperty.Create(nameof(ButtonMargin), typeof(Thickness), typeof(ButtonContentView), new Thickness(5), propertyChanged: OnLayoutPropertyChanged);

        /// <summary>
        /// Inner spacing of the frame; the default is 10 to the left and right and 8 at the top and
        /// bottom.
        /// </summary>
        public static readonly BindableProperty ButtonPaddingProperty =
            BindableProperty.Create(nameof(ButtonPadding), typeof(Thickness), typeof(ButtonContentView), new Thickness(10, 8), propertyChanged: OnLayoutPropertyChanged);

        /// <summary>
        /// Typed object so that a "true"/"false" string set from code counts as well as a bool.
        /// </summary>
        public static readonly BindableProperty IsHorizontallyExpandedProperty =
            BindableProperty.Create(nameof(IsHorizontallyExpanded), typeof(object), typeof(ButtonContentView), false, propertyChanged: OnLayoutPropertyChanged);

        /// <summary>
        /// Unlike the horizontal flag, this one accepts only a bool.
        /// </summary>
        public static readonly BindableProperty IsVerticallyExpandedProperty =
            BindableProperty.Create(nameof(IsVerticallyExpanded), typeof(bool), typeof(ButtonContentView), false, propertyChanged: OnLayoutPropertyChanged);

        public static readonly BindableProperty ImageProperty =
            BindableProperty.Create(nameof(Image), typeof(string), typeof(ButtonContentView), null, propertyChanged: OnLayoutPropertyChanged);

        /// <summary>
        /// Also colours the separator line of the Grid type.
        /// </summary>
        public static readonly BindableProperty ImageColorProperty =
            BindableProperty.Create(nameof(ImageColor), typeof(Xamarin.Forms.Color), typeof(ButtonContentView), Xamarin.Forms.Color.White, propertyChanged: OnLayoutPropertyChanged);

        /// <summary>
        /// Used for both the width and the height of the icon.
        /// </summary>
        public static readonly BindableProperty ImageSizeProperty =
            BindableProperty.Create(nameof(ImageSize), typeof(double), typeof(ButtonContentView), 24.0, propertyChanged: OnLayoutPropertyChanged);

        /// <summary>
        /// Used as grid column spacing only when both the icon and the text are visible.
        /// </summary>
        public static readonly BindableProperty ImageToTextDistanceProperty =
            BindableProperty.Create(nameof(ImageToTextDistance), typeof(double), typeof(ButtonContentView), 5.0, propertyChanged: OnLayoutPropertyChanged);

        public static readonly BindableProperty IsImageOnRightSideProperty =
            BindableProperty.Create(nameof(IsImageOnRightSide), typeof(bool), typeof(ButtonContentView), false, propertyChanged: OnLayoutPropertyChanged);

        /// <summary>
        /// Has its own handler, because a change needs a new label instead of new settings on the
        /// old one.
        /// </summary>
        public static readonly BindableProperty IsAutoFontSizeEnabledProperty =
            BindableProperty.Create(nameof(IsAutoFontSizeEnabled), typeof(bool), typeof(ButtonContentView), true, propertyChanged: OnAutoFontSizePropertyChanged);

        public static readonly BindableProperty TypeProperty =
            BindableProperty.Create(nameof(Type), typeof(ButtonLayoutType), typeof(ButtonContentView), ButtonLayoutType.Default, propertyChanged: OnLayoutPropertyChanged);

        public static readonly BindableProperty GridSeparatorMarginProperty =
            BindableProperty.Create(nameof(GridSeparatorMargin), typeof(Thickness), typeof(ButtonContentView), new Thickness(0), propertyChanged: OnLayoutPropertyChanged);

        /// <summary>
        /// Star widths of the text and icon columns, comma separated; "1" sets the text column
        /// only. A column without a value keeps its default (text: 1*, icon: Auto).
        /// </summary>
        public static readonly BindableProperty ColumnWidthsProperty =
            BindableProperty.Create(nameof(ColumnWidths), typeof(string), typeof(ButtonContentView), null, propertyChanged: OnLayoutPropertyChanged);

        /// <summary>
        /// Has no change handler; the current value is read on each tap.
        /// </summary>
        public static readonly BindableProperty TappedCommandProperty =
            BindableProperty.Create(nameof(TappedCommand), typeof(ICommand), typeof(ButtonContentView), null);

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// The converter lets XAML give named sizes such as "Small" as well as numbers.
        /// </summary>
        [TypeConverter(typeof(FontSizeConverter))]
        public double TextSize
        {
            get => (double)GetValue(TextSizeProperty);
            set => SetValue(TextSizeProperty, value);
        }

        public TextAlignment TextAlignment
        {
            get => (TextAlignment)GetValue(TextAlignmentProperty);
            set => SetValue(TextAlignmentProperty, value);
        }

        /// <summary>
        /// Returns the raw value as set; only UpdateView turns it into a colour.
        /// </summary>
        public object Color
        {
            get => GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public float CornerRadius
        {
            get => (float)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public Thickness ButtonMargin
        {
            get => (Thickness)GetValue(ButtonMarginProperty);
            set => SetValue(ButtonMarginProperty, value);
        }

        public Thickness ButtonPadding
        {
            get => (Thickness)GetValue(ButtonPaddingProperty);
            set => SetValue(ButtonPaddingProperty, value);
        }

        public bool IsHorizontallyExpanded
        {
            // The getter converts through ToBool, so a stored "true" string reads as true; the
            // setter always stores a bool.
            get => ToBool(GetValue(IsHorizontallyExpandedProperty));
            set => SetValue(IsHorizontallyExpandedProperty, value);
        }

        public bool IsVerticallyExpanded
        {
            get => (bool)GetValue(IsVerticallyExpandedProperty);
            set => SetValue(IsVerticallyExpandedProperty, value);
        }

        /// <summary>
        /// Drawable name of the icon, e.g. "ic_expand_more".
        /// </summary>
        public string Image
        {
            get => (string)GetValue(ImageProperty);
            set => SetValue(ImageProperty, value);
        }

        public Xamarin.Forms.Color ImageColor
        {
            get => (Xamarin.Forms.Color)GetValue(ImageColorProperty);
            set => SetValue(ImageColorProperty, value);
        }

        public double ImageSize
        {
            get => (double)GetValue(ImageSizeProperty);
            set => SetValue(ImageSizeProperty, value);
        }

        public double ImageToTextDistance
        {
            get => (double)GetValue(ImageToTextDistanceProperty);
            set => SetValue(ImageToTextDistanceProperty, value);
        }

        public bool IsImageOnRightSide
        {
            get => (bool)GetValue(IsImageOnRightSideProperty);
            set => SetValue(IsImageOnRightSideProperty, value);
        }

        public bool IsAutoFontSizeEnabled
        {
            get => (bool)GetValue(IsAutoFontSizeEnabledProperty);
            set => SetValue(IsAutoFontSizeEnabledProperty, value);
        }

        public ButtonLayoutType Type
        {
            get => (ButtonLayoutType)GetValue(TypeProperty);
            set => SetValue(TypeProperty, value);
        }

        public Thickness GridSeparatorMargin
        {
            get => (Thickness)GetValue(GridSeparatorMarginProperty);
            set => SetValue(GridSeparatorMarginProperty, value);
        }

        public string ColumnWidths
        {
            get => (string)GetValue(ColumnWidthsProperty);
            set => SetValue(ColumnWidthsProperty, value);
        }

        public ICommand TappedCommand
        {
            get => (ICommand)GetValue(TappedCommandProperty);
            set => SetValue(TappedCommandProperty, value);
        }

        #endregion

        public ButtonContentView()
        {
            // Icon, separator and grid are input transparent so that taps reach the recognizer on
            // the view itself.
            _image = new ColorImageView
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                InputTransparent = true
            };

            _separator = new BoxView
            {
                WidthRequest = 1,
                VerticalOptions = LayoutOptions.Fill,
                InputTransparent = true
            };

            _grid = new Grid
            {
                RowSpacing = 0,
                InputTransparent = true
            };
            // A single Auto row; every child is placed in row 0.
            _grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            _frame = new Frame
            {
                HasShadow = false,
                Content = _grid
            };

            // Created with auto font size because that property defaults to true; the label has to
            // exist before UpdateView runs.
            _label = CreateLabel(true);

            Content = _frame;

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += OnTapped;
            GestureRecognizers.Add(tapGestureRecognizer);

            // Applies the default values once, since no property-changed callback has run yet.
            UpdateView();
        }

        private void OnTapped(object sender, EventArgs eventArgs)
        {
            // A disabled view ignores the tap completely: no event and no command.
            if (!IsEnabled)
            {
                return;
            }

            Tapped?.Invoke(this, EventArgs.Empty);

            // The command is read once, and it only runs if CanExecute(null) returns true.
            var command = TappedCommand;
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }

        private static Label CreateLabel(bool isAutoFontSizeEnabled)
        {
            var label = isAutoFontSizeEnabled ? new AutoFontSizeLabel() : new Label();
            label.VerticalOptions = LayoutOptions.Center;
            label.VerticalTextAlignment = TextAlignment.Center;
            // The text is always white; no property changes it.
            label.TextColor = Xamarin.Forms.Color.White;
            label.InputTransparent = true;
            return label;
        }

        private static void OnLayoutPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((ButtonContentView)bindable).UpdateView();
        }

        private static void OnAutoFontSizePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var buttonContentView = (ButtonContentView)bindable;
            // The new label has none of the old settings; UpdateView copies the text properties
            // onto it and clears the grid, which removes the old label.
            buttonContentView._label = CreateLabel(buttonContentView.IsAutoFontSizeEnabled);
            buttonContentView.UpdateView();
        }

        /// <summary>
        /// Applies every property to the frame, label and icon and places them in the grid.
        /// </summary>
        private void UpdateView()
        {
            // Resolved again on every rebuild, so a colour string takes effect as soon as it is
            // set.
            var backgroundColor = ResolveColor(Color);

            _frame.BackgroundColor = backgroundColor;
            _frame.CornerRadius = CornerRadius;
            _frame.Margin = ButtonMargin;
            _frame.Padding = ButtonPadding;
            // When not expanded, the frame is centred and sized to its content.
            _frame.HorizontalOptions = IsHorizontallyExpanded ? LayoutOptions.FillAndExpand : LayoutOptions.Center;
            _frame.VerticalOptions = IsVerticallyExpanded ? LayoutOptions.FillAndExpand : LayoutOptions.Center;

            _label.Text = Text;
            _label.HorizontalTextAlignment = TextAlignment;
            _label.HorizontalOptions = LayoutOptions.FillAndExpand;
            if (TextSize > 0)
            {
                _label.FontSize = TextSize;
            }
            // A null or empty text hides the label, which also affects the spacing and the
            // separator below.
            _label.IsVisible = !string.IsNullOrEmpty(Text);

            _image.Source = Image;
            _image.Foreground = ImageColor;
            _image.WidthRequest = ImageSize;
            _image.HeightRequest = ImageSize;
            // A null, empty or whitespace icon name hides the icon.
            _image.IsVisible = !string.IsNullOrWhiteSpace(Image);

            var isGridType = Type == ButtonLayoutType.Grid;
            _separator.Color = ImageColor;
            _separator.Margin = GridSeparatorMargin;
            // The separator is shown only for the Grid type and only when both the icon and the
            // text are visible.
            _separator.IsVisible = isGridType && _image.IsVisible && _label.IsVisible;

            // Clearing both lists makes the rebuild independent of the previous layout and the
            // order of property changes.
            _grid.Children.Clear();
            _grid.ColumnDefinitions.Clear();
            // With a separator the spacing appears twice: icon, 5, line, 5, text for the default
            // distance of 5.
            _grid.ColumnSpacing = _image.IsVisible && _label.IsVisible ? ImageToTextDistance : 0;

            // A missing or unreadable value leaves that column at its default.
            var (textWidth, imageWidth) = ParseColumnWidths(ColumnWidths);
            var textColumn = new ColumnDefinition { Width = textWidth ?? new GridLength(1, GridUnitType.Star) };
            var imageColumn = new ColumnDefinition { Width = imageWidth ?? GridLength.Auto };

            // With the default type the icon sits next to the text; the Grid type adds the
            // separator line between them.
            if (IsImageOnRightSide)
            {
                _grid.ColumnDefinitions.Add(textColumn);
                if (_separator.IsVisible)
                {
                    // The separator column is Auto, so it is as wide as the 1-unit line plus its
                    // margin.
                    _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                }
                _grid.ColumnDefinitions.Add(imageColumn);

                _grid.Children.Add(_label, 0, 0);
                if (_separator.IsVisible)
                {
                    _grid.Children.Add(_separator, 1, 0);
                }
                // The last column is 1 without a separator and 2 with one.
                _grid.Children.Add(_image, _grid.ColumnDefinitions.Count - 1, 0);
            }
            else
            {
                // The icon is placed first in the left-side layout, mirroring the right-side
                // branch.
                _grid.ColumnDefinitions.Add(imageColumn);
                if (_separator.IsVisible)
                {
                    _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                }
                _grid.ColumnDefinitions.Add(textColumn);

                _grid.Children.Add(_image, 0, 0);
                if (_separator.IsVisible)
                {
                    _grid.Children.Add(_separator, 1, 0);
                }
                _grid.Children.Add(_label, _grid.ColumnDefinitions.Count - 1, 0);
            }

            // Without an icon the text column alone decides the width, so a centred button shrinks
            // to its text.
            if (!_image.IsVisible)
            {
                // Set after the column is added, so a star width from ColumnWidths such as "1,1"
                // cannot leave an empty half next to the text.
                imageColumn.Width = new GridLength(0);
            }
        }

        /// <summary>
        /// "Positive" and "Negative" (any case) pick the button colours from Colors; other strings
        /// go through ColorTypeConverter. Null or an unreadable value gives the default colour.
        /// </summary>
        private static Xamarin.Forms.Color ResolveColor(object value)
        {
            switch (value)
            {
                // A Color value is used unchanged.
                case Xamarin.Forms.Color color:
                    return color;
                case string name when name.Equals(COLOR_POSITIVE, StringComparison.OrdinalIgnoreCase):
                    return Colors.ButtonPositiveBackgroundColor;
                case string name when name.Equals(COLOR_NEGATIVE, StringComparison.OrdinalIgnoreCase):
                    return Colors.ButtonNegativeBackgroundColor;
                // Other strings, such as "#FF0000" or "Red", are parsed by ColorTypeConverter.
                case string name when !string.IsNullOrWhiteSpace(name):
                    try
                    {
                        return (Xamarin.Forms.Color)new ColorTypeConverter().ConvertFromInvariantString(name);
                    }
                    catch (Exception ex)
                    {
                        // A string that cannot be parsed is logged and falls through to the
                        // default colour.
                        Logger.WriteLine(ex.Message);
                    }
                    break;
            }

            // Reached for null, whitespace, unparsable strings and values that are neither a
            // string nor a Color.
            return Colors.ButtonDefaultBackgroundColor;
        }

        private static bool ToBool(object value)
        {
            switch (value)
            {
                case bool flag:
                    return flag;
                case string text:
                    // Surrounding spaces are ignored, so " True " gives true; "yes" or "1" give
                    // false.
                    return bool.TryParse(text.Trim(), out var result) && result;
                default:
                    // Any other type, an int for instance, counts as false.
                    return false;
            }
        }

        private static (GridLength? textWidth, GridLength? imageWidth) ParseColumnWidths(string columnWidths)
        {
            GridLength? textWidth = null;
            GridLength? imageWidth = null;

            if (!string.IsNullOrWhiteSpace(columnWidths))
            {
                // "2, 1" becomes ["2", "1"]; any parts after the second are ignored.
                var parts = columnWidths.Split(',').Select(p => p.Trim()).ToArray();
                // Parsed with the invariant culture, so "1.5" means one and a half in every
                // locale; "2" alone gives text 2* and keeps the icon at Auto.
                if (parts.Length > 0 && double.TryParse(parts[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var text))
                {
                    textWidth = new GridLength(text, GridUnitType.Star);
                }
                // "abc,1" leaves the text at its default 1* but still sets the icon column to 1*.
                if (parts.Length > 1 && double.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var image))
                {
                    imageWidth = new GridLength(image, GridUnitType.Star);
                }
            }

            return (textWidth, imageWidth);
        }
    }
}
