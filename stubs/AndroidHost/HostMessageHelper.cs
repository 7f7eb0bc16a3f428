// Stand-in for the Android MessageHelperImpl: alerts and action sheets become open dialogs that
// stay until `answer <button>` picks one; toasts are printed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using quaveTix.Core;
using Xamarin.Forms;

namespace quaveTix.AndroidHost
{
    public class HostMessageHelper : IMessageHelper
    {
        /// <summary>
        /// Toasts are kept here as well as printed, while DisplaySnackBar shows nothing.
        /// </summary>
        public static readonly List<string> Toasts = new List<string>();

        public event EventHandler<bool> AlertDialogOptionSelected;
        public event EventHandler AlertDialogCanceled;

        public void DisplayToast(string msg, bool lengthLong = true)
        {
            lock (Toasts)
                Toasts.Add(msg ?? string.Empty);
            Console.WriteLine("[toast] " + msg);
        }

        public void DisplaySnackBar(string msg)
        {
        }

        public void OnAlertDialogOptionSelected(bool positiveActionSelected) =>
            AlertDialogOptionSelected?.Invoke(this, positiveActionSelected);

        private void Show(string title, string msg, string positive, string negative, bool cancelable, Action<bool> answered,
            bool destructionButtonVisible, Action callbackDestruction, string destructionButtonText, Action<object> created)
        {
            var dialog = new Dialog { Title = title, Message = msg };
            dialog.Buttons.Add(positive);
            if (!string.IsNullOrWhiteSpace(negative))
                dialog.Buttons.Add(negative);
            var destruction = destructionButtonVisible
                ? (string.IsNullOrWhiteSpace(destructionButtonText) ? LocalizationPortableLib.Localize.GetString("delete") : destructionButtonText)
                : null;
            if (destruction != null)
                dialog.Buttons.Add(destruction);
            // A cancelable alert gets a literal "cancel" button; it, or any text matching no
            // button, raises AlertDialogCanceled instead of a callback.
            if (cancelable)
                dialog.Buttons.Add("cancel");
            dialog.OnAnswer = button => Device.BeginInvokeOnMainThread(() =>
            {
                // Buttons match by text, so a button whose text equals an earlier one takes the
                // earlier branch.
                if (button == positive)
                    answered(true);
                else if (button == negative)
                    answered(false);
                else if (button == destruction)
                    callbackDestruction?.Invoke();
                else
                    AlertDialogCanceled?.Invoke(this, EventArgs.Empty);
            });
            Device.BeginInvokeOnMainThread(() =>
            {
                created?.Invoke(dialog);
                Dialogs.Show(dialog);
            });
        }

        public void DisplayAlert(string title, string msg, string positiveAction, string negativeAction, bool cancelable = false,
            Action<object> onAlertDialogObjectInstantiated = null) =>
            Show(title, msg, positiveAction, negativeAction, cancelable, OnAlertDialogOptionSelected, false, null, null, onAlertDialogObjectInstantiated);

        public void DisplayAlert(string title, string msg, string positiveAction, string negativeAction, Action<bool> onComplete,
            bool dismissable = false, bool destructionButtonVisible = false, Action callbackDestruction = null,
            string destructionButtonText = null, Action<object> onAlertDialogObjectInstantiated = null) =>
            Show(title, msg, positiveAction, negativeAction, dismissable, positive => onComplete?.Invoke(positive),
                destructionButtonVisible, callbackDestruction, destructionButtonText, onAlertDialogObjectInstantiated);

        public void DisplayAlert(string title, string msg, string positiveAction, string negativeAction, Func<object, bool, Task> onComplete,
            bool dismissable = false, bool destructionButtonVisible = false, Action callbackDestruction = null,
            string destructionButtonText = null, Action<object> onAlertDialogObjectInstantiated = null) =>
            Show(title, msg, positiveAction, negativeAction, dismissable, positive => onComplete?.Invoke(this, positive),
                destructionButtonVisible, callbackDestruction, destructionButtonText, onAlertDialogObjectInstantiated);

        public void DisplayActionSheet(string title, string cancel, string destruction, string[] buttons, Action<string> selectionCallback,
            Action<object> onAppearing = null) =>
            ShowSheet(title, cancel, destruction, buttons, b => selectionCallback?.Invoke(b), onAppearing);

        public void DisplayActionSheet(string title, string cancel, string destruction, string[] buttons, Func<string, Task> selectionCallback,
            Action<object> onAppearing = null) =>
            ShowSheet(title, cancel, destruction, buttons, b => selectionCallback?.Invoke(b), onAppearing);

        private static void ShowSheet(string title, string cancel, string destruction, string[] buttons, Action<string> selected,
            Action<object> created)
        {
            // With no buttons and no destruction text the sheet never opens and its callback never
            // runs.
            if ((buttons == null || !buttons.Any()) && string.IsNullOrWhiteSpace(destruction))
                return;
            var dialog = new Dialog
            {
                Title = title,
                Buttons = (buttons ?? new string[0]).Concat(new[] { destruction, cancel }).Where(b => !string.IsNullOrWhiteSpace(b)).ToList()
            };
            dialog.OnAnswer = b => Device.BeginInvokeOnMainThread(() => selected(b));
            Device.BeginInvokeOnMainThread(() =>
            {
                created?.Invoke(dialog);
                Dialogs.Show(dialog);
            });
        }

        public void SetAlertDialogMessage(object alertDialogObject, string message)
        {
            if (alertDialogObject is Dialog dialog)
                dialog.Message = message;
        }

        public void DismissAlertDialog(object alertDialogObject)
        {
            if (alertDialogObject is Dialog dialog)
                Dialogs.Close(dialog);
        }

        public void DismissAllAlertDialogs()
        {
            foreach (var dialog in Dialogs.Open)
                Dialogs.Close(dialog);
        }

        public bool IsAlertDialogVisible(object alertDialogObject) => alertDialogObject is Dialog dialog && Dialogs.Open.Contains(dialog);
    }
}
