/*
 * Gives an Android control a white, rounded, clipped shape with a shadow when its Forms element
 * carries a TestEffect. The corner radius comes from that effect.
 */
using System;
using System.Linq;
using Android.Graphics;
using Android.Views;
using quaveTix.UI.Views.Testpages;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;


namespace quaveTix.Droid.Renderers.Effects
{
    public class EntryOutlineEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            try
            {
                // The type test inside FirstOrDefault makes the cast safe, and without a
                // TestEffect the control is left unchanged.
                var effect = (TestEffect)Element.Effects.FirstOrDefault(e => e is TestEffect);
                if (effect != null)
                {
                    Control.ClipToOutline = true;
                    Control.OutlineProvider = new RoundedOutlineProvider((float)effect.CornerRadius);
                    Control.SetBackgroundColor(Android.Graphics.Color.White);
                    Control.Elevation = 5f; // Shadow
                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception that keeps only the original
                // message.
                throw new Exception("Cannot set property on attached control. Error: " + ex.Message);
            }
        }

        /// <summary>
        /// The clipping, outline, background and elevation stay on the control after the effect is
        /// detached.
        /// </summary>
        protected override void OnDetached()
        {
        }

        private class RoundedOutlineProvider : ViewOutlineProvider
        {
            private readonly float radius;

            public RoundedOutlineProvider(float radius)
            {
                this.radius = radius;
            }

            public override void GetOutline(Android.Views.View view, Outline outline)
            {
                // The outline is inset by a tenth of the shorter side. Example: a 200 by 50 view
                // gets a margin of 5 and the rect 5,5 to 195,45.
                int margin = Math.Min(view.Width, view.Height) / 10; // Schattenabstand
                outline?.SetRoundRect(
                    margin,
                    margin,
                    view.Width - margin,
                    view.Height - margin,
                    radius
                );
            }
        }
    }
}
