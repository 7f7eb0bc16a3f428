/*
 * Renders a date picker whose native control has zero top padding, while the left, right and
 * bottom padding stay as the base renderer set them.
 */
using Android.Content;
using Xamarin.Forms.Platform.Android;

namespace quaveTix.Droid.Renderers
{
	/// <summary>
	/// custom renderer for custom date picker
	/// </summary>
	public class CustomNullableDatePickerRenderer : DatePickerRenderer
	{
		#region Constructors

		/// <summary>
		/// (c)tor
		/// </summary>
		/// <param name="context">Context</param>
		public CustomNullableDatePickerRenderer(Context context) : base(context)
		{
		}

		#endregion

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.DatePicker> e)
        {
            base.OnElementChanged(e);
            // Runs after the base call, which creates the native control; the null-conditional
            // skips this when there is no control.
            Control?.SetPadding(Control.PaddingLeft, 0, Control.PaddingRight, Control.PaddingBottom);

        }
    }
}
