/*
 * Builds the fixed list of five flyout menu entries once, in the constructor. Each entry pairs a
 * localized name, an icon name and the page type to open. The queue entry also carries the number
 * of queue items not yet uploaded, counted at construction time.
 */
using System.Collections.ObjectModel;
using System.Linq;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Manager.data;
using quaveTix.Models.Labels;
using quaveTix.UI.Views.Login;
using quaveTix.UI.Views.Menu.aboutPage;

namespace quaveTix.UI.ViewModel
{
    /// <summary>
    /// Entries of the main (flyout) menu; the login page entry stands for the logout.
    /// </summary>
    public class MenuItemsViewModel : BaseViewModel
    {
        /// <summary>
        /// Get-only, so the collection instance never changes, although its contents can still be
        /// edited through it.
        /// </summary>
        public ObservableCollection<Menu> MenuItems { get; }

        public MenuItemsViewModel()
        {
            // The order of the initializer is the order in which the entries appear in the menu.
            MenuItems = new ObservableCollection<Menu>
            {
                new Menu
                {
                    // Names are resolved once at construction, so later language changes do not
                    // reach this instance.
                    Name = Localize.GetString("menu_dashboard"),
                    ImageName = "glyphicons_020_home",
                    Page = typeof(ModulePage)
                },
                // Name is set before the count, because only the queue entry may show a counter.
                new Menu
                {
                    Name = Localize.GetString("menu_queue"),
                    ImageName = "glyphicons_080_retweet",
                    Page = typeof(QueueItemListPage),
                    QueuedItemsCount = QueueManager.GetNotUploadedQueueItems().Count()
                },
                new Menu
                {
                    Name = Localize.GetString("menu_settings"),
                    ImageName = "glyphicons_280_settings",
                    Page = typeof(Settings)
                },
                new Menu
                {
                    Name = Localize.GetString("about_page_title"),
                    ImageName = "glyphicons_196_circle_info",
                    Page = typeof(AboutPage)
                },
                new Menu
                {
                    Name = LabelManager.Instance.GetLabel<RCommonLabels>("UserLogout"),
                    ImageName = "glyphicons_387_log_out",
                    Page = typeof(LoginPage)
                },
            };
        }
    }
}
