/*
 * Declares an empty class whose only member is a parameterless constructor, so an instance carries
 * no state and construction does nothing.
 */
using System.Runtime.CompilerServices;
using Realms;
using quaveTix.Core;
using quaveTix.Manager.Api;
using quaveTix.UI.Helper;
using Sentry;
using Xamarin.Forms;
using Formatting = Newtonsoft.Json.Formatting;
using quaveTix.Manager.data.push;
using Debug = System.Diagnostics.Debug;

namespace quaveTix.Core
{
    public class MdmConfigManager
    {
        public MdmConfigManager()
        {
        }
    }
}
