using LocalizationPortableLib;
using quaveTix.Models.IncidentManagement;

namespace quaveTix.UI.ViewModel.IncidentManagement.BodyPartSelection
{
    /// <summary>
    /// Body part chosen on the body part selection pages, and the texts of their header, list and button.
    /// </summary>
    public class IncidentManagementBodyPartSelectionViewModel : BaseViewModel
    {
        private RIncidentManagementBodyPart _bodyPart;

        public RIncidentManagementBodyPart BodyPart
        {
            get => _bodyPart;
            set
            {
                _bodyPart = value;
                RaisePropertyChanged(nameof(BodyPart));
            }
        }

        public string Title => Localize.GetString("incident_management_injuries");
        public string SelectBodyPart => Localize.GetString("incident_management_select_body_part");
        public string MakeASelection => Localize.GetString("common_label_please_choose");
        public string Cancel => Localize.GetString("Cancel");
    }
}
