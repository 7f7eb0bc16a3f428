namespace quaveTix.Core
{
    /// <summary>
    /// Interface IChecklistBridge for a custom searchbar in the checklist ui.
    /// </summary>
    public interface IChecklistBridge
    {
        /// <summary>
        /// Called, when on search bar clicked.
        /// </summary>
        void OnSearchClicked();

        /// <summary>
        /// Sets the visiblity of the searchbar.
        /// </summary>
        void HideSearchBar();
    }
}
