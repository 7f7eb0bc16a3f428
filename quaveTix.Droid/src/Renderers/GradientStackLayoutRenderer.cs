/*
 * Paints a linear color gradient behind a stack layout and clips each child to a rounded rectangle
 * or circle, with an optional border stroke. Colors and direction are copied once, when the first
 * element attaches, into two properties that DispatchDraw reads on each draw. DispatchDraw fills
 * the canvas with the gradient before the base class draws the children. DrawChild wraps each
 * child in a save, clip and restore. Any element property change invalidates the view, so both
 * passes run again.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Xamarin.Forms.Platform.Android;
using Paint = Android.Graphics.Paint;
using Shader = Android.Graphics.Shader;

namespace quaveTix.Droid.Renderers
{
    public class GradientStackLayoutRenderer : VisualElementRenderer<Xamarin.Forms.StackLayout>
    {
        public GradientStackLayoutRenderer(Context context) : base(context)
        {

        }

        /// <summary>
        /// Copied from the element only in OnElementChanged; later changes to the element's mode
        /// are not picked up.
        /// </summary>
        private UI.Views.CustomViews.GradientStackLayout.GradientColorStackMode GradientMode { get; set; }

        /// <summary>
        /// Must be set before the first draw, because DispatchDraw reads its Length directly.
        /// </summary>
        private Xamarin.Forms.Color[] GradientColors { get; set; }
        
        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Redraws with the stored colors and mode; it does not reread them from the element.
            Invalidate();
        }

        protected override void DispatchDraw(Canvas canvas)
        {
            LinearGradient lg;
            // Each Forms color becomes a packed ARGB int, the format LinearGradient takes. Null
            // positions spread the colors evenly.
            var colors = new int[GradientColors.Length];
            for (int i = 0, length = GradientColors.Length; i < length; i++)
                colors[i] = GradientColors[i].ToAndroid().ToArgb();
            // Each gradient runs from the first point, which gets the first color, to the second
            // point. For example, Horizontal runs left to right across Width, the default runs top
            // to bottom, and VerticalOpposite and VerticalWaveAligned both run bottom to top.
            switch (GradientMode)
            {
                case UI.Views.CustomViews.GradientStackLayout.GradientColorStackMode.Horizontal:
                    lg = new LinearGradient(0, 0, Width, 0, colors, null, Shader.TileMode.Mirror);
                    break;
                case UI.Views.CustomViews.GradientStackLayout.GradientColorStackMode.VerticalOpposite:
                    lg = new LinearGradient(0, Height, 0, 0, colors, null, Shader.TileMode.Mirror);
                    break;
                case UI.Views.CustomViews.GradientStackLayout.GradientColorStackMode.VerticalWaveAligned:
                    lg = new LinearGradient(0, Height, 0, 0, colors, null, Shader.TileMode.Mirror);
                    break;
                case UI.Views.CustomViews.GradientStackLayout.GradientColorStackMode.DiagonalTopLeftBotRight:
                    // Starts at the bottom-right corner and ends at the top-left.
                    lg = new LinearGradient(Width, Height, 0, 0, colors, null, Shader.TileMode.Mirror);
                    break;
                case UI.Views.CustomViews.GradientStackLayout.GradientColorStackMode.DiagonalRightBotTopLeft:
                    lg = new LinearGradient(0, Height, Width, 0, colors, null, Shader.TileMode.Mirror);
                    break;
                case UI.Views.CustomViews.GradientStackLayout.GradientColorStackMode.DiagonalBotLeftTopRight:
                    // Starts at the top-right corner and ends at the bottom-left.
                    lg = new LinearGradient(Width, 0, 0, Height, colors, null, Shader.TileMode.Mirror);
                    break;
                case UI.Views.CustomViews.GradientStackLayout.GradientColorStackMode.DiagonalTopLeftBotRight2:
                    lg = new LinearGradient(0, 0, Width, Height, colors, null, Shader.TileMode.Mirror);
                    break;
                // defaults to vertical
                default:
                    lg = new LinearGradient(0, 0, 0, Height, colors, null, Shader.TileMode.Mirror);
                    break;
            }

            var paint = new Paint { Dither = true };
            paint.SetShader(lg);
            // DrawPaint fills the whole canvas, so it has to come before base.DispatchDraw or it
            // would paint over the children.
            canvas.DrawPaint(paint);
            base.DispatchDraw(canvas);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.StackLayout> e)
        {
            base.OnElementChanged(e);
            // Settings are read only on the first attach, so a replacing element keeps the
            // previous element's colors and mode.
            if (e.OldElement != null || Element == null)
                return;
            try
            {
                var gradientImageControl = e.NewElement as UI.Views.CustomViews.GradientStackLayout;
                if (gradientImageControl != null)
                {
                    GradientColors = gradientImageControl.Colors;
                    GradientMode = gradientImageControl.GradientMode;
                }
            }
            catch (System.Exception)
            {

            }
        }
        protected override bool DrawChild(
                                Canvas canvas, Android.Views.View child, long drawingTime)
        {
            if (Element == null) return false;

            var view = (UI.Views.CustomViews.GradientStackLayout)Element;
            SetClipChildren(true);
            var radius = (int)view.RoundedCornerRadius;
            if (view.MakeCircle)
            {
                // A circle uses half the smaller side; for example, 200 by 120 gives 60.
                radius = (System.Math.Min(Width, Height) / 2);
            }

            // The radius is doubled before use: a RoundedCornerRadius of 10 becomes 20 for each of
            // the eight x and y values below, and the 200 by 120 circle passes 120.
            radius *= 2;

            try
            {
                var path = new Path();
                path.AddRoundRect(new RectF(0, 0, Width, Height), new float[] { radius, radius, radius, radius,radius, radius, radius, radius }, Path.Direction.Ccw);
                // Save and Restore bracket the clip, so it applies only while this child is drawn
                // and the border is drawn outside it.
                canvas.Save();
                canvas.ClipPath(path);
                var returnValue = base.DrawChild(canvas, child, drawingTime);
                canvas.Restore();
                // The border strokes the same path after the child, so it sits on top. The stroke
                // is centered on the path, so half of its width lies outside it.
                if (view.BorderWidth > 0)
                {
                    var paint = new Paint { AntiAlias = true, StrokeWidth = view.BorderWidth, Color = view.BorderColor.ToAndroid() };
                    paint.SetStyle(Paint.Style.Stroke);
                    canvas.DrawPath(path, paint);
                    paint.Dispose();
                }
                path.Dispose();
                return returnValue;
            }
            catch (System.Exception)
            {
                // ignored
            }
            // Reached only if building or clipping the path throws; the child is then drawn by the
            // base class without clipping.
            return base.DrawChild(canvas, child, drawingTime);
        }
    }
}
