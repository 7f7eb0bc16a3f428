namespace quaveTix.Manager.Api.Request
{
    /// <summary>
    /// Enum for the different realm requests.
    /// </summary>
    public enum RequestType
    {
        /// <summary>
        /// Values follow declaration order, so reordering changes their underlying integers.
        /// </summary>
        UserRightRequest,
        Authenticate,
        Default,
        File
    }
}
