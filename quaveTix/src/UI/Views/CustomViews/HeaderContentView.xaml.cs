/*
 * A header view that shows a label over a background color, driven by three bindable properties.
 * Each property is typed as object, so XAML can pass either a typed value or a string, and each
 * change callback converts strings with the matching Xamarin.Forms type converter. The callbacks
 * write to a label named lblText and to the view's own BackgroundColor.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.CustomViews
{
    public partial class HeaderContentView : ContentView
    {
        /// <summary>
        /// Typing the property as object lets a binding supply any value, and the callback turns it
        /// into display text.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(
                propertyName: "Text",
                returnType: typeof(Object),
                declaringType: typeof(HeaderContentView),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnTextPropertyChanged
            );

        public object Text
        {
            get { return GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private static void OnTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            HeaderContentView header = (HeaderContentView)bindable;
            // Null shows as an empty string; any other value shows through ToString, so the
            // integer 42 displays as "42".
            header.lblText.Text = newValue == null ? string.Empty : newValue.ToString();
        }

        public static readonly BindableProperty TextAlignmentProperty =
            BindableProperty.Create(
                propertyName: "TextAlignment",
                returnType: typeof(Object),
                declaringType: typeof(HeaderContentView),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnTextAlignmentPropertyChanged
            );

        public object TextAlignment
        {
            get { return GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        private static void OnTextAlignmentPropertyChanged(
            BindableObject bindable,
            object oldValue,
            object newValue)
        {
            // A null value keeps the current alignment instead of resetting it.
            if (newValue == null)
            { return; }

            HeaderContentView header = (HeaderContentView)bindable;

            if (newValue is TextAlignment tagAlignment)
            {
                header.lblText.HorizontalTextAlignment = tagAlignment;
            }
            else if (newValue is string tagAlignmentValue)
            {
                // A string such as "Center" is parsed with TextAlignmentConverter; values of other
                // types are ignored.
                header.lblText.HorizontalTextAlignment =
                    (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString(tagAlignmentValue);
            }
        }

        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(
                propertyName: "Color",
                returnType: typeof(Object),
                declaringType: typeof(HeaderContentView),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnColorPropertyChanged
            );

        public object Color
        {
            get { return GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        private static void OnColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            HeaderContentView header = (HeaderContentView)bindable;

            // A Color value is applied directly; null or values of other types leave the
            // background unchanged.
            if (newValue is Color colorValue)
            {
                header.BackgroundColor = colorValue;
            }
            else if (newValue is string hexColorValue)
            {
                // Blank strings are skipped, while a string such as "#FF0000" is parsed to a Color
                // by ColorTypeConverter.
                if (!string.IsNullOrWhiteSpace(hexColorValue))
                {
                    header.BackgroundColor =
                        (Color)new ColorTypeConverter().ConvertFromInvariantString(hexColorValue);
                }
            }
        }

        public HeaderContentView()
        {
            // Creates lblText from the XAML, which every change callback writes to.
            InitializeComponent();
        }
    }
}
