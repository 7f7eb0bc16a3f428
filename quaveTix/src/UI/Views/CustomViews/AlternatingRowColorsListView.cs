/*
 * A ListView that colors its rows alternately by row index. Two bindable properties take either a
 * color string or a Color, and their change callbacks turn that value into a cached field.
 * SetupContent reads those fields as each cell is set up. It also raises an event so the hosting
 * view can do the actual scrolling to the top.
 */
using quaveTix.Helper;
using Xamarin.Forms;

namespace quaveTix.UI.Views.CustomViews
{
    public class AlternatingRowColorsListView : ListView
    {
        public event System.EventHandler OnScrollToTop; //scrolling must be triggered from the view, because it will be deleted in a list view sometimes 

        /// <summary>
        /// Typed as object so a binding can supply either a string such as "#FF0000" or a Color.
        /// The change callback converts the value into the straightColor field.
        /// </summary>
        public static new readonly BindableProperty StraightColorProperty =
           BindableProperty.Create("StraightColor", typeof(object), typeof(AlternatingRowColorsListView), null, BindingMode.TwoWay, null, OnStraightColorPropertyChanged);

        public static new readonly BindableProperty OddColorProperty =
           BindableProperty.Create("OddColor", typeof(object), typeof(AlternatingRowColorsListView), null, BindingMode.TwoWay, null, OnOddColorPropertyChanged);

        /// <summary>
        /// Default row colors, used until the bindable properties supply a value.
        /// </summary>
        Color straightColor = Colors.CellColorStraight;
        Color oddColor = Colors.CellColorOdd;

        public AlternatingRowColorsListView() : base(ListViewCachingStrategy.RecycleElementAndDataTemplate){ }

        public AlternatingRowColorsListView(ListViewCachingStrategy cachingStrategy) : base(cachingStrategy) { }

        public object StraightColor
        {
            get
            {
                return GetValue(StraightColorProperty);
            }
            set
            {
                SetValue(StraightColorProperty, value);
            }
        }

        static void OnStraightColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // A null value is ignored, so clearing the binding keeps the last color rather than
            // resetting it.
            if (newValue == null)
                return;

            AlternatingRowColorsListView listView = (AlternatingRowColorsListView)bindable;

            string colorAsString = newValue as string;
            if (colorAsString != null)
            {
                // Strings are parsed with the invariant culture. Values that are neither a string
                // nor a Color are silently ignored.
                listView.straightColor = (Color)new ColorTypeConverter().ConvertFromInvariantString(colorAsString);
            }
            else if (newValue is Color)
            {
                Color color = (Color)newValue;
                listView.straightColor = color;
            }
        }

        public object OddColor
        {
            get
            {
                return GetValue(OddColorProperty);
            }
            set
            {
                SetValue(OddColorProperty, value);
            }
        }

        /// <summary>
        /// Mirrors the straight-color callback, writing the oddColor field instead.
        /// </summary>
        static void OnOddColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue == null)
                return;

            AlternatingRowColorsListView listView = (AlternatingRowColorsListView)bindable;

            string colorAsString = newValue as string;
            if (colorAsString != null)
            {
                listView.oddColor = (Color)new ColorTypeConverter().ConvertFromInvariantString(colorAsString);
            }
            else if (newValue is Color)
            {
                Color color = (Color)newValue;
                listView.oddColor = color;
            }
        }

        /// <summary>
        /// Runs as each cell is set up. A color change therefore only affects cells set up
        /// afterwards, not rows already on screen.
        /// </summary>
        protected override void SetupContent(Cell content, int index)
        {
            base.SetupContent(content, index);

            // Header views and cells already painted with the group color keep their own
            // background. For example, index 0 gets straightColor and index 1 gets oddColor.
            if (content is ViewCell viewCell && !(viewCell.View is HeaderContentView) && viewCell.View.BackgroundColor != Colors.CellGroupColor)
            {
                viewCell.View.BackgroundColor = index % 2 == 0 ? straightColor : oddColor;
            }
        }

        /// <summary>
        /// scrolling in a listview, must be triggered in a view because it will be deleted in a listview sometimes 
        /// OnScrollToTop is assigned in a view, so call method logic in there
        /// </summary>
        public void ScrollToTop()
        {
            // Does nothing when no view has subscribed.
            OnScrollToTop?.Invoke(this, System.EventArgs.Empty);
        }
    }
}
