/*
 * Builds one HTML page that lists the bundled libraries with their licence names, followed by the
 * full text of the two licences used. The library list and the licence texts are fixed data.
 * InitContent joins them into one string and assigns it to HtmlContent, whose setter raises the
 * change notification that a bound view reacts to. Every piece of text goes through Encode before
 * it is appended, so quotes, ampersands and angle brackets in names or licence texts show as
 * literal characters, not markup. HtmlContent stays null until InitContent is called.
 */
using System.Collections.Generic;
using System.Net;
using System.Text;
using LocalizationPortableLib;

namespace quaveTix.UI
{
    /// <summary>
    /// Licence page: the third-party libraries the app is built with and their licences, as HTML.
    /// </summary>
    public class LicenseViewModel : BaseViewModel
    {
        /// <summary>
        /// These two names fill the licence column of the table and also head the full texts below
        /// it. A library entry whose value matches neither name would get no licence text on the
        /// page.
        /// </summary>
        private const string MIT = "MIT License";
        private const string APACHE_2 = "Apache License 2.0";

        /// <summary>
        /// The \n\n breaks between paragraphs show on the page because the style rule
        /// p{white-space:pre-wrap;} keeps newlines inside paragraphs. Without that rule the
        /// paragraphs would run together into one block.
        /// </summary>
        private const string MIT_TEXT =
            "Permission is hereby granted, free of charge, to any person obtaining a copy of this software and associated " +
            "documentation files (the \"Software\"), to deal in the Software without restriction, including without limitation " +
            "the rights to use, copy, modify, merge, publish, distribute, sublicense, and/or sell copies of the Software, and to " +
            "permit persons to whom the Software is furnished to do so, subject to the following conditions:\n\n" +
            "The above copyright notice and this permission notice shall be included in all copies or substantial portions of " +
            "the Software.\n\n" +
            "THE SOFTWARE IS PROVIDED \"AS IS\", WITHOUT WARRANTY OF ANY KIND, EXPRESS OR IMPLIED, INCLUDING BUT NOT LIMITED TO " +
            "THE WARRANTIES OF MERCHANTABILITY, FITNESS FOR A PARTICULAR PURPOSE AND NONINFRINGEMENT. IN NO EVENT SHALL THE " +
            "AUTHORS OR COPYRIGHT HOLDERS BE LIABLE FOR ANY CLAIM, DAMAGES OR OTHER LIABILITY, WHETHER IN AN ACTION OF CONTRACT, " +
            "TORT OR OTHERWISE, ARISING FROM, OUT OF OR IN CONNECTION WITH THE SOFTWARE OR THE USE OR OTHER DEALINGS IN THE " +
            "SOFTWARE.";

        /// <summary>
        /// Shown after the MIT text and encoded the same way, so its embedded quotes appear
        /// literally.
        /// </summary>
        private const string APACHE_2_TEXT =
            "Licensed under the Apache License, Version 2.0 (the \"License\"); you may not use this file except in compliance " +
            "with the License. You may obtain a copy of the License at http://www.apache.org/licenses/LICENSE-2.0\n\n" +
            "Unless required by applicable law or agreed to in writing, software distributed under the License is distributed " +
            "on an \"AS IS\" BASIS, WITHOUT WARRANTIES OR CONDITIONS OF ANY KIND, either express or implied. See the License " +
            "for the specific language governing permissions and limitations under the License.";

