using Newtonsoft.Json;
using LocalizationPortable;
using Realms;
using quaveTix.Core;
using quaveTix.Core.Messages;
using quaveTix.Manager.Api;
using quaveTix.Manager.Authentication;
using quaveTix.Manager.Communication;
using quaveTix.Models.IncidentManagement;
using static quaveTix.Manager.Authentication.LoginManager;

namespace quaveTix.Manager.Api.Response
{
    /// <summary>
    /// Has no members.
    /// </summary>
    public abstract class QuickEntryUploadResponse
    {
    }
}
