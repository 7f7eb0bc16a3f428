// Stand-in for the Android platform's navigation: the modal pages of the app. As on Android, a
// new main page replaces the pages shown above the old one.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace quaveTix.AndroidHost
{
    public class HostNavigation : INavigation
    {
        private readonly List<Page> _modals = new List<Page>();

        public IReadOnlyList<Page> ModalStack => _modals.ToList();

        // Page stacks belong to the NavigationPages; the platform level has none.
        public IReadOnlyList<Page> NavigationStack => new List<Page>();

        /// <summary>
        /// Becomes the navigation under the app's NavigationProxy, as the Android platform does.
        /// </summary>
        public static void Attach(Application app)
        {
            var navigation = new HostNavigation();
            var proxy = typeof(Application).GetProperty("NavigationProxy", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .GetValue(app);
            proxy.GetType().GetProperty("Inner", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .SetValue(proxy, navigation);
            app.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    navigation._modals.Clear();
            };
        }

        public Task PushModalAsync(Page page) => PushModalAsync(page, true);

        /// <summary>
        /// The animated flag is ignored and the page is only added to the list, so the task
        /// completes at once; the Android platform builds and shows the page, animating it when
        /// asked, before its task completes.
        /// </summary>
        public Task PushModalAsync(Page page, bool animated)
        {
            _modals.Add(page);
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);

        public Task<Page> PopModalAsync(bool animated)
        {
            var page = _modals.LastOrDefault();
            if (page != null)
                _modals.RemoveAt(_modals.Count - 1);
            return Task.FromResult(page);
        }

        public void InsertPageBefore(Page page, Page before) => throw new System.InvalidOperationException("use a NavigationPage");
        public Task<Page> PopAsync() => throw new System.InvalidOperationException("use a NavigationPage");
        public Task<Page> PopAsync(bool animated) => throw new System.InvalidOperationException("use a NavigationPage");
        public Task PopToRootAsync() => throw new System.InvalidOperationException("use a NavigationPage");
        public Task PopToRootAsync(bool animated) => throw new System.InvalidOperationException("use a NavigationPage");
        public Task PushAsync(Page page) => throw new System.InvalidOperationException("use a NavigationPage");
        public Task PushAsync(Page page, bool animated) => throw new System.InvalidOperationException("use a NavigationPage");
        public void RemovePage(Page page) => throw new System.InvalidOperationException("use a NavigationPage");
    }
}