        /// <summary>
        /// Library name and licence of every package the app and its Android host are built with.
        /// </summary>
        private static readonly List<KeyValuePair<string, string>> Libraries = new List<KeyValuePair<string, string>>
        {
            new KeyValuePair<string, string>("Xamarin.Forms", MIT),
            new KeyValuePair<string, string>("Xamarin.Essentials", MIT),
            new KeyValuePair<string, string>("Xamarin.CommunityToolkit", MIT),
            new KeyValuePair<string, string>("Xamarin.Forms.DebugRainbows", MIT),
            new KeyValuePair<string, string>("Newtonsoft.Json", MIT),
            new KeyValuePair<string, string>("RestSharp", APACHE_2),
            new KeyValuePair<string, string>("Realm", APACHE_2),
            new KeyValuePair<string, string>("Sentry", MIT),
            new KeyValuePair<string, string>("Microsoft App Center", MIT),
            new KeyValuePair<string, string>("SkiaSharp", MIT),
            new KeyValuePair<string, string>("ZXing.Net", APACHE_2),
            new KeyValuePair<string, string>("ZXing.Net.Mobile", APACHE_2),
            new KeyValuePair<string, string>("Lottie for Xamarin", APACHE_2),
            new KeyValuePair<string, string>("SegmentedControl.FormsPlugin", MIT),
            new KeyValuePair<string, string>("Xam.Plugin.Version", MIT),
            new KeyValuePair<string, string>("Plugin.CurrentActivity", MIT),
            new KeyValuePair<string, string>("AndroidX", APACHE_2),
            new KeyValuePair<string, string>("Firebase Cloud Messaging", APACHE_2),
            new KeyValuePair<string, string>("Android Beacon Library (AltBeacon)", APACHE_2),
            new KeyValuePair<string, string>("NotificationBadge", APACHE_2),
        };

        /// <summary>
        /// Null until InitContent runs, so a view bound to HtmlContent shows nothing before that.
        /// </summary>
        private string _htmlContent;

        /// <summary>
        /// The setter does not compare with the old value, so every InitContent call raises a
        /// change notification even when the text is the same.
        /// </summary>
        public string HtmlContent
        {
            get => _htmlContent;
            set
            {
                _htmlContent = value;
                RaisePropertyChanged(nameof(HtmlContent));
            }
        }

        /// <summary>
        /// Builds the page: one line per library, then the text of each licence.
        /// </summary>
        public void InitContent()
        {
            // The whole page goes into one StringBuilder buffer, so each Append call does not
            // create a new intermediate string.
            var html = new StringBuilder();
            html.Append("<!DOCTYPE html><html><head><meta charset=\"utf-8\"/>");
            // The viewport meta tag makes the web view lay out at device width instead of a
            // desktop width, so the 14px body font is readable without zooming.
            html.Append("<meta name=\"viewport\" content=\"width=device-width, initial-scale=1\"/>");
            html.Append("<style>body{font-family:sans-serif;font-size:14px;margin:16px;}");
            // The td padding leaves 8px between a library name and its licence. vertical-align:top
            // keeps a wrapped long name level with its licence cell.
            html.Append("td{padding:4px 8px 4px 0;vertical-align:top;}p{white-space:pre-wrap;}</style></head><body>");

            // The localized title is encoded too, because a translated string could contain an
            // ampersand or an angle bracket.
            html.Append("<h2>").Append(Encode(Localize.GetString("license_title"))).Append("</h2>");
            html.Append("<table>");
            // Rows follow the declared order of Libraries, so the 20 entries give 20 rows in that
            // order.
            foreach (var library in Libraries)
            {
                html.Append("<tr><td>").Append(Encode(library.Key)).Append("</td><td>")
                    .Append(Encode(library.Value)).Append("</td></tr>");
            }
            html.Append("</table>");

            // Both licence texts are always appended, whichever licences the table rows actually
            // use.
            html.Append("<h3>").Append(Encode(MIT)).Append("</h3>");
            html.Append("<p>").Append(Encode(MIT_TEXT)).Append("</p>");
            html.Append("<h3>").Append(Encode(APACHE_2)).Append("</h3>");
            html.Append("<p>").Append(Encode(APACHE_2_TEXT)).Append("</p>");

            html.Append("</body></html>");

            // The assignment goes through the property, not the field, because only the setter
            // raises the change notification.
            HtmlContent = html.ToString();
        }

        /// <summary>
        /// Null is mapped to an empty string first, so HtmlEncode is never passed null. A missing
        /// localized title then gives an empty heading. Example: "a &lt; b &amp; c" becomes "a
        /// &amp;lt; b &amp;amp; c".
        /// </summary>
        private static string Encode(string text)
        {
            return WebUtility.HtmlEncode(text ?? string.Empty);
        }
    }
}
