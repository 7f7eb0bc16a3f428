using Xamarin.Forms;

namespace quaveTix.UI.Views.CustomViews
{
    /// <summary>
    /// An image given by its drawable name, tinted with Foreground; a transparent Foreground
    /// leaves the image untinted. The platform renderer draws it.
    /// </summary>
    public class ColorImageView : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(string), typeof(ColorImageView), null);

        public static readonly BindableProperty ForegroundProperty =
            BindableProperty.Create(nameof(Foreground), typeof(Color), typeof(ColorImageView), Color.Transparent);

        /// <summary>
        /// Drawable name, e.g. "ic_expand_more"; a file extension such as ".png" may be part of it.
        /// </summary>
        public string Source
        {
            get => (string)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public Color Foreground
        {
            get => (Color)GetValue(ForegroundProperty);
            set => SetValue(ForegroundProperty, value);
        }
    }
}
