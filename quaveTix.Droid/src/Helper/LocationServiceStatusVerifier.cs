/*
 * Answers whether location services are on and, separately, whether the GPS provider is on. Both
 * queries go to the system through the current activity, which must be a MainActivity.
 */
using Android.Locations;
using Android.OS;
using Android.Provider;
using Plugin.CurrentActivity;
using System;

namespace quaveTix.Droid.Helper
{
    public class LocationServiceStatusVerifier
    {
        public LocationServiceStatusVerifier()
        {
        }

        public static bool IsLocationEnabled()
        {
            bool isGPSEnabled = false;


            MainActivity mainActivity = CrossCurrentActivity.Current.Activity as MainActivity;
            // On API levels above 27 this asks LocationManager directly. Older levels read the
            // secure location-mode setting, where 0 means off.
            if ((int)Build.VERSION.SdkInt > 27)
            {
                LocationManager lm = (LocationManager)mainActivity.GetSystemService("location");
                if (lm != null)
                {
                    isGPSEnabled = lm.IsLocationEnabled;
                }
            }
            else
            {
                int locationMode = 0;
                try
                {
                    locationMode = Settings.Secure.GetInt(mainActivity.ContentResolver, Settings.Secure.LocationMode);

                }
                catch (Settings.SettingNotFoundException e)
                {
                    Console.WriteLine(e.Message);
                    // A missing location-mode setting is treated as location being disabled.
                    return false;
                }

                return locationMode != 0;
            }

            return isGPSEnabled;
        }

        public static bool IsGPSEnabled()
        {
            MainActivity mainActivity = CrossCurrentActivity.Current.Activity as MainActivity;
            LocationManager lm = (LocationManager)mainActivity.GetSystemService("location");
            // Checks only the GPS provider, so this can return false while IsLocationEnabled
            // returns true because only network-based location is on.
            return lm.IsProviderEnabled(LocationManager.GpsProvider);
        }
    }
}
