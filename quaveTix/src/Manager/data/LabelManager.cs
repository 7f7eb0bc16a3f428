/*
 * Keeps the server-supplied UI labels in the local Realm database and reads them back. Load
 * empties every label table, downloads the label set through the request factory, and accepts the
 * result only if a common labels row with a non-blank UserKvp was stored. GetLabel reads one
 * string property by name from the first row of a label type. GetLocalizedLabel fills one
 * $$Class.property$$ placeholder in a localized string through GetLabel. One lazily created shared
 * instance serves all callers.
 */
using LocalizationPortableLib;
using Realms;
using quaveTix.Core;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using quaveTix.Models.Labels;
using quaveTix.UI.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace quaveTix.Manager.data
{
    public class LabelManager : RealmDataManager
    {
        public const string PLACEHOLDER_DELIMETER = "$$";
        public const string API_IDENTIFIER = "Admin_Label";
        public const string REQUEST_GET_ALL = "getAll";

        private static readonly object SyncRoot = new object();
        private static volatile LabelManager instance;

        private LabelManager() { }

        public static LabelManager Instance
        {
            get
            {
                // The field is volatile so this double-checked lock hands other threads a fully
                // constructed instance; the lock is taken only while the field is still null.
                if (instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new LabelManager();
                        }
                    }
                }
                return instance;
            }
        }

        public async Task<SamResponse> Load(bool initialDownload = false)
        {
            SamResponse Response = new SamResponse();

            // When downloading is not permitted, the fresh response is returned untouched and the
            // stored labels stay as they were.
            if (await IsDownloadPermitted())
            {
                try
                {
                    // Tables are emptied before the request, so if the download fails or throws,
                    // the label tables stay empty until a later successful Load.
                    ClearDatabaseEntries();

                    List<KeyValuePair<string, string>> requestParams = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string,string>("action", REQUEST_GET_ALL)
                    };

                    Response = await RequestFactory.Create(RequestType.Default)
                        .SetIsInitialDownload(initialDownload)
                        .Download<RLabels>(API_IDENTIFIER, requestParams);
                    // A successful transfer alone is not enough: the result counts only when the
                    // first RCommonLabels row exists and has a non-blank UserKvp.
                    if (Response.Success)
                    {
                        var rCommonLabels = DBManager.GetInstance().All<RCommonLabels>().FirstOrDefault();
                        Response.Success = (rCommonLabels != null && !String.IsNullOrWhiteSpace(rCommonLabels.UserKvp));
                    }
                }
                catch (Exception e) {
                    Response.Success = false;
                    Response.Message = e.Message;
                }
            }

            return Response;
        }

        public void ClearDatabaseEntries()
        {
            var realm = DBManager.GetInstance();
            realm.Write(() =>
            {
                realm.RemoveAll<RAdminLabels>();
                realm.RemoveAll<RCertificateLabels>();
                realm.RemoveAll<RCommonLabels>();
                realm.RemoveAll<REditorLabels>();
                realm.RemoveAll<RGatekeeperLabels>();
                realm.RemoveAll<RIncidentLabels>();
                realm.RemoveAll<RInspectionLabels>();
                realm.RemoveAll<RLabels>();
                realm.RemoveAll<RLoginLabels>();
                realm.RemoveAll<RRiskAssessmentLabels>();
                realm.RemoveAll<RSuggestionLabels>();
                realm.RemoveAll<RSurveyLabels>();
                realm.RemoveAll<RUserLabels>();
                realm.RemoveAll<RVisitorLabels>();
            });

            InspectionMaintenanceLogManager.Instance.StatusLocalizations = null;
        }

        /// <summary>
        /// T must name a Realm class. Its first row is fetched through the dynamic API by type
        /// name, and labelName is read from it by reflection. A missing row, an unknown property or
        /// a null value gives an empty string, and exceptions are only logged.
        /// </summary>
        public string GetLabel<T>(string labelName, bool ignoreAndroidLengthLimit = false) {
            string sLabelValue = string.Empty;

            try
            {
                var realm = DBManager.GetInstance();
                var _T = (T)realm.DynamicApi.All(typeof(T).Name).FirstOrDefault();

                if(_T != null)
                {
                    var labelProperty = _T.GetType().GetProperty(labelName);

                    if(labelProperty != null)
                    {
                        sLabelValue = (string)labelProperty.GetValue(_T) ?? string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLine(labelName + ": " + ex.Message);
            }

            // Example: on Android a 60-character label becomes its first 49 characters plus "...",
            // 52 in all; a label of exactly 50 characters is kept whole.
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android && !ignoreAndroidLengthLimit && sLabelValue.Length > 50) {
                sLabelValue = sLabelValue.Substring(0, 49) + "...";
            }

            // Blank results never reach the caller: they become the localized n/a text followed by
            // the label name in parentheses. LegalNoticeManager checks for that prefix.
            return (!String.IsNullOrWhiteSpace(sLabelValue)) ? sLabelValue : Localize.GetString("common_label_na") + " (" + labelName + ")";
        }

        /// <summary>
        /// Only the first placeholder's path is resolved. The text between the first and second $$
        /// is split on '.' into a class name, looked up in the namespace of RLabels, and a property
        /// name.
        /// </summary>
        public string GetLocalizedLabel(string localizedLabelName, bool ignoreAndroidLengthLimit = false) {
            var sLocalizedLabelValue = Localize.GetString(localizedLabelName);

            if (!string.IsNullOrWhiteSpace(sLocalizedLabelValue) && sLocalizedLabelValue.Contains(PLACEHOLDER_DELIMETER))
            {
                try
                {
                    //Format 2 ==> $$RLoginLabels.loginLabel_Caption1$$
                    var sLabelPath = ( sLocalizedLabelValue.Split(new string[] { PLACEHOLDER_DELIMETER}, StringSplitOptions.None)[1]).Split(new string[] { PLACEHOLDER_DELIMETER }, StringSplitOptions.None)[0].Trim();

                    // Example: "Hi $$RLoginLabels.x$$!" splits on $$ into "Hi ", "RLoginLabels.x"
                    // and "!", so the path is "RLoginLabels.x"; a path without exactly one dot is
                    // left unreplaced.
                    if (!String.IsNullOrWhiteSpace(sLabelPath))
                    {
                        string[] sLabelPathParts = sLabelPath.Split('.');
                        if (sLabelPathParts.Length == 2)
                        {
                            string sClassName = sLabelPathParts[0];
                            string sLabelName = sLabelPathParts[1];

                            //get class type
                            var resultClassType = Type.GetType(typeof(RLabels).Namespace + "." + sClassName);
                            //get method name of getter method
                            MethodInfo methodInfo = this.GetType().GetMethod("GetLabel");

                            // GetLabel is invoked with the resolved type as its generic argument,
                            // so its n/a fallback text is inserted when the label is missing.
                            // Replace substitutes every occurrence of this same placeholder, while
                            // placeholders with other paths stay as written.
                            if (resultClassType != null && methodInfo != null)
                            {
                                var sLabelValue = (string)methodInfo.MakeGenericMethod(resultClassType).Invoke(this, new object[] { sLabelName, ignoreAndroidLengthLimit});
                                sLocalizedLabelValue = sLocalizedLabelValue.Replace(PLACEHOLDER_DELIMETER + sLabelPath + PLACEHOLDER_DELIMETER, sLabelValue);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteLine(ex.Message);
                }
            }

            // A null from Localize becomes an empty string; after any exception the localized text
            // is returned with its placeholder unreplaced.
            return (sLocalizedLabelValue != null) ? sLocalizedLabelValue : string.Empty;
        }
    }
}
