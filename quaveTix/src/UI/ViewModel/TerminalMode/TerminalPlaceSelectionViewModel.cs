/*
 * Supplies the workplace ids for place selection, read once from RiskAssessmentWorkplaceManager
 * when the object is built, together with localized texts for the title, the logout dialog and its
 * buttons.
 */
using LocalizationPortableLib;
using quaveTix.Manager.data.RiskAssessment;
using System.Collections.Generic;

namespace quaveTix.UI.ViewModel.TerminalMode
{
    public class TerminalPlaceSelectionViewModel : BaseViewModel
    {
        /// <summary>
        /// The ids are not refreshed after construction, and only this class can replace the list.
        /// </summary>
        public List<int> WorkplaceIds { get; private set; }

        public TerminalPlaceSelectionViewModel()
        {
            WorkplaceIds = RiskAssessmentWorkplaceManager.Instance.GetWorkplaceIds();
        }

        public string Title => Localize.GetString("common_label_place");

        public string LogoutDialogHeadline => Localize.GetString("terminal_mode_logout_dialog_headline");

        public string LogoutDialogWrongPIN => Localize.GetString("terminal_mode_logout_dialog_wrong_pin");

        public string Ok => Localize.GetString("Ok");

        public string Cancel => Localize.GetString("Cancel");

    }
}
