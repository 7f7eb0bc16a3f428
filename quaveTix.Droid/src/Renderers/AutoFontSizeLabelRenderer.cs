using System;
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using quaveTix.UI.Views.CustomViews;
using Xamarin.Forms.Platform.Android;
using Exception = System.Exception;

namespace quaveTix.Droid.Renderers
{
    /// <summary>
    /// Shrinks single-line label text horizontally and vertically so it fits the view width, down
    /// to half size at most.
    /// </summary>
    public class AutoFontSizeLabelRenderer : LabelRenderer
    {
        public AutoFontSizeLabelRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == AutoFontSizeLabel.TextProperty.PropertyName)
            {
                // A text change resets the scale to 1, so the next size pass measures the new text
                // unscaled.
                Control.ScaleY = 1;
                //workaround. Since there is no precise scalex property in android we have to use textscalex for 
                //in x direction
                Control.TextScaleX = 1;
            }
        }
        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            if (Element != null)
            {
                Element.LineBreakMode = Xamarin.Forms.LineBreakMode.TailTruncation;
                Element.MaxLines = 1;
                // Blank text hides the label, and the scaling below is skipped for it.
                Element.IsVisible = !string.IsNullOrWhiteSpace(Element.Text);
            }

            if (Control != null && !string.IsNullOrWhiteSpace(Control.Text))
            {
                var metrics = new DisplayMetrics();
                var manager = Context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
                manager.DefaultDisplay.GetRealMetrics(metrics);

                // Fit height and heigth of the element to height and width of the android view
                // together with calculations in coordinates that are corrected for scaling by the current android density
                CalculateScaleFactor(w / metrics.ScaledDensity, h / metrics.ScaledDensity);
            }
        }

        private void CalculateScaleFactor(double viewWidth, double viewHeight)
        {
            var textView = Control;
            if (textView != null)
            {
                double textWidth, textHeight;
                CalculateTextSize(textView.Text, out textWidth, out textHeight);

                // The factor never grows above the current ScaleX; e.g. view 100 and text 160 give
                // 0.625.
                var factor = Math.Min(viewWidth / textWidth, textView.ScaleX);
                // The result never drops below 0.5, so very long text is truncated rather than
                // shrunk further.
                factor = Math.Max(factor, 0.5);

                textView.ScaleY = (float)factor;
                //workaround. Since there is no precise scalex property in android we have to use textscalex for 
                //in x direction
                textView.TextScaleX = textView.ScaleY;
            }
        }

        /// <summary>
        /// Measures with a fresh TextView's paint set to the label's own font size.
        /// </summary>
        private void CalculateTextSize(string text, out double width, out double height)
        {
            var textBounds = new Rect();
            var textView = new Android.Widget.TextView(Context);
            textView.SetTextSize(ComplexUnitType.Px, Control.TextSize);
            var metrics = new DisplayMetrics();
            var manager = Context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
            manager.DefaultDisplay.GetRealMetrics(metrics);

            // get text bound from paint
            textView.Paint.GetTextBounds(text, 0, text.Length, textBounds);
            width = textBounds.Width() / metrics.ScaledDensity;
            height = textBounds.Height() / metrics.ScaledDensity;
        }
    }
}
