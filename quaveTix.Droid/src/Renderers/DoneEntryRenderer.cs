using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using quaveTix.UI;
using quaveTix.UI.Helper;
using Xamarin.Forms.Platform.Android;

namespace quaveTix.Droid.Renderers
{
    /// <summary>
    /// Done Entry Renderer for Android.
    /// </summary>
    public class DoneEntryRenderer : EntryRenderer
    {
        private const int VERTICAL_PADDING = 7;

        private bool focusEventSet;

        #region Constructors

        /// <summary>
        /// (c)tor
        /// </summary>
        /// <param name="context">The conext.</param>
        public DoneEntryRenderer(Context context) : base(context)
        {

        }

        #endregion

        #region Overridden event methods

        /// <summary>
        /// Sets the proper values of the android element.
        /// </summary>
        /// <param name="eventArgs">Element changed event args.</param>
        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Entry> eventArgs)
        {
            base.OnElementChanged(eventArgs);

            try
            {
                var control = Control;
                if (control != null)
                {
                    // True when the bottom line is hidden; the name is inverted, so it means "no
                    // underline".
                    var isUnderlineVisible = (Element as DoneEntry) is { } entry && !DoneEntry.GetIsBottomLineVisible(entry);
                    if (isUnderlineVisible)
                    {
                        control.SetBackgroundColor(Color.Transparent);
                    }

                    // Subscribes once so repeated element changes don't add duplicate focus
                    // handlers.
                    if (!focusEventSet)
                    {
                        Control.FocusChange += OnFocusChange;
                        focusEventSet = true;
                    }

                    // set select text on focus
                    control.SetSelectAllOnFocus(true);

                    // set the lines to max five
                    control.SetMaxLines(5);

                    // set padding, this is done for the input cursor so that it is more aligned with forms
                    control.SetPadding(control.PaddingLeft, isUnderlineVisible ? VERTICAL_PADDING : 0,
                                       control.PaddingRight, isUnderlineVisible ? VERTICAL_PADDING : control.PaddingBottom);
                    
                    // Setting input type of numeric entries
                    if (eventArgs.NewElement is DoneEntry doneEntry)
                    {
                        // The numeric flags are checked in order, so the first set one wins; with
                        // none set the entry still accepts signed decimals.
                        if (doneEntry.IsUnsignedIntegerNumeric)
                        {
                            control.InputType = InputTypes.ClassNumber;
                        }
                        else if (doneEntry.IsIntegerNumeric)
                        {
                            control.InputType = (InputTypes.ClassNumber | InputTypes.NumberFlagSigned);
                        }
                        else if (doneEntry.IsUnsignedFloatNumeric)
                        {
                            control.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagDecimal;
                        }
                        else
                        {
                            control.InputType = (InputTypes.ClassNumber | InputTypes.NumberFlagSigned | InputTypes.NumberFlagDecimal);
                        }
                        
                        control.ImeOptions = ImeAction.Done;
                    }
                }                
            }
            catch (System.Exception ex)
            {
                // Any failure leaves the native entry partly configured rather than stopping the
                // page.
                Logger.WriteLine("Exception in android DoneEntryRenderer: "+ex.Message);
                // Ignore for now
            }
        }

        /// <summary>
        /// Calls method to hide keyboard when focus is lost.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="eventArgs">Focus change event args.</param>
        private void OnFocusChange(object sender, View.FocusChangeEventArgs eventArgs)
        {
            // Losing focus hides the soft keyboard; gaining focus leaves it as is.
            if (!eventArgs.HasFocus)
            {
                // hide keyboard
                (Control.Context.GetSystemService("input_method") as InputMethodManager)?.HideSoftInputFromWindow(Control.WindowToken, 0);
            }

            if (Element is DoneEntry doneEntry)
            {
                // The shared entry is told about both focus gain and loss.
                doneEntry.OnFocusChanged?.Invoke(sender, eventArgs.HasFocus);
            }
        }
        #endregion
    }
}
