namespace quaveTix.Core
{
    /// <summary>
    /// Interface IStatusBarHelper to show/hide the status bar (on iphone x/in full screen mode)
    /// </summary>
    public interface IStatusBarHelper
    {
        /// <summary>
        /// Sets the visibility of the status bar.
        /// </summary>
        /// <param name="visible">Flag visible/not visible.</param>
        void SetStatusBarVisibility(bool visible);
    }
}
