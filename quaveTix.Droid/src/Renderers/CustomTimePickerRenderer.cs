/*
 * Renders a time picker whose native field has zero top padding; its other padding stays as the
 * base renderer left it.
 */
using Android.Content;
using Xamarin.Forms.Platform.Android;

namespace quaveTix.Droid.Renderers
{
	/// <summary>
	/// TimePicker renderer.
	/// </summary>
	public class CustomTimePickerRenderer : TimePickerRenderer
	{
		#region Constructors

		public CustomTimePickerRenderer(Context context) : base(context)
		{

		}

		#endregion
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.TimePicker> e)
        {
            base.OnElementChanged(e);
            // Applied after base.OnElementChanged creates the control; the null-conditional skips
            // it when none exists.
            Control?.SetPadding(Control.PaddingLeft, 0, Control.PaddingRight, Control.PaddingBottom);
        }
    }
}
