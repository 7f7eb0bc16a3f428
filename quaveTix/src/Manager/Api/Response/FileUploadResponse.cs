/*
 * Declares an empty abstract class; it holds no members at all.
 */
using Newtonsoft.Json;
using Realms;
using quaveTix.Core;

namespace quaveTix.Manager.Api.Response
{
    public abstract class FileUploadResponse
    {
    }
}
