/*
 * Wraps one communication center task for display in a list, together with its confirm and decline
 * commands and its label texts. Both commands go to Answer. Answer ignores taps while the item is
 * busy, or when the task is null, reports IsValid false, or is already answered. Otherwise it
 * passes this item and the chosen answer to the callback given at construction. The Custom label
 * texts are read from CommunicationCenterManager.Instance on every access, and the remaining
 * labels come from localization.
 */
using System;
using System.Windows.Input;
using LocalizationPortableLib;
using quaveTix.Manager.data;
using quaveTix.Models.CommunicationCenter;
using Xamarin.Forms;

namespace quaveTix.UI.Models
{
    /// <summary>
    /// One row of the communication center list: the task, its server texts and the confirm and
    /// decline commands, which hand the answer to the page.
    /// </summary>
    public class CommunicationCenterTaskItem : BaseViewModel
    {
        /// <summary>
        /// Receives the item and true for confirm or false for decline. The callback may be null,
        /// in which case taps do nothing.
        /// </summary>
        private readonly Action<CommunicationCenterTaskItem, bool> _onConfirmTask;
        private Command _onConfirm;
        private Command _onDecline;

        public CommunicationCenterTaskItem(RCommunicationCenterTask task, Action<CommunicationCenterTaskItem, bool> onConfirmTask)
        {
            Task = task;
            _onConfirmTask = onConfirmTask;
        }

        public RCommunicationCenterTask Task { get; }

        /// <summary>
        /// The command is created on first access and then cached, so every binding gets the same
        /// Command instance.
        /// </summary>
        public ICommand OnConfirm => _onConfirm ?? (_onConfirm = new Command(() => Answer(true)));

        public ICommand OnDecline => _onDecline ?? (_onDecline = new Command(() => Answer(false)));

        /// <summary>
        /// An answered task keeps its faded buttons, so taps on them are ignored.
        /// </summary>
        private void Answer(bool confirmed)
        {
            // The checks short-circuit in order: wasAnswered is read only after the task is known
            // to be non-null and reports IsValid as true.
            if (IsBusy || Task == null || !Task.IsValid || Task.wasAnswered)
            {
                return;
            }

            _onConfirmTask?.Invoke(this, confirmed);
        }

        public string CustomLabelConfirmGroupTraining => CommunicationCenterManager.Instance.CustomLabelConfirmGroupTraining;

        public string CustomLabelTaskGroupWarning => CommunicationCenterManager.Instance.CustomLabelTaskGroupWarning;

        public string CustomLabelTasksOfferedResponseStep1NewOffer => CommunicationCenterManager.Instance.CustomLabelTasksOfferedResponseStep1NewOffer;

        public string CustomLabelTasksOfferedResponseStep1Question => CommunicationCenterManager.Instance.CustomLabelTasksOfferedResponseStep1Question;

        public string CustomLabelTasksOfferedResponseStep2Hint => CommunicationCenterManager.Instance.CustomLabelTasksOfferedResponseStep2Hint;

        public string CustomLabelTasksOfferedResponseStep2Warning => CommunicationCenterManager.Instance.CustomLabelTasksOfferedResponseStep2Warning;

        /// <summary>
        /// Appends a colon to the localized word, so "Date" becomes "Date:".
        /// </summary>
        public string LabelDate => Localize.GetString("common_label_date") + ":";

        public string LabelAlreadyConfirmed => Localize.GetString("common_label_done");
    }
}
