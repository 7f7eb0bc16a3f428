using System;
using System.Threading.Tasks;

namespace quaveTix.Core
{
    /// <summary>
    /// Interface IMessageHelper for displaying messages, dialogs and action sheets.
    /// </summary>
    public interface IMessageHelper
    {
        /// <summary>
        /// Raised when alert dialog option selected.
        /// </summary>
        event EventHandler<bool> AlertDialogOptionSelected;
        /// <summary>
        /// Raised when alert dialog canceled.
        /// </summary>
        event EventHandler AlertDialogCanceled;

        /// <summary>
        /// Displays a toast message.
        /// </summary>
        /// <param name="msg">Message.</param>
        /// <param name="lengthLong">If set to <c>true</c> length long.</param>
        void DisplayToast(string msg, bool lengthLong = true);

        /// <summary>
        /// Displays a snack bar.
        /// </summary>
        /// <param name="msg">Message.</param>
        void DisplaySnackBar(string msg);

        /// <summary>
        /// Displays a alert dialog without calling back
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="msg">Message.</param>
        /// <param name="positiveAction">Positive action.</param>
        /// <param name="negativeAction">Negative action.</param>
        /// <param name="cancelable">If set to <c>true</c> cancelable.</param>
        /// <param name="onAlertDialogObjectInstantiated">On alert dialog object instantiated.</param>
        void DisplayAlert(string title, string msg, string positiveAction, string negativeAction, bool cancelable = false, Action<object> onAlertDialogObjectInstantiated = null);

        /// <summary>
        /// Displays a alert dialog with calling back.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="msg">Message.</param>
        /// <param name="positiveAction">Positive action.</param>
        /// <param name="negativeAction">Negative action.</param>
        /// <param name="onComplete">Called with true for the positive and false for the negative button.</param>
        /// <param name="dismissable">If set to <c>true</c> the dialog can be cancelled with back or an outside tap; that raises AlertDialogCanceled, not onComplete.</param>
        /// <param name="destructionButtonVisible">If set to <c>true</c> destruction button visible.</param>
        /// <param name="callbackDestruction">Callback for destruction button.</param>
        /// <param name="destructionButtonText">Destruction button text.</param>
        /// <param name="onAlertDialogObjectInstantiated">On alert dialog object instantiated.</param>
        void DisplayAlert(string title, string msg, string positiveAction, string negativeAction, Action<bool> onComplete, bool dismissable = false, bool destructionButtonVisible = false, Action callbackDestruction = null, string destructionButtonText = null, Action<object> onAlertDialogObjectInstantiated = null);

        /// <summary>
        /// Displays a alert dialog with calling back as check (precondition for download).
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="msg">Message.</param>
        /// <param name="positiveAction">Positive action.</param>
        /// <param name="negativeAction">Negative action.</param>
        /// <param name="onComplete">Called with the helper and true for the positive or false for the negative button.</param>
        /// <param name="dismissable">If set to <c>true</c> the dialog can be cancelled with back or an outside tap; that raises AlertDialogCanceled, not onComplete.</param>
        /// <param name="destructionButtonVisible">If set to <c>true</c> destruction button visible.</param>
        /// <param name="callbackDestruction">Callback for destruction button.</param>
        /// <param name="destructionButtonText">Destruction button text.</param>
        /// <param name="onAlertDialogObjectInstantiated">On alert dialog object instantiated.</param>
        void DisplayAlert(string title, string msg, string positiveAction, string negativeAction, Func<object, bool, Task> onComplete, bool dismissable = false, bool destructionButtonVisible = false, Action callbackDestruction = null, string destructionButtonText = null, Action<object> onAlertDialogObjectInstantiated = null);

        /// <summary>
        /// Displays an information dialog with one button. No callback is called and
        /// AlertDialogOptionSelected is not raised.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="msg">Message.</param>
        /// <param name="positiveAction">Text of the only button.</param>
        /// <param name="alertDialogObjectCallback">Receives the dialog object before it is shown, e.g. for IsAlertDialogVisible.</param>
        /// <param name="cancelable">If set to <c>true</c> the dialog can be cancelled with back or an outside tap.</param>
        void DisplayAlert(string title, string msg, string positiveAction, Action<object> alertDialogObjectCallback = null, bool cancelable = false)
        {
            DisplayAlert(title, msg, positiveAction, null, (Action<bool>)null, cancelable, false, null, null, alertDialogObjectCallback);
        }

