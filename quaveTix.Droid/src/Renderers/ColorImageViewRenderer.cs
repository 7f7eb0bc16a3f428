/*
 * Shows a drawable named by the element's Source in a native ImageView, optionally tinted with the
 * element's Foreground color. The image is rebuilt when an element attaches and whenever Source or
 * Foreground changes, and every rebuild goes through UpdateBitmap. UpdateBitmap returns without
 * doing anything if there is no MainActivity, no element, no source text, no matching drawable, or
 * the renderer is disposed.
 */
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Plugin.CurrentActivity;
using quaveTix.UI.Views.CustomViews;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;

namespace quaveTix.Droid.Renderers
{
    public class ColorImageViewRenderer : ViewRenderer<ColorImageView, ImageView>
    {
        /// <summary>
        /// Set by the first Dispose call, so later calls return early and UpdateBitmap stops
        /// touching the control.
        /// </summary>
        private bool isDisposed;

        public ColorImageViewRenderer(Context context) : base(context)
        {
            AutoPackage = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }

            isDisposed = true;

            base.Dispose(disposing);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ColorImageView> e)
        {
            base.OnElementChanged(e);

            // Only the first element gets a new ImageView; a replacement element reuses the
            // existing control.
            if (e.OldElement == null)
                SetNativeControl(new ImageView(Context));

            UpdateBitmap(e.OldElement);
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == ColorImageView.SourceProperty.PropertyName)
            {
                UpdateBitmap();
            }
            else if (e.PropertyName == ColorImageView.ForegroundProperty.PropertyName)
            {
                UpdateBitmap();
            }
        }

        private void UpdateBitmap(ColorImageView previous = null)
        {
            MainActivity activity = CrossCurrentActivity.Current.Activity as MainActivity;
            if (activity == null || Element == null || isDisposed || string.IsNullOrWhiteSpace(Element.Source))
            {
                return;
            }
            
            
            var resources = activity.ApplicationContext;
            var drawable = ResourceManager.GetDrawable(resources, Element.Source);

            if (drawable == null)
            {
                return;
            }

            // Transparent means no tint, so the drawable is shown as loaded. This branch returns
            // before NativeSizeChanged, so only tinted images notify the element of a native size
            // change.
            if (Element.Foreground == Color.Transparent)
            {
                Control.SetImageDrawable(drawable);
                return;
            }
            else
            {
				// LightingColorFilter multiplies by the first color and adds the second, so
				// passing the foreground for both pulls each channel toward that color. Alpha then
				// follows the foreground: for example, A = 0.5 gives 127.
				drawable.SetColorFilter(new LightingColorFilter(Element.Foreground.ToAndroid().ToArgb(), Element.Foreground.ToAndroid().ToArgb()));
				drawable.Alpha = (int)(Element.Foreground.A * 255);
                Control.SetImageDrawable(drawable);
            }            
            
            ((Xamarin.Forms.IVisualElementController)Element).NativeSizeChanged();
        }
    }
}
