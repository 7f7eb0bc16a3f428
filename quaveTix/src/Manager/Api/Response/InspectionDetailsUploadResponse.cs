/*
 * Declares an empty abstract class that has no members or logic.
 */
using Newtonsoft.Json;
using Realms;
using quaveTix.Core;
using quaveTix.Manager.Api;
using quaveTix.UI.Helper;

namespace quaveTix.Manager.Api.Response
{
    public abstract class InspectionDetailsUploadResponse
    {
    }
}
