/*
 * Reports whether the device's Android API level is above or below 21; at exactly 21 both methods
 * return false.
 */
using Android.OS;
using Android.App;
using Xamarin.Forms;
using Android.Util;
using quaveTix.Interfaces;

namespace quaveTix.Droid.DependencyService
{
    public class AndroidBuildVersionCheckImpl : IAndroidBuildVersionCheck
    {
        public bool IsGreaterAndroidLollipop()
        {
            return (int)Build.VERSION.SdkInt > 21;
        }

        public bool IsLowerAndroidLollipop()
        {
            return (int)Build.VERSION.SdkInt < 21;
        }
    }
}
