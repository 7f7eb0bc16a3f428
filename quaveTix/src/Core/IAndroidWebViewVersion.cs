namespace quaveTix.Core
{
    /// <summary>
    /// Interface IAndroidWebViewVersion for checking the system webview version.
    /// </summary>
    public interface IAndroidWebViewVersion
    {
        /// <summary>
        /// Checks the latest system web view.
        /// </summary>
        /// <returns><c>true</c>, if latest system web view was checked, <c>false</c> otherwise.</returns>
        bool CheckLatestSystemWebView();
    }
}
