/*
 * Serves as the launcher entry: it shows the splash theme and immediately starts MainActivity.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace quaveTix.Droid
{
    /// <summary>
    /// NoHistory keeps the splash out of the back stack, so pressing Back in MainActivity does not
    /// return to it.
    /// </summary>
    [Activity(Label = "@string/application_name", Theme = "@style/Theme.Splash", Icon = "@drawable/ic_launcher", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            StartActivity(typeof(MainActivity));
        }
    }
}
