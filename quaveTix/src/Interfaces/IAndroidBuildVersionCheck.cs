namespace quaveTix.Interfaces
{
    /// <summary>
    /// Interface IAndroidBuildVersionCheck.
    /// </summary>
    public interface IAndroidBuildVersionCheck
    {
        /// <summary>
        /// Determines whether is greater android lollipop.
        /// </summary>
        /// <returns><c>true</c> if is greater android lollipop; otherwise, <c>false</c>.</returns>
        bool IsGreaterAndroidLollipop();

        /// <summary>
        /// Determines whether is lower android lollipop.
        /// </summary>
        /// <returns><c>true</c> if is lower android lollipop; otherwise, <c>false</c>.</returns>
        bool IsLowerAndroidLollipop();
    }
}
