/*
 * Looks up one communication center task by its object id in the local database once, when the
 * view model is constructed, and exposes it with the localized captions that a details page shows
 * next to the task's fields.
 */
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Models.CommunicationCenter;

namespace quaveTix.UI.ViewModel.CommunicationCenter
{
    /// <summary>
    /// Read-only details of one communication center task.
    /// </summary>
    public class CommunicationCenterTaskViewModel : BaseViewModel
    {
        public CommunicationCenterTaskViewModel(string taskObjectId)
        {
            // The lookup runs once here; Task has no setter, so a task changed in the database
            // later is not re-read by this instance.
            Task = DBManager.GetInstance().Find<RCommunicationCenterTask>(taskObjectId);
        }

        public RCommunicationCenterTask Task { get; }

        /// <summary>
        /// Each caption reads Localize on every get, so a binding picks up the current language
        /// whenever it reads the property.
        /// </summary>
        public string LabelName => Localize.GetString("common_label_title");

        public string LabelType => Localize.GetString("common_label_type");

        public string LabelDate => Localize.GetString("common_label_date");

        public string LabelAssignedBy => Localize.GetString("communication_center_assigned_by");

        public string LabelInstructor => Localize.GetString("communication_center_instructor");

        public string LabelOrganizer => Localize.GetString("communication_center_organizer");

        public string LabelContent => Localize.GetString("common_label_info");

        public string LabelInvitation => Localize.GetString("communication_center_invitation");

        public string LabelDescription => Localize.GetString("common_label_description");
    }
}
