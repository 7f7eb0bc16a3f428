/*
 * Creates request objects by type. Each call returns a fresh instance of the SamRequest subclass
 * that matches the given RequestType, and calling with no argument yields a plain Request.
 */
namespace quaveTix.Manager.Api.Request
{
    public static class RequestFactory
    {
        public static SamRequest Create(RequestType type = RequestType.Default)
        {
            switch (type)
            {
                case RequestType.Default:
                    return new Request();
                case RequestType.UserRightRequest:
                    return new UserRightsRequest();
                case RequestType.Authenticate:
                    return new AuthenticateRequest();
                case RequestType.File:
                    return new FileRequest();
                // Enum values without their own case fall back to a plain Request instead of
                // throwing.
                default:
                    return new Request();
            }
        }
    }
}
