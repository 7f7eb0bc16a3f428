/*
 * Looks up localized strings from the assembly's AppResources resources, using a culture cached in
 * a static field that the static constructor seeds from the ILocalize service. GetString may
 * replace that culture whenever the service reports a language change.
 */
using Xamarin.Forms;
using System.Reflection;
using System.Resources;
using System.Globalization;

namespace LocalizationPortableLib
{
    public class Localize
    {
        private static CultureInfo _cultureInfo;

        static Localize()
        {
            UpdateCultureInfo();
        }

        private static void UpdateCultureInfo()
        {
            if (_cultureInfo == null)
            {
                try
                {
                    // Any exception from getting or calling the service falls back to en-US.
                    _cultureInfo = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                }
                catch (System.Exception ex)
                {
                    _cultureInfo = new CultureInfo("en-US");
                }
            }
        }

        public static string GetString(string key)
        {
            var resourceManager = new ResourceManager("LocalizationPortableLib.Properties.AppResources", typeof(Localize).GetTypeInfo().Assembly);

            // The null-conditional skips this check when the service lookup yields null.
            if(DependencyService.Get<ILocalize>()?.ShouldCheckLanguageChanged() == true)
            {
                var newCulture = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();

                if(newCulture != null && _cultureInfo != null)
                {
                    // Only the language part is compared, so moving from en-US to en-GB keeps the
                    // cached culture.
                    if(newCulture.TwoLetterISOLanguageName != _cultureInfo.TwoLetterISOLanguageName)
                    {
                        _cultureInfo = newCulture;
                    }
                }
            }

            // The cached culture can be null if the service returned null, hence this fallback.
            return resourceManager.GetString(key, _cultureInfo ?? new CultureInfo("en-US"));
        }
    }
}
