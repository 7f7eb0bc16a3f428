/*
 * Reads and sets the current thread's culture, which the app's formatting relies on. It also
 * reduces that culture to a supported request language code, falling back to "en".
 */
namespace quaveTix.Helper
{
    public static class Locale
    {
        public static System.Globalization.CultureInfo CurrentCulture
        {
            get => System.Threading.Thread.CurrentThread.CurrentCulture;
            // Setting changes only the calling thread's culture.
            set => System.Threading.Thread.CurrentThread.CurrentCulture = value;
        }

        /// Liefert den Sprachcode im Format 'en' oder 'de' oder 'es'
        public static string RequestLanguageCode()
        {
            return CurrentCulture.TwoLetterISOLanguageName switch
            {
                "de" => "de",
                "en" => "en",
                "es" => "es",
                _ => "en"
            };
        }
    }
}
