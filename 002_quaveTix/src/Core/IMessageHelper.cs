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
        /// <param name="callback">Callback.</param>
        /// <param name="cancelable">If set to <c>true</c> cancelable.</param>
        /// <param name="destructionButtonVisible">If set to <c>true</c> destruction button visible.</param>
        /// <param name="callbackDestruction">Callback for destruction button.</param>
        /// <param name="destructionButtonText">Destruction button text.</param>
        /// <param name="onAlertDialogObjectInstantiated">On alert dialog object instantiated.</param>
        void DisplayAlert(string title, string msg, string positiveAction, string negativeAction, Action<bool> callback, bool cancelable = false, bool destructionButtonVisible = false, Action callbackDestruction = null, string destructionButtonText = null, Action<object> onAlertDialogObjectInstantiated = null);

        /// <summary>
        /// Displays a alert dialog with calling back as check (precondition for download).
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="msg">Message.</param>
        /// <param name="positiveAction">Positive action.</param>
        /// <param name="negativeAction">Negative action.</param>
        /// <param name="callback">Callback.</param>
        /// <param name="cancelable">If set to <c>true</c> cancelable.</param>
        /// <param name="destructionButtonVisible">If set to <c>true</c> destruction button visible.</param>
        /// <param name="callbackDestruction">Callback for destruction button.</param>
        /// <param name="destructionButtonText">Destruction button text.</param>
        /// <param name="onAlertDialogObjectInstantiated">On alert dialog object instantiated.</param>
        void DisplayAlert(string title, string msg, string positiveAction, string negativeAction, Func<object, bool, Task> callback, bool cancelable = false, bool destructionButtonVisible = false, Action callbackDestruction = null, string destructionButtonText = null, Action<object> onAlertDialogObjectInstantiated = null);

        /// <summary>
        /// Displays the action sheet with available actions.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="cancel">Cancel.</param>
        /// <param name="destruction">Destruction.</param>
        /// <param name="buttons">Buttons.</param>
        /// <param name="onButtonSelected">On button selected.</param>
        /// <param name="onAlertDialogObjectInstantiated">On alert dialog object instantiated.</param>
        void DisplayActionSheet(string title, string cancel, string destruction, string[] buttons, Action<string> onButtonSelected, Action<object> onAlertDialogObjectInstantiated = null);

        /// <summary>
        /// Displays the action sheet with available actions as task.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="cancel">Cancel.</param>
        /// <param name="destruction">Destruction.</param>
        /// <param name="buttons">Buttons.</param>
        /// <param name="onButtonSelected">On button selected.</param>
        /// <param name="onAlertDialogObjectInstantiated">On alert dialog object instantiated.</param>
        void DisplayActionSheet(string title, string cancel, string destruction, string[] buttons, Func<string, Task> onButtonSelected, Action<object> onAlertDialogObjectInstantiated = null);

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
