namespace quaveTix.Core
{
    /// <summary>
    /// Interface IDeviceOrientation for setting the orientation programmatically.
    /// </summary>
    public interface IDeviceOrientation
    {
        /// <summary>
        /// Sets the landscape.
        /// </summary>
        void SetLandscape();

        /// <summary>
        /// Sets the portrait.
        /// </summary>
        void SetPortrait();

        /// <summary>
        /// Sets to default.
        /// </summary>
        void SetDefault();
    }
}
