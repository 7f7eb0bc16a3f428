using Android.Content;
using Xamarin.Forms.Platform.Android;

namespace quaveTix.Droid.Renderers
{
	/// <summary>
	/// Custom date picker renderer. This is needed to change trim date that is longer than the field.
	/// </summary>
	public class CustomDatePickerRenderer : DatePickerRenderer
	{
		#region Constructors

		/// <summary>
		/// (c)tor.
		/// </summary>
		/// <param name="context">Android context.</param>
		public CustomDatePickerRenderer(Context context) : base(context)
		{

		}

		#endregion


        /// <summary>
        /// Top padding is removed so the date text sits higher and fits the field.
        /// </summary>
        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.DatePicker> e)
        {
            base.OnElementChanged(e);
            Control?.SetPadding(Control.PaddingLeft, 0, Control.PaddingRight, Control.PaddingBottom);

        }
    }
}
