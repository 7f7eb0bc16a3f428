using Newtonsoft.Json;
using Realms;
using quaveTix.Core;
using quaveTix.Core.Messages;
using quaveTix.Manager.Api;
using quaveTix.Manager.Authentication;
using quaveTix.Manager.Communication;

namespace quaveTix.Manager.Api.Response
{
    /// <summary>
    /// Has no members.
    /// </summary>
    public abstract class InspectionChecklistUploadResponse
    {
    }
}
