/*
 * Declares an empty abstract class with no fields, methods or behavior.
 */
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Manager.Api.Response
{
    public abstract class DefaultUploadResponse
    {
    }
}
