// Stand-in for the Xamarin.Forms.DebugRainbows package: no registry here serves it. The package
// paints debug colours and a grid over a page; the app sets its attached properties on a few
// pages (all off or on test pages). This stand-in only keeps the values: nothing is drawn.
namespace Xamarin.Forms.DebugRainbows
{
    public static class DebugRainbow
    {
        public static readonly BindableProperty ShowGridProperty =
            BindableProperty.CreateAttached("ShowGrid", typeof(bool), typeof(DebugRainbow), false);

        public static readonly BindableProperty HorizontalItemSizeProperty =
            BindableProperty.CreateAttached("HorizontalItemSize", typeof(double), typeof(DebugRainbow), 0d);

        public static readonly BindableProperty VerticalItemSizeProperty =
            BindableProperty.CreateAttached("VerticalItemSize", typeof(double), typeof(DebugRainbow), 0d);

        public static bool GetShowGrid(BindableObject view) => (bool)view.GetValue(ShowGridProperty);

        public static void SetShowGrid(BindableObject view, bool value) => view.SetValue(ShowGridProperty, value);

        public static double GetHorizontalItemSize(BindableObject view) => (double)view.GetValue(HorizontalItemSizeProperty);

        public static void SetHorizontalItemSize(BindableObject view, double value) => view.SetValue(HorizontalItemSizeProperty, value);

        public static double GetVerticalItemSize(BindableObject view) => (double)view.GetValue(VerticalItemSizeProperty);

        public static void SetVerticalItemSize(BindableObject view, double value) => view.SetValue(VerticalItemSizeProperty, value);
    }
}
