/*
 * Keeps one shared instance that loads the medical checkup overview for the UI. When allowed, it
 * first downloads the overview from the remote API, then reads every stored overview record from
 * the local Realm database. Only the records' object ids go to OnObjectIdsLoaded, and every
 * failure is reported through OnErrorOccured. A download that reports failure ends the call before
 * the local read, while a download that throws is only logged and the local read still happens.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Realms.Exceptions;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using quaveTix.Models;
using quaveTix.UI.Helper;
using LocalizationPortableLib;

namespace quaveTix.Core
{
    /**
 * Manager class for the displayed data that the UI is presenting to the user.
 */
    public class ArbMedCheckupManager : RealmDataManager
    {
        /// <summary>
        /// Lock object for the lazy, double-checked creation of _instance.
        /// </summary>
        private static readonly object SYNC_ROOT = new object();
        private const string API_IDENTIFIER = "Medical_UserCheckup";

        private static ArbMedCheckupManager _instance;

        private ArbMedCheckupManager()
        {
        }

        public static ArbMedCheckupManager Instance
        {
            get
            {
                // The outer check skips locking once the instance exists, and the inner check
                // stops two threads that both passed the outer check from each creating an
                // instance.
                if (_instance == null)
                {
                    lock (SYNC_ROOT)
                    {
                        if (_instance == null)
                        {
                            _instance = new ArbMedCheckupManager();
                        }
                    }
                }

                return _instance;
            }
        }

        /**
     * Downloads current available arbmed overview and returns it to the presenter/view implementation.
     * @param loadRemote     whether the overview should be downloaded before it is read from the database
     */
        public async Task LoadForUI(bool loadRemote = true)
        {
            // With loadRemote false or download not permitted, the method goes straight to the
            // local database.
            if (loadRemote && await IsDownloadPermitted())
            {
                try
                {
                    SamResponse result =
                        await RequestFactory.Create(RequestType.Default).Download<RArbMedCheckupOverview>(
                            API_IDENTIFIER, null);
                    
                    // An unsuccessful response ends the load here, so local data is not shown for
                    // that call.
                    if (!result.Success)
                    {
                        OnErrorOccured(result.Message);
                        return;
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteLine(" error while loading from remote " + e);
                }
            }

            DBHelper.Instance().PrintRArbMedCheckupOverview(true);
            
            try
            {
                var arbMedCheckups = DBManager.GetInstance().All<RArbMedCheckupOverview>().ToList();

                // An empty table is reported as an error instead of passing an empty id list.
                if (!arbMedCheckups.Any())
                {
                    OnErrorOccured(Localize.GetString("manager_load_for_ui_no_elements"));
                    return;
                }

                var objectIds = arbMedCheckups.Select(arbMedCheckup => arbMedCheckup.ObjectId).ToList();
                    
                OnObjectIdsLoaded(objectIds);
            }
            catch (RealmException e)
            {
                Logger.WriteLine("load from db: " + e);
                OnErrorOccured(Localize.GetString("manager_load_for_ui_error"));
            }
            catch (Exception e)
            {
                Logger.WriteLine(" load from db: " + e);
                OnErrorOccured(Localize.GetString("manager_load_for_ui_error"));
            }
        }
    }
}
