/*
 * Stores and reads device details in RDeviceInfo records in Realm, always treating the last record
 * as the current one. SaveDeviceInfo appends a new record only when the build number or API level
 * differs from the latest record. The setters for SSL trust, the Azure flag and the language first
 * fetch the latest record, and when there is none they create one through SaveDeviceInfo and fetch
 * again. The trust data sits in two parallel lists, a hostname list and a bool list that share
 * indices. GetCustomSSLTrustStatus and UpdateLanguage wait for their worker thread, while
 * SetCustomSSLTrustStatus and SetAzure return without waiting.
 */
using System;
using System.Linq;
using System.Threading;
using Realms.Exceptions;
using quaveTix.Interfaces;
using quaveTix.Manager.Api;
using Sentry;
using quaveTix.UI.Helper;
using Xamarin.Forms;

namespace quaveTix.Core
{
    public class DeviceInfoManager : RealmDataManager
    {
        /// <summary>
        /// Tag attached to every Sentry log from this class.
        /// </summary>
        private const string TAG = "DeviceInfoManager";

        /// <summary>
        /// Returns true when a record was written or nothing changed, and false when the service or
        /// realm is missing or an exception occurs. Example: the latest record has build "100" and
        /// API "28", and the device now reports build "101", so a new record is appended and later
        /// reads use it.
        /// </summary>
        public static bool SaveDeviceInfo()
        {
            try
            {
                IDeviceInformation deviceInformationService = DependencyService.Get<IDeviceInformation>();
                // When the service is missing, the error is logged and control falls through to
                // the final return false.
                if (deviceInformationService != null)
                {
                    string build = deviceInformationService.GetSamBuildNo();
                    string apiLvl = deviceInformationService.GetApiLevel();

                    if (CheckDeviceInfoChanged(build, apiLvl))
                    {
                        Realms.Realm realm = DBManager.GetInstance();
                        if (realm != null)
                        {
                            // Each record gets a fresh Guid as objectId and is appended, not
                            // merged. The SSL trust lists, the Azure flag and the language are not
                            // copied from the previous record, so earlier values stop being read
                            // once this record becomes the latest.
                            realm.Write(() => 
                                realm.Add(new RDeviceInfo { 
                                    objectId = Guid.NewGuid().ToString(), 
                                    samBuildNo = build, 
                                    api = apiLvl,
                                    apiName = deviceInformationService.GetApiName(),
                                    manufacturer = deviceInformationService.GetBuildManufacturer(),
                                    modelName = deviceInformationService.GetDeviceModelName(),                                    
                                    fullModelName = deviceInformationService.GetDeviceModelFullName(),
                                    modelCode = deviceInformationService.GetDeviceModelCode(),
                                    pxWidth = DependencyService.Get<IScreenSizeHelper>().GetDisplayWidthPx(),
                                    pxHeight = DependencyService.Get<IScreenSizeHelper>().GetDisplayHeightPx()
                            }, true));
                            return true;
                        }
                        else
                        {
                            SentryService.Log(new Exception("SaveDeviceInfo->Realm==null"), SentryLevel.Debug, TAG);
                            return false;
                        }
                    }
                    else
                    {
                        // Unchanged device info counts as success.
                        return true;
                    }
                }
                else
                {
                    SentryService.Log(new Exception("DependencyService is null"), SentryLevel.Error, TAG);
                }
            }
            catch (NullReferenceException e)
            {
                Logger.WriteLine(e.Message);
                SentryService.Log(e, SentryLevel.Error, TAG);
                return false;
            }

            catch (Exception e)
            {
                Logger.WriteLine(e.Message);
                SentryService.Log(e, SentryLevel.Error, TAG);
                return false;
            }

            return false;
        }

