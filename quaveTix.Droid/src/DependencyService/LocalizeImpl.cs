/*
 * Derives a .NET culture from the Android default locale and applies it to the current thread and
 * to the app's Locale.CurrentCulture. If the culture cannot be built, it falls back to en-US.
 * SetLocale then passes the two-letter language to DeviceInfoManager and, when the stored user has
 * a token, reloads labels in the background.
 */
using System;
using System.Globalization;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.UI.Helper;
using quaveTix.Helper;
using System.Threading;
using System.Threading.Tasks;
using quaveTix.Manager.data;
using Xamarin.Forms;

namespace quaveTix.Droid.DependencyService
{
    public class LocalizeImpl : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            // get correct region format for currencies and dates
            var androidLocale = Java.Util.Locale.Default;
            var lang = androidLocale.Language;
            var country = androidLocale.Country;
            // Joins language and country with a hyphen; for example, language "de" and country
            // "AT" give "de-AT". An unknown combination throws CultureNotFoundException, which
            // derives from ArgumentException and is caught in SetLocale.
            var cultureInfo = new CultureInfo($"{lang}-{country}");
            return cultureInfo;
        }

        public void SetLocale()
        {
            try
            {
                var ci = this.GetCurrentCultureInfo();
                Thread.CurrentThread.CurrentCulture = ci;
                Thread.CurrentThread.CurrentUICulture = ci;
                Locale.CurrentCulture = ci;
            }
            catch (ArgumentNullException ex)
            {
                this.InitDefault(ex.Message);
            }
            catch (ArgumentException ex)
            {
                this.InitDefault(ex.Message);
            }
            catch (InvalidOperationException ex)
            {
                this.InitDefault(ex.Message);
            }
            
            // Runs after both the success path and the fallback path, so it always sees whichever
            // culture was finally applied.
            DeviceInfoManager.UpdateLanguage(Locale.CurrentCulture.TwoLetterISOLanguageName);
            
            // reload labels, if user is logged in (e.g. user pressed user init on device)
            var userManager = new UserManager();
            var user = userManager.GetUser();
            if (user?.Token != null)
            {
                // The label reload is fire-and-forget: SetLocale returns before loading finishes,
                // and exceptions from Load are not observed here.
                _ = Task.Run(async () =>
                {
                    await LabelManager.Instance.Load(false);
                });
            }
        }

        public bool ShouldCheckLanguageChanged ()
        {
            return SAM.AppWasInBackground;
        }

        /// <summary>
        /// Logs the failure message, then applies en-US to the same three culture targets that
        /// SetLocale sets.
        /// </summary>
        private void InitDefault(String errorMsg)
        {
            Console.WriteLine(errorMsg);
            var ci = new CultureInfo("en-US");
            Locale.CurrentCulture = ci;
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }
    }
}
