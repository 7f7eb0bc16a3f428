using System.Runtime.CompilerServices;
using Realms;
using quaveTix.Core;
using quaveTix.Manager.Api;
using quaveTix.Manager.Core.JsonBodies;
using quaveTix.Manager.DebugManager;
using quaveTix.Manager.Settings;
using quaveTix.Manager.Translation;
using quaveTix.Map;
using quaveTix.UI.Helper;
using quaveTix.UI.Main.ListSelect;
using Sentry;
using Xamarin.Forms;
using Formatting = Newtonsoft.Json.Formatting;
using quaveTix.UI.Main.Offlien;
using quaveTix.Manager.data.push;
using Debug = System.Diagnostics.Debug;

namespace quaveTix.Core
{
    /// <summary>
    /// Holds no state or behaviour; constructing it has no effect.
    /// </summary>
    public class MdmConfigManager
    {
        public MdmConfigManager()
        {
        }
    }
}
