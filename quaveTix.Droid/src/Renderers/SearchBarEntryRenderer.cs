/*
 * Gives the search entry a transparent background and a fixed top and bottom padding, and hides
 * the soft keyboard whenever the entry loses focus.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Views.InputMethods;
using quaveTix.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;

namespace quaveTix.Droid.Renderers
{
    /// <summary>
    /// Hides the underline of the Entry of the SearchBar, and centers the content vertically.
    /// </summary>
    public class SearchBarEntryRenderer : EntryRenderer
    {
        private bool focusEventSet;

        /// <summary>
        /// Raw pixels, because SetPadding takes pixels: 7 at top and bottom, while left and right
        /// keep their current values.
        /// </summary>
        private readonly int verticalPadding = 7;

        public SearchBarEntryRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                Control.SetPadding(Control.PaddingLeft, this.verticalPadding, Control.PaddingRight, this.verticalPadding);

                Control.SetBackgroundColor(Color.Transparent);

                // Hide Keyboard when focus shifts to another view
                if (!this.focusEventSet)
                {
                    // The flag makes sure the handler is attached only once, even if
                    // OnElementChanged runs again while a control exists.
                    Control.FocusChange += this.OnFocusChange;
                    this.focusEventSet = true;
                }
            }
        }

        private void OnFocusChange(object sender, FocusChangeEventArgs eventArgs)
        {
            if (!eventArgs.HasFocus)
            {
                // Hides the keyboard using the entry's window token; nothing happens if the
                // service is not an InputMethodManager.
                var inputMethodManager = Control.Context.GetSystemService("input_method") as InputMethodManager;

                inputMethodManager?.HideSoftInputFromWindow(Control.WindowToken, 0);
            }
        }
    }
}
