/*
 * Contract for getting the current culture, applying a locale, and signalling language-change
 * checks.
 */
using System.Globalization;

namespace LocalizationPortableLib
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
        void SetLocale();
        bool ShouldCheckLanguageChanged();
    }
}
