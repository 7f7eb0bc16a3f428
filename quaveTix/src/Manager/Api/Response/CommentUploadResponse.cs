/*
 * Declares an empty abstract class that has no members or logic.
 */
using Newtonsoft.Json;
using Realms;
using quaveTix.Core;
using quaveTix.Models;

namespace quaveTix.Manager.Api.Response
{
    public abstract class CommentUploadResponse
    {
    }
}
