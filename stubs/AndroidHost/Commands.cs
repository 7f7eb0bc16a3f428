// Stand-in for the user's touches on Android: the typed commands of the console host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace quaveTix.AndroidHost
{
    /// <summary>
    /// An open alert, action sheet or prompt; it stays until a button is answered.
    /// </summary>
    public class Dialog
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public List<string> Buttons { get; set; } = new List<string>();
        public Action<string> OnAnswer { get; set; }
        public string Input { get; set; }
    }

    public static class Dialogs
    {
        private static readonly List<Dialog> _open = new List<Dialog>();

        public static IReadOnlyList<Dialog> Open
        {
            get { lock (_open) return _open.ToList(); }
        }

        public static void Show(Dialog dialog)
        {
            lock (_open) _open.Add(dialog);
        }

        public static void Close(Dialog dialog)
        {
            lock (_open) _open.Remove(dialog);
        }

        public static bool Answer(string button)
        {
            Dialog dialog;
            lock (_open) dialog = _open.LastOrDefault();
            if (dialog == null)
                return false;
            var chosen = dialog.Buttons.FirstOrDefault(b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase));
            if (chosen == null && int.TryParse(button, out var index) && index >= 0 && index < dialog.Buttons.Count)
                chosen = dialog.Buttons[index];
            if (chosen == null && dialog.Buttons.Count > 0)
                return false;
            Close(dialog);
            dialog.OnAnswer?.Invoke(chosen ?? button);
            return true;
        }

        /// <summary>
        /// Page.DisplayAlert, DisplayActionSheet and DisplayPromptAsync, as the Android platform
        /// receives them.
        /// </summary>
        public static void SubscribePageDialogs()
        {
            var sender = new object();
            MessagingCenter.Subscribe<Page, AlertArguments>(sender, Page.AlertSignalName, (page, args) =>
                Show(new Dialog
                {
                    Title = args.Title,
                    Message = args.Message,
                    Buttons = new[] { args.Accept, args.Cancel }.Where(b => b != null).ToList(),
                    OnAnswer = b => args.SetResult(b == args.Accept)
                }));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(sender, Page.ActionSheetSignalName, (page, args) =>
                Show(new Dialog
                {
                    Title = args.Title,
                    Buttons = (args.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { args.Destruction, args.Cancel }).Where(b => b != null).ToList(),
                    OnAnswer = b => args.SetResult(b)
                }));
            MessagingCenter.Subscribe<Page, PromptArguments>(sender, Page.PromptSignalName, (page, args) =>
                Show(new Dialog
                {
                    Title = args.Title,
                    Message = args.Message,
                    Buttons = new List<string>(),
                    OnAnswer = text => args.SetResult(text)
                }));
        }

        public static string Render()
        {
            var dialog = Open.LastOrDefault();
            if (dialog == null)
                return "";
            return "+-- " + dialog.Title + "\n| " + dialog.Message + "\n| " +
                   (dialog.Buttons.Count == 0 ? "(answer <text>)" : string.Join("  ", dialog.Buttons.Select(b => "[" + b + "]"))) + "\n+--\n";
        }
    }

    public static class Commands
    {
        /// <summary>
        /// Appearing and disappearing, which the Android platform sends when the visible page
        /// changes.
        /// </summary>
        private static List<Page> _shown = new List<Page>();

        /// <summary>
        /// The pages on screen, from the root to the page the user sees.
        /// </summary>
        private static List<Page> Visible()
        {
            var app = Application.Current;
            var pages = new List<Page>();
            var page = app?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? app?.MainPage;
            while (page != null)
            {
                pages.Add(page);
                switch (page)
                {
                    case NavigationPage navigation:
                        page = navigation.CurrentPage;
                        break;
                    case FlyoutPage flyout:
                        // An open flyout covers the detail page, which stays appeared.
                        if (flyout.IsPresented)
                            pages.Add(flyout.Flyout);
                        page = flyout.Detail;
                        break;
                    case TabbedPage tabbed:
                        page = tabbed.CurrentPage;
                        break;
                    default:
                        page = null;
                        break;
                }
            }
            return pages;
        }

        private static readonly System.Reflection.PropertyInfo PlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled",
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);

        public static void UpdateLifecycle()
        {
            var visible = Visible();
            var gone = _shown.Where(p => !visible.Contains(p)).Reverse().ToList();
            var added = visible.Where(p => !_shown.Contains(p)).ToList();
            _shown = visible;
            foreach (var page in gone)
                page.SendDisappearing();
            foreach (var page in added)
            {
                // As a renderer does: page dialogs asked for before (Page.DisplayAlert) are shown now ...
                PlatformEnabled?.SetValue(page, true);
                page.SendAppearing();
                // ... and lays out a page that builds its content on its first size (OnSizeAllocated).
                if (page is ContentPage { Content: null })
                    page.Layout(new Rectangle(Point.Zero, Device.Info.ScaledScreenSize));
            }
        }

        public static async Task<string> Run(string line)
        {
            var parts = (line ?? "").Trim().Split(new[] { ' ' }, 2);
            var command = parts[0].ToLowerInvariant();
            var argument = parts.Length > 1 ? parts[1].Trim() : "";
            var page = Screen.CurrentPage;
            switch (command)
            {
                case "":
                case "show":
                    return null;
                case "tap":
                    return Tap(page, argument);
                case "type":
                    var split = argument.Split(new[] { ' ' }, 2);
                    return Type(page, split[0], split.Length > 1 ? split[1] : "");
                case "answer":
                    return Dialogs.Answer(argument) ? null : "no such button";
                case "input":
                    var open = Dialogs.Open.LastOrDefault();
                    if (open == null)
                        return "no dialog";
                    open.Input = argument;
                    return null;
                case "back":
                    if (page != null && !page.SendBackButtonPressed())
                        await Back(page);
                    return null;
                case "web":
                    return await Web(page, argument);
                case "wait":
                    await Task.Delay(TimeSpan.FromSeconds(double.TryParse(argument, out var seconds) ? seconds : 1));
                    return null;
                case "sleep":
                    Application.Current?.SendSleep();
                    return null;
                case "resume":
                    Application.Current?.SendResume();
                    return null;
                default:
                    return "unknown command: " + command;
            }
        }

        /// <summary>
        /// The events the page in the app's HybridWebViewV2 sends, handed to its JavaScript bridge
        /// as the Android renderer does: "load" fetches the page and passes its sam object
        /// (script#sam-object) on; "update &lt;json&gt;", "finish [no]" (the page posts the end
        /// of the execution to its server, then the last dialog is confirmed), "noanswer",
        /// "notime", "canceled", "next", "back", "cancel".
        /// </summary>
        private static async Task<string> Web(Page page, string argument)
        {
            var web = page == null ? null : Descendants(page).OfType<quaveTix.UI.Views.CustomViews.HybridWebView.HybridWebViewV2>().FirstOrDefault();
            if (web == null)
                return "no web view";
            var parts = argument.Split(new[] { ' ' }, 2);
            var value = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0].ToLowerInvariant())
            {
                case "load":
                    using (var client = new System.Net.Http.HttpClient())
                    {
                        var html = await client.GetStringAsync(web.Uri);
                        var match = System.Text.RegularExpressions.Regex.Match(html, "<script[^>]*id=\"sam-object\"[^>]*>(.*?)</script>", System.Text.RegularExpressions.RegexOptions.Singleline);
                        web.SetInitialLoadingView(false);
                        if (match.Success)
                            web.ReceivedJsonObjectUpdate(match.Groups[1].Value);
                    }
                    return null;
                case "update":
                    web.ReceivedJsonObjectUpdate(value);
                    return null;
                case "finish":
                    using (var client = new System.Net.Http.HttpClient())
                    {
                        var finish = System.Text.RegularExpressions.Regex.Replace(web.Uri, "/view/[^/]+/", "/view/finish/");
                        (await client.PostAsync(finish, null)).EnsureSuccessStatusCode();
                    }
                    web.ReceivedLastDialogConfirmedEvent(value != "no");
                    return null;
                case "noanswer":
                    web.ReceivedNoAnswerSelectedEvent();
                    return null;
                case "notime":
                    web.ReceivedNoTimeLeft();
                    return null;
                case "canceled":
                    web.ReceivedCanceledJsEvent();
                    return null;
                case "next":
                    web.PerformNextClick();
                    return null;
                case "back":
                    web.PerformBackClick();
                    return null;
                case "cancel":
                    web.PerformCancelClick();
                    return null;
                default:
                    return "unknown web event: " + parts[0];
            }
        }

        private static IEnumerable<Element> Descendants(Element element) =>
            Screen.Children(element).SelectMany(child => new[] { child }.Concat(Descendants(child)));

        private static async Task Back(Page page)
        {
            var navigation = page.Navigation;
            if (navigation.NavigationStack.Count > 1)
                await navigation.PopAsync();
            else if (navigation.ModalStack.Count > 0)
                await navigation.PopModalAsync();
        }

        private static string Tap(Page page, string key)
        {
            if (page == null)
                return "no page";
            var toolbarItem = page.ToolbarItems.FirstOrDefault(t => string.Equals(t.Text, key, StringComparison.OrdinalIgnoreCase) ||
                                                                     string.Equals(t.AutomationId, key, StringComparison.OrdinalIgnoreCase));
            if (toolbarItem != null)
            {
                ((IMenuItemController)toolbarItem).Activate();
                return null;
            }
            if (int.TryParse(key, out var row))
                return TapRow(page, row);
            var element = Screen.All(page).FirstOrDefault(e => Screen.Matches(e, key));
            if (element == null && key == "menu" && Application.Current?.MainPage is FlyoutPage flyout)
            {
                // The navigation bar's menu button.
                flyout.IsPresented = !flyout.IsPresented;
                return null;
            }
            if (element == null)
            {
                // A list row, by one of its texts.
                var list = Screen.All(page).FirstOrDefault(e => e is ListView || e is ItemsView);
                var rows = list == null ? new List<string>() : Screen.Rows(list).ToList();
                var index = rows.FindIndex(r => r != null && r.Split(new[] { " | " }, StringSplitOptions.None)
                    .Any(t => string.Equals(t.Trim(), key, StringComparison.OrdinalIgnoreCase)));
                return index >= 0 ? TapRow(page, index) : "nothing to tap: " + key;
            }
            return TapElement(element) ? null : "not tappable: " + key;
        }

        public static bool TapElement(Element element)
        {
            for (var current = element; current != null; current = current.Parent)
            {
                switch (current)
                {
                    case Button button:
                        button.SendClicked();
                        return true;
                    case Switch toggle:
                        toggle.IsToggled = !toggle.IsToggled;
                        return true;
                    case CheckBox check:
                        check.IsChecked = !check.IsChecked;
                        return true;
                    case View view:
                        var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                        if (tap != null)
                        {
                            tap.SendTapped(view);
                            return true;
                        }
                        break;
                }
                if (current is Page)
                    break;
            }
            return false;
        }

        private static string TapRow(Page page, int index)
        {
            var list = Screen.All(page).FirstOrDefault(e => e is ListView || e is ItemsView);
            if (list == null)
                return "no list";
            var rows = Screen.RowViews(list).ToList();
            if (index < 0 || index >= rows.Count)
                return "no row " + index;
            var (item, content) = rows[index];
            switch (list)
            {
                case ListView listView:
                    listView.NotifyRowTapped(index, content as Cell);
                    return null;
                case SelectableItemsView selectable when selectable.SelectionMode != SelectionMode.None:
                    // A tap on the row's own gesture comes first, as on a device; else it selects.
                    if (content is View rowView && rowView.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                        return TapElement(rowView) ? null : "row not tappable";
                    selectable.SelectedItem = item;
                    return null;
                default:
                    var view = content is ViewCell cell ? cell.View : content;
                    return view != null && Screen.All(view).Any(TapElement) ? null : "row not tappable";
            }
        }

        private static string Type(Page page, string key, string text)
        {
            var element = Screen.All(page).FirstOrDefault(e => (e is InputView || e is SearchBar) && Screen.Matches(e, key));
            switch (element)
            {
                case Entry entry:
                    entry.Text = text;
                    entry.SendCompleted();
                    return null;
                case Editor editor:
                    editor.Text = text;
                    editor.SendCompleted();
                    return null;
                case SearchBar search:
                    search.Text = text;
                    search.OnSearchButtonPressed();
                    return null;
                default:
                    return "no field: " + key;
            }
        }
    }
}
