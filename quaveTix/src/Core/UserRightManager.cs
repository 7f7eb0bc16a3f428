/*
 * Answers permission checks against the RUserRights records in the local Realm, keyed by the right
 * names declared as constants here. A right counts as granted only when its stored Value is "y".
 * The caller's default is returned when there is no database, when no rights are stored, or when
 * the lookup fails.
 */
using Realms;
using quaveTix.Models;
using quaveTix.UI.Helper;
using System;
using System.Linq;

namespace quaveTix.Core
{
    public class UserRightManager : RealmDataManager
    {
        public const string API_IDENTIFIER = "User_Userrights";
        public const string UR_ACCIDENT_SHOW_ALL = "urAccidentShowAll";
        public const string UR_INSPECTION_SHOW = "urInspectionShow";
        public const string UR_MEDICAL_SHOW = "urMedicalShow";
        public const string UR_INSPECTION_CATEGORY = "urInspectionCategory";
        public const string UR_INSPECTION_RGT_CATEGORY = "urInspectionRgtCategory";
        public const string UR_INSPECTION_INVENTORY_DEL = "urInspectionInventoryDel";
        public const string UR_GBU_USE = "urGbuUse";
        public const string UR_GBU_EDIT_MEASURE_DETAILS = "urGbuEditMeasureDetails";
        public const string UR_GBU_EDIT_REPORT_PRESETS = "urGbuEditReportPresets";
        public const string UR_GBU_DELETE_MEASURE = "urDeleteMeasure";
        public const string UR_EDIT_MEASURE = "urEditMeasure";
        public const string UR_EDIT_MEASURE_PLACE = "urEditMeasurePlace";
        public const string UR_CREATE_SUB_MEASURE = "urCreateSubMeasures";
        public const string UR_CREATE_SUGGESTION = "urKvpUse";
        public const string UR_QUICK_ENTRY_RECORD_OTHER_USER = "urAccidentRecordOtherUser";
        public const string UR_CHANGE_PASSWORD = "urUsrChPass";
        public const string UR_MY_DOCUMENTS = "urShowUserDocuments";
        public const string UR_PERFORM_GROUP_INSTRUCTION = "urUsrGrpUw";
        public const string UR_EVALUATION_CREATE = "urAuswCreate";


        /// <summary>
        /// If rights are stored but none matches, First throws InvalidOperationException, which is
        /// logged and turns into defaultValue, so a missing right is not simply false. Example:
        /// rights stored without "urGbuUse" gives HasRight(UR_GBU_USE, true) = true. The comparison
        /// is case-sensitive, so a Value of "Y" returns false.
        /// </summary>
        public static bool HasRight(string right, bool defaultValue = false)
        {
            try
            {
                Realm realm = DBManager.GetInstance();

                if (realm == null)
                {
                    return defaultValue;
                }

                if (!realm.All<RUserRights>().Any())
                {
                    return defaultValue;
                }

                RUserRights result = realm.All<RUserRights>().First(r => r.Right == right);
                return result != null && result.Value == "y";
            }
            catch (Exception e)
            {
                Logger.WriteLine(e.Message ?? "");
                return defaultValue;
            }
        }
    }
}
