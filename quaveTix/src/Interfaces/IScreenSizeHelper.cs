namespace quaveTix.Interfaces
{
    /// <summary>
    /// Interface IScreenSizeHelper.
    /// </summary>
    public interface IScreenSizeHelper
    {
        /// <summary>
        /// Gets the display width px.
        /// </summary>
        /// <returns>The display width px.</returns>
        int GetDisplayWidthPx();

        /// <summary>
        /// Gets the display height px.
        /// </summary>
        /// <returns>The display height px.</returns>
        int GetDisplayHeightPx();

        /// <summary>
        /// Gets the display width dp.
        /// </summary>
        /// <returns>The display width dp.</returns>
        int GetDisplayWidthDp();

        /// <summary>
        /// Gets the display height dp.
        /// </summary>
        /// <returns>The display height dp.</returns>
        int GetDisplayHeightDp();
    }
}
