/*
 * Extends the Xamarin.Forms Label with a bindable integer Lines property that XAML can set or
 * bind.
 */
using Xamarin.Forms;

namespace quaveTix.UI.Views.CustomViews
{
    public class MultilineLabel : Label
    {
        private static readonly int DEFAULT_LINES = -1;
        /// <summary>
        /// Lines is registered two-way, so changes made on the view flow back to a bound source,
        /// and it reads -1 until it is set.
        /// </summary>
        public static readonly BindableProperty LinesProperty =
            BindableProperty.Create(
                "Lines",
                typeof(int),
                typeof(MultilineLabel),
                DEFAULT_LINES,
                BindingMode.TwoWay);

        public int Lines
        {
            get { return (int)GetValue(LinesProperty); }
            set { SetValue(LinesProperty, value); }
        }
    }
}
