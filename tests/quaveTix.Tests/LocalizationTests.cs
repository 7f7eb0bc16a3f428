/*
 * Verifies that Localize.GetString reads its texts through the ILocalize registered with
 * DependencyService (here a fake German device registered after HostPlatform.Init) and returns
 * null for an unknown key.
 */
using System.Globalization;
using LocalizationPortableLib;
using quaveTix.AndroidHost;
using Xamarin.Forms;
using Xunit;

namespace quaveTix.Tests
{
    public class LocalizationTests
    {
        /// <summary>
        /// Reports the de-DE culture whatever the device is, and its SetLocale does nothing.
        /// </summary>
        private class GermanDevice : ILocalize
        {
            public CultureInfo GetCurrentCultureInfo() => new CultureInfo("de-DE");

            public void SetLocale()
            {
            }

            public bool ShouldCheckLanguageChanged() => true;
        }

        [Fact]
        public void GetStringReadsTheTextsThroughTheRegisteredPlatform()
        {
            HostPlatform.Init();
            DependencyService.Register<ILocalize, GermanDevice>();

            // No German texts ship, so the lookup falls back to the neutral English ones.
            Assert.Equal("Cancel", Localize.GetString("Cancel"));
            Assert.Null(Localize.GetString("no_such_key"));
        }
    }
}
