/*
 * Shows a native Android alert dialog whose title comes from the InputPopup and whose body is a
 * text field inflated from the InputPopup layout. Pressing OK reports the entered text back
 * through inputPopup.OnInputPopupClosed. Cancel only dismisses the dialog, so the caller gets no
 * close notification in that case.
 */
using System;
using System.Linq;
using Plugin.CurrentActivity;
using quaveTix.UI.Helper;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using quaveTix.Interfaces;
using Xamarin.Forms.Internals;

namespace quaveTix.Droid.DependencyService
{
    public class InputPopupDialogImpl : IInputPopupDialog
    {
        public InputPopupDialogImpl()
        {
            // needed
        }

        public void ShowPopup(InputPopup inputPopup)
        {
            var dialogBuilder = new Android.App.AlertDialog.Builder(CrossCurrentActivity.Current.Activity);

            dialogBuilder.SetTitle(inputPopup.Title);
            
            // If the layout inflater cannot be obtained, the method returns before Show, so no
            // dialog appears at all.
            if (Android.App.Application.Context.GetSystemService("layout_inflater") is not LayoutInflater inflater)
            {
                return;
            }
            var inputPopupView = inflater.Inflate(Resource.Layout.InputPopup, null);
            var editText = (inputPopupView.FindViewById(Resource.Id.inputTextView) as EditText);
            
            dialogBuilder.SetView(inputPopupView);
            
            
            dialogBuilder.SetPositiveButton(global::Android.Resource.String.Ok, (sender, clickEventArgs) =>
            {
                (sender as Android.App.AlertDialog)?.Dismiss();
                // Button is the first entry of inputPopup.Buttons, or an empty string when the
                // list is null or empty; for example, Buttons ["Save", "Cancel"] reports "Save".
                // Text is empty if the layout has no edit field.
                inputPopup.OnInputPopupClosed(new InputPopup.InputPopupClosedArgs()
                {
                    Button = (inputPopup.Buttons != null && inputPopup.Buttons.Any()) ? inputPopup.Buttons[0] : string.Empty,
                    Text = (editText != null ? editText.Text : string.Empty)
                });
            });
            dialogBuilder.SetNegativeButton(global::Android.Resource.String.Cancel, (sender, clickEventArgs) =>
            {
                (sender as Android.App.AlertDialog)?.Dismiss();
            });
            
            dialogBuilder.Show();
        }
    }
}
