/*
 * Controls the current activity's soft keyboard: hides it, switches the window's soft input mode,
 * and reports whether an input method is accepting text. SetInputMethodManagerMethod caches an
 * InputMethodManager in a field that IsCurrentlyShown reads. Until that method has run at least
 * once, IsCurrentlyShown returns false. HideKeyboard fetches its own local manager and raises
 * KeyboardIsHidden after sending the request.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Java.Lang;
using Plugin.CurrentActivity;
using quaveTix.Interfaces;
using quaveTix.UI.Helper;
using quaveTix.XForms.Custom.DependencyService;
using EventArgs = System.EventArgs;
using EventHandler = System.EventHandler;

namespace quaveTix.Droid.DependencyService
{
    // IKeyboardHelper methods for Android

    public class KeyboardHelperImpl : Object, IKeyboardHelper
    {        
        InputMethodManager inputMethodManager;
        private float height = 0;
        private readonly View rootView;

        public event EventHandler KeyboardIsShown;
        public event EventHandler KeyboardIsHidden;

        public float GetHeight()
        {
            return height;
        }

        public void HideKeyboard()
        {
            Context context = CrossCurrentActivity.Current.Activity.ApplicationContext;
            InputMethodManager inputMethodManager = InputMethodManager.FromContext(context);

            // window token of the current activity
            var view = CrossCurrentActivity.Current.Activity.Window.DecorView.WindowToken;

            // NotAlways asks Android to hide the keyboard only if the user did not open it
            // explicitly. KeyboardIsHidden fires right after the request, whether or not the
            // keyboard actually closed.
            inputMethodManager.HideSoftInputFromWindow(view, HideSoftInputFlags.NotAlways);
            KeyboardIsHidden?.Invoke(this, EventArgs.Empty);
        }        
        public KeyboardHelperImpl()
        {
        }

        public void SetInputMethodManagerMethod(int type)
        {
            // The manager is only fetched when it is missing or its Java handle is gone; the soft
            // input mode is applied on every call.
            if (inputMethodManager == null || inputMethodManager.Handle == System.IntPtr.Zero)
            {
                Context context = CrossCurrentActivity.Current.Activity.ApplicationContext;
                inputMethodManager = InputMethodManager.FromContext(context);
                Logger.WriteLine("GetInputMngr called");
            }

            // Mapping of type to mode: 1 gives AdjustResize and 2 gives AdjustPan. 0 and any other
            // value, for example 7, fall to AdjustNothing.
            switch (type)
            {
                case 0:
                default:
                    CrossCurrentActivity.Current.Activity.Window.SetSoftInputMode(SoftInput.AdjustNothing);
                    break;
                case 1:
                    CrossCurrentActivity.Current.Activity.Window.SetSoftInputMode(SoftInput.AdjustResize);
                    break;
                case 2:
                    CrossCurrentActivity.Current.Activity.Window.SetSoftInputMode(SoftInput.AdjustPan);
                    break;
            }
        }

        /// <summary>
        /// IsAcceptingText reports whether a focused view is taking text input, which stands in
        /// here for the keyboard being visible.
        /// </summary>
        public bool IsCurrentlyShown()
        {
            return inputMethodManager != null && inputMethodManager.IsAcceptingText;
        }
    }
}
