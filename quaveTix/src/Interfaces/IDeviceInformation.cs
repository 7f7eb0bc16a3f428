namespace quaveTix.Interfaces
{
    /// <summary>
    /// Interface IDeviceInformation.
    /// </summary>
    public interface IDeviceInformation
    {
        /// <summary>
        /// Gets the sam build no.
        /// </summary>
        /// <returns>The sam build no.</returns>
        string GetSamBuildNo();

        /// <summary>
        /// Gets the API level.
        /// </summary>
        /// <returns>The API level.</returns>
        string GetApiLevel();

        /// <summary>
        /// Gets the name of the API.
        /// </summary>
        /// <returns>The API name.</returns>
        string GetApiName();

        /// <summary>
        /// Gets the build manufacturer.
        /// </summary>
        /// <returns>The build manufacturer.</returns>
        string GetBuildManufacturer();

        /// <summary>
        /// Gets the name of the device model.
        /// </summary>
        /// <returns>The device model name.</returns>
        string GetDeviceModelName();

        /// <summary>
        /// Gets the name of the device model full.
        /// </summary>
        /// <returns>The device model full name.</returns>
        string GetDeviceModelFullName();

        /// <summary>
        /// Gets the device model code.
        /// </summary>
        /// <returns>The device model code.</returns>
        string GetDeviceModelCode();

        /// <summary>
        /// Determines whether is iphone x.
        /// </summary>
        /// <returns><c>true</c> if is iphone x; otherwise, <c>false</c>.</returns>
        bool IsIphoneX();

        /// <summary>
        /// Determines whether is a tablet.
        /// </summary>
        /// <returns><c>true</c> if is tablet; otherwise, <c>false</c>.</returns>
        bool IsTablet();

        /// <summary>
        /// Determines whether is notch.
        /// </summary>
        /// <returns><c>true</c> if has notch; otherwise, <c>false</c>.</returns>
        bool HasNotch();
    }
}