        /// <summary>
        /// Returns false when there is no record, the hostname is not listed, or the lookup throws.
        /// Example: keys ["a","b"] and values [true,false] with hostname "b" give index 1 and the
        /// result false.
        /// </summary>
        public static bool GetCustomSSLTrustStatus(string hostname)
        {
            var trusted = false;

            Thread thread = new Thread(delegate ()
            {
                RDeviceInfo deviceInfo = null;
                try
                {
                    deviceInfo = DBManager.GetInstance()?.All<RDeviceInfo>().LastOrDefault();
                }
                catch (Exception e)
                {
                    Logger.WriteLine(e.Message);
                }
                if (deviceInfo != null)
                {
                    var index = deviceInfo.customSSLCertificateTrustedKeys.IndexOf(hostname);
                    if (index > -1)
                    {
                        try
                        {
                            // This relies on the values list staying aligned with the keys list,
                            // and an out-of-range index is caught and leaves trusted false.
                            trusted = deviceInfo.customSSLCertificateTrustedValues.ElementAt(index);
                        } 
                        catch (Exception e)
                        {
                            Logger.WriteLine(e.Message);
                        }
                    }
                }
                else
                    trusted = false;
            });
            thread.Start();
            // Join blocks the caller until the worker has set trusted, so the returned value is
            // final.
            thread.Join();
            return trusted;
        }

        /// <summary>
        /// The caller does not wait, so a GetCustomSSLTrustStatus call made right after this may
        /// still see the old value.
        /// </summary>
        public static void SetCustomSSLTrustStatus(string hostname, bool trust)
        {
            Thread thread = new Thread(delegate ()
            {
                Realms.Realm realm = DBManager.GetInstance();
                if (realm == null)
                {
                    return;
                }
                RDeviceInfo deviceInfo = realm.All<RDeviceInfo>().LastOrDefault();
                if (deviceInfo == null)
                {
                    // The return value is ignored, and if no record exists even after this, the
                    // following write changes nothing.
                    SaveDeviceInfo();
                    deviceInfo = realm.All<RDeviceInfo>().LastOrDefault();
                }
                realm.Write(() =>
                {
                    if (deviceInfo != null)
                    {
                        try
                        {
                            var index = deviceInfo.customSSLCertificateTrustedKeys.IndexOf(hostname);
                            if (index > -1)
                            {
                                // Removing any existing entry before appending keeps each hostname
                                // listed once and moves it to the end. Example: keys ["a","b"],
                                // setting "a" to false gives keys ["b","a"] and values
                                // [valueOfB,false].
                                deviceInfo.customSSLCertificateTrustedKeys.RemoveAt(index);
                                deviceInfo.customSSLCertificateTrustedValues.RemoveAt(index);
                            }
                            deviceInfo.customSSLCertificateTrustedKeys.Add(hostname);
                            deviceInfo.customSSLCertificateTrustedValues.Add(trust);
                        }
                        catch (Exception e)
                        {
                            Logger.WriteLine(e.Message);
                        }
                    }
                });
            });
            thread.Start();
        }

        /// <summary>
        /// Runs on its own thread and returns at once, without waiting for the write.
        /// </summary>
        public static void SetAzure(bool enabled)
        {
            var azureEnabled = enabled;
            Thread thread = new Thread(delegate ()
            {
                Realms.Realm realm = DBManager.GetInstance();
                if (realm == null)
                {
                    return;
                }
                RDeviceInfo deviceInfo = realm.All<RDeviceInfo>().LastOrDefault();
                if (deviceInfo != null)
                { 
                    realm.Write(() =>
                    {
                        deviceInfo.azureEnabled = azureEnabled;
                    });
                }
                else
                {
                    // Same fallback as the other setters: create a record, fetch it again, and
                    // write only if it now exists.
                    SaveDeviceInfo();
                    deviceInfo = realm.All<RDeviceInfo>().LastOrDefault();
                    if (deviceInfo != null)
                    {
                        realm.Write(() =>
                        {
                            deviceInfo.azureEnabled = azureEnabled;
                        });
                    }
                }
            });
            thread.Start();
        }

        /// <summary>
        /// Join makes the stored language final before this method returns.
        /// </summary>
        public static void UpdateLanguage(string twoLetterISOLngCode)
        {
            string lngCode = twoLetterISOLngCode;
            Thread thread = new Thread(delegate ()
            {
                Realms.Realm realm = DBManager.GetInstance();
                if (realm == null)
                {
                    return;
                }
                RDeviceInfo deviceInfo = realm.All<RDeviceInfo>().LastOrDefault();
                bool isNotInitialized;
                if (deviceInfo == null)
                {
                    SaveDeviceInfo();
                    deviceInfo = realm.All<RDeviceInfo>().LastOrDefault();
                    isNotInitialized = true;
                }
                else
                {
                    // The write happens only when the language actually differs, or when the
                    // record was just created.
                    isNotInitialized = deviceInfo.CurrentLng != lngCode;
                }

                if (deviceInfo != null && isNotInitialized)
                {
                    realm.Write(() => { deviceInfo.CurrentLng = lngCode; });
                }
            });
            thread.Start();
            thread.Join();
        }