        /// <summary>
        /// Displays an alert dialog whose answer is reported through AlertDialogOptionSelected;
        /// the same as the first overload, with other parameter names.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="message">Message.</param>
        /// <param name="buttonPositive">Positive button text.</param>
        /// <param name="buttonNegative">Negative button text; null leaves the button out.</param>
        void DisplayAlert(string title, string message, string buttonPositive, string buttonNegative)
        {
            DisplayAlert(title, message, buttonPositive, buttonNegative, false, null);
        }

        /// <summary>
        /// Displays an alert dialog with an optional third button that runs negativeAction.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="msg">Message.</param>
        /// <param name="positiveAction">Positive button text.</param>
        /// <param name="negativeActionText">Negative button text.</param>
        /// <param name="callback">Called with the helper and true for the positive or false for the negative button.</param>
        /// <param name="cancelable">If set to <c>true</c> the dialog can be cancelled with back or an outside tap.</param>
        /// <param name="enableNegativeAction">If set to <c>true</c> the third button is shown.</param>
        /// <param name="negativeAction">Runs when the third button is chosen; callback is not called then.</param>
        /// <param name="optionalText">Text of the third button; empty gives the localized "delete".</param>
        void DisplayAlert(string title, string msg, string positiveAction, string negativeActionText, Func<object, bool, Task> callback, bool cancelable, bool enableNegativeAction, Action negativeAction, string optionalText)
        {
            DisplayAlert(title, msg, positiveAction, negativeActionText, callback, cancelable, enableNegativeAction, negativeAction, optionalText, null);
        }

        /// <summary>
        /// Displays an alert dialog with two answers. The message appears at once; the write
        /// animation has no equivalent in this dialog.
        /// </summary>
        /// <param name="control">Dialog title.</param>
        /// <param name="msg">Message.</param>
        /// <param name="possitiveButtonText">Positive button text.</param>
        /// <param name="negativeButtonText">Negative button text.</param>
        /// <param name="possitiveCallback">Called with the helper and true for the positive or false for the negative button.</param>
        /// <param name="cancelable">If set to <c>true</c> the dialog can be cancelled with back or an outside tap.</param>
        /// <param name="useWriteAnimation">Whether the message should be written out letter by letter.</param>
        void DisplayAlert(string control, string msg, string possitiveButtonText, string negativeButtonText, Func<object, bool, Task> possitiveCallback, bool cancelable, bool useWriteAnimation)
        {
            DisplayAlert(control, msg, possitiveButtonText, negativeButtonText, possitiveCallback, cancelable, false, null, null, null);
        }

        /// <summary>
        /// Displays the action sheet with available actions.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="cancel">Cancel.</param>
        /// <param name="destruction">Destruction.</param>
        /// <param name="buttons">Buttons.</param>
        /// <param name="selectionCallback">Receives the text of the chosen button, cancel and destruction included.</param>
        /// <param name="onAppearing">Receives the dialog object before it is shown.</param>
        void DisplayActionSheet(string title, string cancel, string destruction, string[] buttons, Action<string> selectionCallback, Action<object> onAppearing = null);

        /// <summary>
        /// Displays the action sheet with available actions as task.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="cancel">Cancel.</param>
        /// <param name="destruction">Destruction.</param>
        /// <param name="buttons">Buttons.</param>
        /// <param name="selectionCallback">Receives the text of the chosen button, cancel and destruction included.</param>
        /// <param name="onAppearing">Receives the dialog object before it is shown.</param>
        void DisplayActionSheet(string title, string cancel, string destruction, string[] buttons, Func<string, Task> selectionCallback, Action<object> onAppearing = null);

        /// <summary>
        /// Method to use callback value instead of raising the event.
        /// </summary>
        /// <param name="positiveActionSelected">If set to <c>true</c> positive action selected.</param>
        void OnAlertDialogOptionSelected(bool positiveActionSelected);

        /// <summary>
        /// Method to set the alert dialog message text.
        /// </summary>
        /// <returns>The alert dialog message.</returns>
        /// <param name="alertDialogObject">Alert dialog object.</param>
        /// <param name="message">Message.</param>
        void SetAlertDialogMessage(object alertDialogObject, string message);

        /// <summary>
        /// Release alert dialog.
        /// </summary>
        /// <param name="alertDialogObject">Alert dialog object.</param>
        void DismissAlertDialog(object alertDialogObject);

        /// <summary>
        /// Dismisses all alert dialogs.
        /// </summary>
        void DismissAllAlertDialogs();

        /// <summary>
        /// Method to check if alert dialog is currently shown.
        /// </summary>
        /// <param name="alertDialogObject">Alert dialog object.</param>
        /// <returns><c>true</c>, if alert dialog visible was ised, <c>false</c> otherwise.</returns>
        bool IsAlertDialogVisible(object alertDialogObject);
    }
}
