/*
 * Stores the user's offline choices in a single ROfflineSettings row in Realm, reached through one
 * lazily created shared instance. The two flag getters return true only when the matching license
 * setting is the string "true", the user has the needed right and the stored flag is set. The risk
 * assessment flag also needs at least one workplace id. Every setter writes straight to the stored
 * row and creates it on first use.
 */
using quaveTix.Core;
using quaveTix.Manager.data.RiskAssessment;
using Realms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace quaveTix.Manager.data
{
    public class OfflineSettingsManager
    {
        private static volatile OfflineSettingsManager instance;
        private static object syncRoot = new Object();

        private OfflineSettingsManager() {}

        public static OfflineSettingsManager Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new OfflineSettingsManager();
                    }
                }

                return instance;
            }
        }
   

        public Boolean IsInspectionLogbookEnabled
        {
            get
            {
                // The license setting is compared with the exact string "true", so any other
                // value, including the "false" default for a missing setting, turns the flag off.
                var inspectionLicense = SettingManager.GetValue("inspectionLicense", "false") == "true";
                var urInspection = UserRightManager.HasRight("urInspectionShow", false);

                Boolean bOfflineRightGranted = false;

                if (inspectionLicense && urInspection)
                {
                    var offlineSettings = DBManager.GetInstance().All<ROfflineSettings>().FirstOrDefault();
                    bOfflineRightGranted = (offlineSettings != null && offlineSettings.IsInspectionLogbookEnabled);
                }

                return bOfflineRightGranted;
            }
            // Writing true here does not bypass the license and right checks: the getter still
            // returns false while either of them is missing.
            set
            {
                var realm = DBManager.GetInstance();
                var offlineSettings = realm.All<ROfflineSettings>().FirstOrDefault();

                realm.Write(() =>
                {
                    // When no row exists, a new one is created inside the write. Add with update
                    // enabled serves both that new row and the stored one, and the flag is
                    // assigned in the same transaction.
                    if (offlineSettings == null)
                        offlineSettings = new ROfflineSettings();

                    realm.Add(offlineSettings, true);
                    offlineSettings.IsInspectionLogbookEnabled = value;
                });
            }
        }

        public Boolean IsRiskAssessmentEnabled
        {
            get
            {
                var gbuLicense = SettingManager.GetValue("gbuLicense", "false") == "true";
                var gbuRight = RiskAssessmentManager.Instance.HasUserRiskAssessmentAccess();
                // Any() reduces the workplace ids to whether at least one exists.
                var gbuWorkplaceIds = RiskAssessmentWorkplaceManager.Instance.GetWorkplaceIds().Any();

                Boolean bOfflineRightGranted = false;

                if (gbuLicense && gbuRight && gbuWorkplaceIds)
                {
                    var offlineSettings = DBManager.GetInstance().All<ROfflineSettings>().FirstOrDefault();
                    bOfflineRightGranted = (offlineSettings != null && offlineSettings.IsRiskAssessmentEnabled);
                }

                return bOfflineRightGranted;
            }
            set
            {
                var realm = DBManager.GetInstance();
                var offlineSettings = realm.All<ROfflineSettings>().FirstOrDefault();

                realm.Write(() =>
                {
                    if (offlineSettings == null)
                        offlineSettings = new ROfflineSettings();

                    realm.Add(offlineSettings, true);
                    offlineSettings.IsRiskAssessmentEnabled = value;
                });
            }
        }

        public List<string> RiskAssessmentPlaceIds
        {
            get
            {
                var offlineSettings = DBManager.GetInstance().All<ROfflineSettings>().FirstOrDefault();
                if (offlineSettings == null)
                    return new List<string>();

                // ToList returns a separate list, so changing the returned list does not touch the
                // database; callers must assign a whole list through the setter.
                return offlineSettings.RiskAssessmentPlaceIds.ToList();
            }
            set
            {
                var realm = DBManager.GetInstance();
                var offlineSettings = realm.All<ROfflineSettings>().FirstOrDefault();

                realm.Write(() =>
                {
                    if (offlineSettings == null)
                        offlineSettings = new ROfflineSettings();

                    realm.Add(offlineSettings, true);
                    // The stored list is replaced, not merged: it is cleared first, so a null or
                    // empty value leaves it empty. Duplicates in value are kept as given.
                    offlineSettings.RiskAssessmentPlaceIds.Clear();
                    if (value != null && value.Any())
                    {
                        foreach (var id in value)
                        {
                            offlineSettings.RiskAssessmentPlaceIds.Add(id);
                        }
                    }

                });
            }
        }
    }
}
