/*
 * Decides whether the legal notice button should appear: both the legal notice label and its
 * description must be stored. For a missing label, GetLabel returns the localized n/a text plus
 * the label name, so a value starting with that text counts as unset.
 */
using LocalizationPortableLib;
using SkiaSharp;
using System;
using System.Text;

namespace quaveTix.Manager.data
{
    public static class LegalNoticeManager
    {
        public static bool ShouldShowLegalNoticeButton()
        {
            var loginLegalNoticeValue = LabelManager.Instance.GetLabel<Models.Labels.RLoginLabels>("login_LegalNotice");
            var loginLegalNoticeDescValue = LabelManager.Instance.GetLabel<Models.Labels.RLoginLabels>("login_LegalNoticeDesc");

            bool isLegalNoticeValueSet = false;
            if(!String.IsNullOrWhiteSpace(loginLegalNoticeValue))
            {
                isLegalNoticeValueSet = !(loginLegalNoticeValue.StartsWith(Localize.GetString("common_label_na")));
            }

            bool isLegalNoticeDescValueSet = false;
            if (!String.IsNullOrWhiteSpace(loginLegalNoticeDescValue))
            {
                isLegalNoticeDescValueSet = !(loginLegalNoticeDescValue.StartsWith(Localize.GetString("common_label_na")));
            }

            return isLegalNoticeValueSet && isLegalNoticeDescValueSet;
        }
    }
}
