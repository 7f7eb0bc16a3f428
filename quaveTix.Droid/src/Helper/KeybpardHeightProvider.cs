/*
 * Measures the soft keyboard's height with a popup window that is zero pixels wide, as tall as the
 * screen, and resized by the input method. Whenever the popup lays out again, HandleGlobalLayout
 * subtracts the bottom of the popup's visible frame from the display height. It passes that
 * difference and the current orientation to the registered observer. Start must be called once the
 * activity's content view is attached to a window, and the observer can be set before or after
 * that.
 */
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using System;

namespace quaveTix.Droid.Helper
{
    public class KeybpardHeightProvider : PopupWindow
    {
        private IKeyboardHeightObserver observer;
        private int keyboardLandscapeHeight;
        private int keyboardPortraitHeight;
        private View popupView;
        private View parentView;
        private Android.App.Activity activity;

        public KeybpardHeightProvider(Android.App.Activity activity) : base(activity)
        {
            this.activity = activity;
            LayoutInflater inflator = (LayoutInflater)activity.GetSystemService(Android.Content.Context.LayoutInflaterService);
            popupView = inflator.Inflate(Resource.Layout.popupwindow, null, false);
            ContentView = popupView;
            parentView = activity.FindViewById(Android.Resource.Id.Content);

            // AdjustResize together with InputMethod.Needed makes the popup shrink when the
            // keyboard opens, which moves the visible-frame bottom that HandleGlobalLayout
            // measures.
            SoftInputMode = SoftInput.AdjustResize;
            InputMethodMode = InputMethod.Needed;

            // A zero width keeps the popup out of sight, and the full height lets the keyboard
            // resize it.
            Width = 0;
            Height = WindowManagerLayoutParams.MatchParent;

            popupView.ViewTreeObserver.AddOnGlobalLayoutListener(new LayoutListener(popupView, HandleGlobalLayout));
        }

        public void Start()
        {
            // Showing the popup needs the content view's window token. If Start is called too
            // early it returns without showing, nothing here retries, and the observer hears
            // nothing until Start is called again.
            if (!IsShowing && parentView.WindowToken != null)
            {
                SetBackgroundDrawable(new ColorDrawable(Color.Black));
                ShowAtLocation(parentView, GravityFlags.NoGravity, 0, 0);
            }
        }

        /// <summary>
        /// Clearing the observer before dismissing means no later layout event reaches it.
        /// </summary>
        private void Close()
        {
            observer = null;
            Dismiss();
        }

        public void SetKeyboardHeightObserver(IKeyboardHeightObserver observer)
        {
            this.observer = observer;
        }

        private Orientation GetScreenOrientation()
        {
            return activity.Resources.Configuration.Orientation;
        }

        private void NotifyKeyboardHeightChanged(int height, Orientation orientation)
        {
            observer?.OnKeyboardHeightChanged(height, orientation);
        }

        public void HandleGlobalLayout()
        {
            Point size = new Point();
            activity.WindowManager.DefaultDisplay.GetSize(size);

            Rect rect = new Rect();
            popupView.GetWindowVisibleDisplayFrame(rect);

            Orientation orientation = GetScreenOrientation();
            // Example: on a 1920 px display with the visible frame ending at 1200, the height is
            // 720. With no keyboard the frame reaches the display bottom and the result is 0.
            int keyboardHeight = size.Y - rect.Bottom;

            // A height of zero is reported in any orientation, but a nonzero height is reported
            // only in portrait or landscape.
            if (keyboardHeight == 0)
            {
                NotifyKeyboardHeightChanged(0, orientation);
            }
            else if (orientation == Orientation.Portrait)
            {
                keyboardPortraitHeight = keyboardHeight;
                NotifyKeyboardHeightChanged(keyboardPortraitHeight, orientation);
            }
            else if (orientation == Orientation.Landscape)
            {
                keyboardLandscapeHeight = keyboardHeight;
                NotifyKeyboardHeightChanged(keyboardLandscapeHeight, orientation);
            }
        }

        public class LayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
        {
            private View popupView;
            private Action handleGlobalLayout;

            public LayoutListener(View popupView, Action handleGlobalLayout)
            {
                this.popupView = popupView;
                this.handleGlobalLayout = handleGlobalLayout;
            }
            /// <summary>
            /// Runs on every global layout pass of the popup view, including the resize caused by
            /// the keyboard opening or closing.
            /// </summary>
            public void OnGlobalLayout()
            {
                if (popupView != null)
                    handleGlobalLayout?.Invoke();
            }
        }
    }
}
