namespace quaveTix.Core
{
    /// <summary>
    /// Interface ITabbarListener.
    /// </summary>
    public interface ITabbarListener
    {
        /// <summary>
        /// Lefts the tab clicked.
        /// </summary>
        void LeftTabClicked();

        /// <summary>
        /// Centers the tab clicked.
        /// </summary>
        void CenterTabClicked();

        /// <summary>
        /// Rights the tab clicked.
        /// </summary>
        void RightTabClicked();
    }
}
