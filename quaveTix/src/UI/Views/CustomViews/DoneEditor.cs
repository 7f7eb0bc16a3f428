using Xamarin.Forms;

namespace quaveTix.UI.Views.CustomViews
{
    /// <summary>
    /// An editor whose keyboard shows a Done key, with an optional rounded border and a minimum
    /// number of lines; the platform renderer applies these settings.
    /// </summary>
    public class DoneEditor : Editor
    {
        public static readonly BindableProperty HasRoundedCornerProperty =
            BindableProperty.Create(nameof(HasRoundedCorner), typeof(bool), typeof(DoneEditor), false);

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(DoneEditor), Color.Gray);

        public static readonly BindableProperty BorderCornerRadiusProperty =
            BindableProperty.Create(nameof(BorderCornerRadius), typeof(int), typeof(DoneEditor), 0);

        /// <summary>
        /// Border width in pixels; the name is kept as the XAML and renderer spell it.
        /// </summary>
        public static readonly BindableProperty BorderStrenghtProperty =
            BindableProperty.Create(nameof(BorderStrenght), typeof(int), typeof(DoneEditor), 1);

        public static readonly BindableProperty HasMinLinesProperty =
            BindableProperty.Create(nameof(HasMinLines), typeof(bool), typeof(DoneEditor), false);

        public static readonly BindableProperty MinLinesProperty =
            BindableProperty.Create(nameof(MinLines), typeof(int), typeof(DoneEditor), 1);

        /// <summary>
        /// The border is drawn only when this is true.
        /// </summary>
        public bool HasRoundedCorner
        {
            get => (bool)GetValue(HasRoundedCornerProperty);
            set => SetValue(HasRoundedCornerProperty, value);
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public int BorderCornerRadius
        {
            get => (int)GetValue(BorderCornerRadiusProperty);
            set => SetValue(BorderCornerRadiusProperty, value);
        }

        public int BorderStrenght
        {
            get => (int)GetValue(BorderStrenghtProperty);
            set => SetValue(BorderStrenghtProperty, value);
        }

        /// <summary>
        /// MinLines applies only when this is true.
        /// </summary>
        public bool HasMinLines
        {
            get => (bool)GetValue(HasMinLinesProperty);
            set => SetValue(HasMinLinesProperty, value);
        }

        public int MinLines
        {
            get => (int)GetValue(MinLinesProperty);
            set => SetValue(MinLinesProperty, value);
        }
    }
}
