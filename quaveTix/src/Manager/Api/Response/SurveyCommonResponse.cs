/*
 * Declares an empty abstract class that has no members or logic.
 */
using Newtonsoft.Json;

namespace quaveTix.Manager.Api.Response
{
    public abstract class SurveyCommonResponse
    {
    }
}
