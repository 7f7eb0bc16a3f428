/*
 * Lets a MultilineLabel wrap across several lines by turning off single-line mode and capping the
 * line count at its Lines value; a value of -1 leaves the platform defaults.
 */
using quaveTix.UI.Views.CustomViews;
using Android.Content;
using quaveTix.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

// ReSharper disable once CheckNamespace
namespace quaveTix.Droid.Renderers
{
    public class MultilineLabelRenderer : LabelRenderer
    {
        public MultilineLabelRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            var label = ((MultilineLabel)Element);
            if (label != null && label.Lines != -1)
            {
                Control.SetSingleLine(false);
                Control.SetMaxLines(label.Lines);
            }
        }
    }
}