        /// <summary>
        /// Checks if a device info has changed.
        /// </summary>
        /// <returns><c>true</c>, if device info was changed, <c>false</c> otherwise.</returns>
        /// <param name="buildNumber">Build number.</param>
        /// <param name="apiLevel">Api level.</param>
        private static bool CheckDeviceInfoChanged(string buildNumber, string apiLevel)
        {
            // Starts as true, so a missing realm, a missing record or an exception all count as
            // changed, and SaveDeviceInfo then tries to write.
            bool databaseIsOutdated = true;

            try
            {
                var realm = DBManager.GetInstance();
                if (realm != null)
                {
                    var dInfo = realm.All<RDeviceInfo>().LastOrDefault();
                    if (dInfo != null)
                    {
                        // The static string.Equals treats two nulls as equal, so a null stored
                        // build number and a null reported one count as unchanged.
                        databaseIsOutdated = !string.Equals(dInfo.samBuildNo, buildNumber) ||
                                             !string.Equals(dInfo.api, apiLevel);
                    }
                }
                else
                {
                    SentryService.Log(new Exception("CheckDeviceInfoChanged->Realm==null"), SentryLevel.Debug, TAG);
                }
            }
            catch (NullReferenceException e)
            {
                Logger.WriteLine(e.Message);
                SentryService.Log(e, SentryLevel.Error, TAG);
            }
            catch (Exception e)
            {
                Logger.WriteLine(e.Message);
                SentryService.Log(e, SentryLevel.Error, TAG);
            }

            return databaseIsOutdated;
        }

        /// <summary>
        /// Returns the latest record, or null when there is none or when reading fails, including a
        /// null realm, whose NullReferenceException lands in the general catch.
        /// </summary>
        public static RDeviceInfo GetDeviceInfo()
        {
            try
            {
                var dInfo = DBManager.GetInstance().All<RDeviceInfo>().LastOrDefault();
                if (dInfo != null)
                {
                    return dInfo;
                }
            }
            catch (RealmException e)
            {
                Console.WriteLine("DeviceInfoManager " + e);
            }
            catch (Exception e)
            {
                Console.WriteLine("DeviceInfoManager " + e);
            }

            return null;
        }

        /// <summary>
        /// We currently do not write all device information in the database, just the ones that
        /// we need at the moment. We decided to simply query the needed data when it needed.
        /// </summary>
        public static bool IsIphoneX()
        {
            // Nothing is cached: each call asks the platform service again, and exceptions reach
            // the caller.
            return DependencyService.Get<IDeviceInformation>().IsIphoneX();
        }

        public static bool IsTablet()
        {
            return DependencyService.Get<IDeviceInformation>().IsTablet();
        }

        public static bool HasNotch()
        {
            return DependencyService.Get<IDeviceInformation>().HasNotch();
        }

        /// <summary>
        /// On Android the result is "AppVersion:build", for example "2.1.0:345", or "2.1.0:" when
        /// there is no record. Other platforms get AppVersion alone, or "" when it is null. The
        /// result is "" when the realm is null or an error occurs.
        /// </summary>
        public string GetVersionAndBuildNumber()
        {
            var version = "";
            try
            {
                var realm = DBManager.GetInstance();
                if (realm != null)
                {
                    var deviceInfo = realm.All<RDeviceInfo>().LastOrDefault();
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        var buildNumber = deviceInfo != null ? deviceInfo.samBuildNo : string.Empty;
                        // A null AppVersion concatenates as empty here, so the result starts with
                        // ":".
                        version = GlobalSettings.Instance.AppVersion + ":" + buildNumber;
                    }
                    else
                    {
                        version = GlobalSettings.Instance.AppVersion ?? "";
                    }
                }
            }
            catch (RealmException e)
            {
                SentryService.Log(e, SentryLevel.Error, TAG);
                Logger.WriteLine(e.Message);
            }

            catch (Exception e)
            {
                SentryService.Log(e, SentryLevel.Error, TAG);
                Logger.WriteLine(e.Message);
            }

            return version;
        }
    }
}
