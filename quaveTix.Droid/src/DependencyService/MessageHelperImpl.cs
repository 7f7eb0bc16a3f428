/*
 * Shows toasts, alert dialogs with up to three buttons, and list-style action sheets on the
 * current activity, but only when that activity is a MainActivity. All dialog work is posted to
 * the main thread. Each dialog is built, handed to an optional callback so the caller can keep a
 * handle, and recorded in a static list from which dialogs that are no longer showing are pruned.
 * DismissAllAlertDialogs uses that list to close what is still open. Button choices come back
 * through callbacks, except in the first DisplayAlert overload, which raises
 * AlertDialogOptionSelected. A cancel registered through OnCancel raises AlertDialogCanceled. The
 * dialog list and the busy flag are static, so every instance shares them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Essentials;
using Plugin.CurrentActivity;
using quaveTix.UI.Helper;
using quaveTix.Core;
using AlertDialog = Android.App.AlertDialog;
using Android.Views;
using Java.Interop;

namespace quaveTix.Droid.DependencyService
{
    /// <summary>
    /// Deriving from Java.Lang.Object lets an instance be passed to Android as a dialog cancel
    /// listener, which SetOnCancelListener(this) relies on.
    /// </summary>
    public class MessageHelperImpl : Java.Lang.Object, IMessageHelper, IDialogInterfaceOnCancelListener
    {
        /// <summary>
        /// True only while an action sheet is being built inside its main-thread callback; a sheet
        /// whose callback starts during that window returns without showing anything.
        /// </summary>
        private static bool _isBusy = false;
        /// <summary>
        /// Shared by all instances; it is pruned to showing dialogs before each add, so it holds
        /// the dialogs still on screen plus the newest one.
        /// </summary>
        private static List<AlertDialog> _alertDialogs = new List<AlertDialog>();

        /// <summary>
        /// Raised only by the buttons of the first DisplayAlert overload: true for positive, false
        /// for negative.
        /// </summary>
        public event EventHandler<bool> AlertDialogOptionSelected;

        /// <summary>
        /// Raised through OnCancel, which is registered as the cancel listener only when a
        /// DisplayAlert call passes cancelable as true.
        /// </summary>
        public event EventHandler AlertDialogCanceled;

        public void DisplaySnackBar(string msg)
        {
        }

        /// <summary>
        /// Does nothing unless the current activity is a MainActivity. A null msg is shown as an
        /// empty string, and lengthLong chooses between the long and short durations.
        /// </summary>
        public void DisplayToast(string msg, bool lengthLong)
        {
            Activity currentActivity = CrossCurrentActivity.Current.Activity;
            if (currentActivity is MainActivity activity)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ToastLength duration = lengthLong ? ToastLength.Long : ToastLength.Short;
                    Toast toast = Toast.MakeText(activity, msg is null ? string.Empty : msg, duration);
                    // The finishing check runs when the posted action executes, not when
                    // DisplayToast is called, so an activity that starts finishing in between gets
                    // no toast.
                    if (!activity.IsFinishing)
                        toast?.Show();
                });
            }
        }

        /// <summary>
        /// Called by the first DisplayAlert overload's button handlers after the dialog is
        /// dismissed.
        /// </summary>
        public void OnAlertDialogOptionSelected(bool positiveActionSelected)
        {
            AlertDialogOptionSelected?.Invoke(this, positiveActionSelected);
        }

        /// <summary>
        /// Android calls this when a dialog that has this object as its cancel listener is
        /// cancelled, for example by the back button, rather than closed by a button.
        /// </summary>
        public void OnCancel(IDialogInterface dialog)
        {
            AlertDialogCanceled?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// This overload takes no result callback: the choice is published through
        /// AlertDialogOptionSelected, and a cancel through AlertDialogCanceled.
        /// </summary>
        public void DisplayAlert(string title, string msg, string positiveAction, string negativeAction, bool cancelable = false,
            Action<object> onAlertDialogObjectInstantiated = null)
        {
            Activity currentActivity = CrossCurrentActivity.Current.Activity;
            if (currentActivity is MainActivity activity)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(activity);
                    builder.SetTitle(title);
                    builder.SetMessage(msg);
                    // This value is overridden further down by
                    // dialogObject.SetCancelable(cancelable), so the parameter decides whether the
                    // dialog can be cancelled.
                    builder.SetCancelable(true);

                    // If either of them nulls then only one button will shown
                    builder.SetPositiveButton(positiveAction, (sender, _) =>
                    {
                        // The dialog is dismissed before subscribers are notified, so a handler
                        // that opens another dialog does not stack it on this one.
                        if (sender is Dialog dialog)
                            dialog.Dismiss();
                        OnAlertDialogOptionSelected(true);
                    });
                    // Only null suppresses the negative button here; an empty string still adds
                    // one.
                    if (negativeAction is not null)
                        builder.SetNegativeButton(negativeAction, (sender, _) =>
                        {
                            if (sender is Dialog dialog)
                                dialog.Dismiss();
                            OnAlertDialogOptionSelected(false);
                        });

                    // Without this registration a cancel raises no event, so callers get
                    // AlertDialogCanceled only for cancelable dialogs.
                    if (cancelable)
                        builder.SetOnCancelListener(this);

                    AlertDialog dialogObject = builder.Create();
                    if (dialogObject is not null)
                    {
                        // The caller receives the dialog before it is shown, so it can keep it for
                        // SetAlertDialogMessage, DismissAlertDialog or IsAlertDialogVisible.
                        onAlertDialogObjectInstantiated?.Invoke(dialogObject);
                        // Pruning keeps the static list from growing. For example, [A showing, B
                        // dismissed] becomes [A], and adding the new dialog C gives [A, C].
                        _alertDialogs = _alertDialogs.Where(d => d is not null && d.IsShowing).ToList();
                        _alertDialogs.Add(dialogObject);

                        dialogObject.SetCancelable(cancelable);
                        // A dialog skipped here is still added to the list, but it is not showing,
                        // so the next prune drops it.
                        if (!activity.IsFinishing)
                            dialogObject.Show();
                    }
                });
            }
        }

        /// <summary>
        /// Reports the choice through callback (true for positive, false for negative) and can add
        /// a neutral third button that runs callbackDestruction instead.
        /// </summary>
        public void DisplayAlert(string title, string msg, string positiveAction, string negativeAction, Action<bool> callback, bool cancelable = false,
            bool destructionButtonVisible = false, Action callbackDestruction = null, string destructionButtonText = null, Action<object> onAlertDialogObjectInstantiated = null)
        {
            Activity currentActivity = CrossCurrentActivity.Current.Activity;
            if (currentActivity is MainActivity activity)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(activity);
                    builder.SetTitle(title);
                    builder.SetMessage(msg);
                    builder.SetCancelable(cancelable);

                    // If either of them nulls then only one button will shown
                    builder.SetPositiveButton(positiveAction, (sender, _) =>
                    {
                        if (sender is Dialog dialog)
                            dialog.Dismiss();
                        callback?.Invoke(true);
                    });
                    // Unlike the other overloads, whitespace text such as " " also suppresses the
                    // negative button here.
                    if (negativeAction is not null && !string.IsNullOrWhiteSpace(negativeAction))
                        builder.SetNegativeButton(negativeAction, (sender, _) =>
                        {
                            if (sender is Dialog dialog)
                                dialog.Dismiss();
                            callback?.Invoke(false);
                        });

                    // optional third button
                    if (destructionButtonVisible)
                    {
                        // A null or blank destructionButtonText falls back to the localized string
                        // for the key "delete".
                        string buttonText = string.IsNullOrWhiteSpace(destructionButtonText) ? LocalizationPortableLib.Localize.GetString("delete") : destructionButtonText;
                        builder.SetNeutralButton(buttonText, (sender, _) =>
                        {
                            if (sender is Dialog dialog)
                                dialog.Dismiss();
                            callbackDestruction?.Invoke();
                        });
                    }

                    if (cancelable)
                        builder.SetOnCancelListener(this);

                    AlertDialog dialogObject = builder.Create();
                    if (dialogObject is not null)
                    {
                        onAlertDialogObjectInstantiated?.Invoke(dialogObject);
                        _alertDialogs = _alertDialogs.Where(d => d is not null && d.IsShowing).ToList();
                        _alertDialogs.Add(dialogObject);

                        dialogObject.SetCancelable(cancelable);
                        if (!activity.IsFinishing)
                            dialogObject.Show();
                    }
                });
            }
        }

        /// <summary>
        /// Same layout as the overload above, but the callback receives this helper and the choice
        /// and returns a Task. The click handler starts that Task and does not wait on it.
        /// </summary>
        public void DisplayAlert(string title, string msg, string positiveAction, string negativeAction, Func<object, bool, System.Threading.Tasks.Task> callback, bool cancelable = false,
            bool destructionButtonVisible = false, Action callbackDestruction = null, string destructionButtonText = null, Action<object> onAlertDialogObjectInstantiated = null)
        {
            Activity currentActivity = CrossCurrentActivity.Current.Activity;
            if (currentActivity is MainActivity activity)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(activity);
                    builder.SetTitle(title);
                    builder.SetMessage(msg);
                    builder.SetCancelable(cancelable);

                    // If either of them nulls then only one button will shown
                    builder.SetPositiveButton(positiveAction, (sender, _) =>
                    {
                        if (sender is Dialog dialog)
                            dialog.Dismiss();
                        callback?.Invoke(this, true);
                    });
                    // Only null suppresses the negative button; blank text still adds one.
                    if (negativeAction is not null)
                        builder.SetNegativeButton(negativeAction, (sender, _) =>
                        {
                            if (sender is Dialog dialog)
                                dialog.Dismiss();
                            callback?.Invoke(this, false);
                        });

                    // optional third button
                    if (destructionButtonVisible)
                    {
                        string buttonText = string.IsNullOrWhiteSpace(destructionButtonText) ? LocalizationPortableLib.Localize.GetString("delete") : destructionButtonText;
                        builder.SetNeutralButton(buttonText, (sender, _) =>
                        {
                            if (sender is Dialog dialog)
                                dialog.Dismiss();
                            callbackDestruction?.Invoke();
                        });
                    }

                    if (cancelable)
                        builder.SetOnCancelListener(this);

                    AlertDialog dialogObject = builder.Create();
                    if (dialogObject is not null)
                    {
                        onAlertDialogObjectInstantiated?.Invoke(dialogObject);
                        _alertDialogs = _alertDialogs.Where(d => d is not null && d.IsShowing).ToList();
                        _alertDialogs.Add(dialogObject);

                        dialogObject.SetCancelable(cancelable);
                        if (!activity.IsFinishing)
                            dialogObject.Show();
                    }
                });
            }
        }

        /// <summary>
        /// Shows a list of item texts with optional cancel and destruction buttons, and passes the
        /// chosen text to onButtonSelected. Nothing is shown unless buttons has at least one entry
        /// or destruction is non-blank. For example, buttons null with destruction "Delete" gives a
        /// sheet holding only that button.
        /// </summary>
        public void DisplayActionSheet(string title, string cancel, string destruction, string[] buttons, Action<string> onButtonSelected, Action<object> onAlertDialogObjectInstantiated = null)
        {
            Activity currentActivity = CrossCurrentActivity.Current.Activity;
            if (currentActivity is MainActivity activity)
            {
                if ((buttons is not null && buttons.Any()) || !string.IsNullOrWhiteSpace(destruction))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (_isBusy)
                            return;

                        _isBusy = true;
                        AlertDialog.Builder builder = new AlertDialog.Builder(activity);

                        builder.SetTitle(title);

                        if (buttons is not null)
                            builder.SetItems(buttons, (_, eventArgs) =>
                            {
                                // Which is the tapped item's index in buttons. For ["A","B"],
                                // tapping the second row passes "B".
                                onButtonSelected?.Invoke(buttons[eventArgs.Which]);
                            });

                        AlertDialog dialogObject = builder.Create();
                        if (dialogObject is not null)
                        {
                            onAlertDialogObjectInstantiated?.Invoke(dialogObject);
                            _alertDialogs = _alertDialogs.Where(d => d is not null && d.IsShowing).ToList();
                            _alertDialogs.Add(dialogObject);

                            // The cancel text goes on the positive slot and is also reported when
                            // the dialog is cancelled, for example by the back button. Either way
                            // the caller sees the same cancel string. A plain Dismiss does not
                            // raise CancelEvent, so a button tap reports it once.
                            if (!string.IsNullOrWhiteSpace(cancel))
                            {
                                dialogObject.SetCancelable(true);
                                dialogObject.SetButton(cancel, (sender, _) =>
                                {
                                    (sender as AlertDialog)?.Dismiss();
                                    onButtonSelected?.Invoke(cancel);
                                });
                                dialogObject.CancelEvent += (sender, _) =>
                                {
                                    (sender as AlertDialog)?.Dismiss();
                                    onButtonSelected?.Invoke(cancel);
                                };
                            }

                            if (!string.IsNullOrWhiteSpace(destruction))
                            {
                                // SetButton2 places the destruction text in the negative slot,
                                // next to the cancel button.
                                dialogObject.SetButton2(destruction, (sender, _) =>
                                {
                                    (sender as AlertDialog)?.Dismiss();
                                    onButtonSelected?.Invoke(destruction);
                                });
                            }

                            if (!activity.IsFinishing)
                                dialogObject.Show();
                        }

                        // The flag is cleared in the same main-thread callback that set it, once
                        // the sheet is shown or creation fails.
                        _isBusy = false;
                    });
                }
            }
        }

        /// <summary>
        /// Same as the overload above, but onButtonSelected returns a Task. The item and button
        /// handlers start it without waiting on it.
        /// </summary>
        public void DisplayActionSheet(string title, string cancel, string destruction, string[] buttons, Func<string, System.Threading.Tasks.Task> onButtonSelected, Action<object> onAlertDialogObjectInstantiated = null)
        {
            Activity currentActivity = CrossCurrentActivity.Current.Activity;
            if (currentActivity is MainActivity activity)
            {
                if ((buttons is not null && buttons.Any()) || !string.IsNullOrWhiteSpace(destruction))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (_isBusy)
                            return;

                        _isBusy = true;
                        AlertDialog.Builder builder = new AlertDialog.Builder(activity);

                        builder.SetTitle(title);
                        
                        if (buttons is not null)
                            builder.SetItems(buttons, (_, eventArgs) => onButtonSelected?.Invoke(buttons[eventArgs.Which]));

                        AlertDialog dialogObject = builder.Create();
                        if (dialogObject is not null)
                        {
                            onAlertDialogObjectInstantiated?.Invoke(dialogObject);
                            _alertDialogs = _alertDialogs.Where(d => d is not null && d.IsShowing).ToList();
                            _alertDialogs.Add(dialogObject);

                            if (!string.IsNullOrWhiteSpace(cancel))
                            {
                                dialogObject.SetCancelable(true);
                                dialogObject.SetButton(cancel, (sender, _) =>
                                {
                                    (sender as AlertDialog)?.Dismiss();
                                    onButtonSelected?.Invoke(cancel);
                                });
                                dialogObject.CancelEvent += (sender, _) =>
                                {
                                    (sender as AlertDialog)?.Dismiss();
                                    onButtonSelected?.Invoke(cancel);
                                };
                            }

                            if (!string.IsNullOrWhiteSpace(destruction))
                            {
                                dialogObject.SetButton2(destruction, (sender, _) =>
                                {
                                    (sender as AlertDialog)?.Dismiss();
                                    onButtonSelected?.Invoke(destruction);
                                });
                            }

                            if (!activity.IsFinishing)
                                dialogObject.Show();
                        }

                        _isBusy = false;
                    });
                }
            }
        }

        /// <summary>
        /// Takes the untyped handle given to onAlertDialogObjectInstantiated. Does nothing unless
        /// it is an AlertDialog that is showing and the current MainActivity is not finishing.
        /// </summary>
        public void SetAlertDialogMessage(object alertDialogObject, string message)
        {
            if (alertDialogObject is AlertDialog alertDialog)
            {
                if (CrossCurrentActivity.Current.Activity is MainActivity activity)
                {
                    if (alertDialog.IsShowing && !activity.IsFinishing)
                    {
                        alertDialog.SetMessage(message);
                    }
                }
            }
        }

        /// <summary>
        /// Dismisses only under the same conditions as SetAlertDialogMessage; any other input is
        /// ignored.
        /// </summary>
        public void DismissAlertDialog(object alertDialogObject)
        {
            if (alertDialogObject is AlertDialog alertDialog)
            {
                if (CrossCurrentActivity.Current.Activity is MainActivity activity)
                {
                    if (alertDialog.IsShowing && !activity.IsFinishing)
                    {
                        alertDialog.Dismiss();
                    }
                }
            }
        }

        /// <summary>
        /// Dismissal goes through DismissAlertDialog, so a dialog is left open when the current
        /// activity is not a MainActivity or is finishing. The list is cleared in every case.
        /// </summary>
        public void DismissAllAlertDialogs()
        {
            _alertDialogs = _alertDialogs.Where(d => d is not null && d.IsShowing).ToList();
            foreach (AlertDialog alertDialog in _alertDialogs)
            {
                DismissAlertDialog(alertDialog);
            }
            _alertDialogs.Clear();
        }

        /// <summary>
        /// Returns false for null or for any object that is not an AlertDialog.
        /// </summary>
        public bool IsAlertDialogVisible(object alertDialogObject)
        { 
            return alertDialogObject is AlertDialog alertDialog && alertDialog.IsShowing;
        }
    }
}
