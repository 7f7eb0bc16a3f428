// Stand-in for the user's touches on Android: the typed commands of the console host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using quaveTix.Core;
using quaveTix.Manager.data.push;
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
        /// <summary>MessagingCenter holds its subscribers weakly, so this one is kept here.</summary>
        private static readonly object Subscriber = new object();

        public static void SubscribePageDialogs()
        {
            var sender = Subscriber;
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

        public static void UpdateLifecycle()
        {
            var visible = Visible();
            var gone = _shown.Where(p => !visible.Contains(p)).Reverse().ToList();
            var added = visible.Where(p => !_shown.Contains(p)).ToList();
            _shown = visible;
            foreach (var page in gone)
                page.SendDisappearing();
            foreach (var page in added)
                page.SendAppearing();
            // The renderer gives a page its size once it is shown (the pages act on OnSizeAllocated).
            foreach (var page in added.OfType<ContentPage>().Where(p => p.Width <= 0))
                page.Layout(new Rectangle(0, 0, 411, 731));
            // A page holds back its own DisplayAlert, DisplayActionSheet and DisplayPromptAsync
            // until a renderer enables it; there is none here (and an enabled page would be laid
            // out), so the visible pages are enabled for a moment, which sends what they hold.
            foreach (var page in visible)
            {
                ((IVisualElementController)page).IsPlatformEnabled = true;
                ((IVisualElementController)page).IsPlatformEnabled = false;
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
                    // A field name with spaces is written in quotes: type "User name" jdoe
                    var quoted = argument.StartsWith("\"") ? argument.IndexOf('"', 1) : -1;
                    var split = quoted > 0
                        ? new[] { argument.Substring(1, quoted - 1), argument.Substring(quoted + 1).TrimStart() }
                        : argument.Split(new[] { ' ' }, 2);
                    return Type(page, split[0], split.Length > 1 ? split[1] : "");
                case "enter":
                    // The keyboard's Enter (Done, Search) key in the field typed into last: the
                    // keyboard closes, which takes the focus from the field, and the field completes.
                    if (!(_typed is InputView typed) || page == null || !Screen.All(page).Contains(typed))
                        return "no field to enter";
                    ((IElementController)typed).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                    (typed as Entry)?.SendCompleted();
                    (typed as Editor)?.SendCompleted();
                    return null;
                case "answer":
                    if (!Dialogs.Open.Any())
                        return "no dialog";
                    return Dialogs.Answer(argument) ? null : "no such button";
                case "hold":
                    return Hold(page, argument);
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
                    // The voting page's events, else those of the HybridWebViewV2 pages.
                    var voted = VotingWeb(page, argument);
                    return voted == "no web view" ? await Web(page, argument) : voted;
                case "wait":
                    await Task.Delay(TimeSpan.FromSeconds(double.TryParse(argument, out var seconds) ? seconds : 1));
                    return null;
                case "sleep":
                    Application.Current?.SendSleep();
                    return null;
                case "resume":
                    Application.Current?.SendResume();
                    return null;
                case "scan":
                    var scanner = Visible().OfType<ZXing.Net.Mobile.Forms.ZXingScannerPage>().LastOrDefault();
                    if (scanner == null)
                        return "no scanner on screen";
                    return scanner.RaiseScanResult(argument) ? null : "scanner not scanning";
                case "file":
                    return HostFiles.Deliver(argument) ? null : "nothing waits for a file";
                case "beacon":
                    var values = argument.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (values.Length != 3 || !uint.TryParse(values[1], out var major) || !uint.TryParse(values[2], out var minor))
                        return "beacon <uuid> <major> <minor>";
                    HostBeaconLocator.Add(new SamBeacon { Uuid = values[0], Major = major, Minor = minor, Rssi = -60, Accuracy = 1, Proximity = "Near" });
                    return null;
                case "push":
                    return Push(argument);
                case "link":
                    if (!Uri.TryCreate(argument, UriKind.Absolute, out var uri))
                        return "link <uri>";
                    // The Android start hands on only a link of the logged-in user's system.
                    if (!quaveTix.Manager.ExternalAppStartManager.IsLinkValid(uri))
                        return "link refused: not a link of the logged-in user's system";
                    (Application.Current as SAM)?.HandleStartFromUri(uri);
                    return null;
                default:
                    return "unknown command: " + command;
            }
        }

        /// <summary>
        /// A push message arriving and its notification tapped, as FirebaseNotificationService and
        /// MainActivity hand it on: the data keys stored, then the app started with the message id.
        /// </summary>
        private static string Push(string json)
        {
            JObject data;
            try
            {
                data = JObject.Parse(json);
            }
            catch (Exception e)
            {
                return "push <json>: " + e.Message;
            }
            string Value(string key) => data.Value<string>(key) ?? string.Empty;
            var messageId = data.Value<string>("messageId") ?? Guid.NewGuid().ToString();
            PushMessageManager.Instance.AddMessage(messageId, Value(PushMessageManager.MESSAGE_DATA_KEY_DESTINATION),
                Value(PushMessageManager.MESSAGE_DATA_KEY_FIELD_ID), Value(PushMessageManager.MESSAGE_DATA_KEY_MESSAGE));
            Console.WriteLine("[notification] " + Value(PushMessageManager.MESSAGE_DATA_KEY_TITLE) + ": " + Value(PushMessageManager.MESSAGE_DATA_KEY_MESSAGE));
            (Application.Current as SAM)?.HandleStartFromNotification(messageId);
            return null;
        }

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

        /// <summary>
        /// An event the page's web view gets from its script, as the Android renderer hands it
        /// on: "voteEnd" (the voting page's end of the vote).
        /// </summary>
        private static string VotingWeb(Page page, string name)
        {
            var voting = page == null ? null : Screen.All(page).OfType<quaveTix.UI.Views.CustomViews.HybridWebView.VotingWebView>().FirstOrDefault();
            if (voting == null)
                return "no web view";
            if (name != quaveTix.UI.Views.CustomViews.HybridWebView.VotingWebView.JS_EVENT_VOTE_END)
                return "unknown web event: " + name;
            voting.VoteEnded?.Invoke(false, string.Empty);
            return null;
        }

        /// <summary>
        /// The elements of the page that can take a touch: what an open overlay lies over takes none.
        /// An overlay (the app's views named "...Overlay..." or "...Selection...": a selection list,
        /// the editor, a picker, the beacon search, a loading notice) covers what its grid, or a grid
        /// around it, shows before it in the same cells.
        /// </summary>
        private static List<Element> Touchable(Page page)
        {
            var covered = new HashSet<Element>();
            foreach (var overlay in Screen.All(page).Where(e => e is ContentView view && !view.InputTransparent &&
                         (view.GetType().Name.Contains("Overlay") || view.GetType().Name.Contains("Selection"))))
            {
                for (var current = overlay; current != null && !(current is Page); current = current.Parent)
                {
                    if (current.Parent is Grid grid && current is View view)
                        covered.UnionWith(grid.Children.TakeWhile(c => c != view).Where(c => c.IsVisible && Overlaps(c, view)));
                }
            }
            return Screen.All(page).Where(e =>
            {
                for (var current = e; current != null; current = current.Parent)
                    if (covered.Contains(current))
                        return false;
                return true;
            }).ToList();
        }

        private static bool Overlaps(View a, View b) =>
            Grid.GetRow(a) < Grid.GetRow(b) + Grid.GetRowSpan(b) && Grid.GetRow(b) < Grid.GetRow(a) + Grid.GetRowSpan(a) &&
            Grid.GetColumn(a) < Grid.GetColumn(b) + Grid.GetColumnSpan(b) && Grid.GetColumn(b) < Grid.GetColumn(a) + Grid.GetColumnSpan(a);

        /// <summary>
        /// The element the key names among <paramref name="elements"/>; "Comment#1" is the second
        /// one named Comment (counting from 0, as the list rows).
        /// </summary>
        private static Element Find(IEnumerable<Element> elements, string key, Func<Element, bool> kind)
        {
            var index = 0;
            var hash = key.LastIndexOf('#');
            if (hash > 0 && int.TryParse(key.Substring(hash + 1), out var number))
            {
                index = number;
                key = key.Substring(0, hash);
            }
            return elements.Where(e => kind(e) && Screen.Matches(e, key)).ElementAtOrDefault(index);
        }

        /// <summary>
        /// A list row among <paramref name="elements"/>: "1" is row 1 of the first list, else the
        /// row showing the text, in any list.
        /// </summary>
        private static (Element List, int Index) FindRow(IEnumerable<Element> elements, string key)
        {
            var lists = elements.Where(e => e is ListView || e is ItemsView).ToList();
            if (int.TryParse(key, out var row))
                return (lists.FirstOrDefault(), row);
            foreach (var list in lists)
            {
                var index = Screen.Rows(list).ToList().FindIndex(r => r != null && r.Split(new[] { " | " }, StringSplitOptions.None)
                    .Any(t => string.Equals(t.Trim(), key, StringComparison.OrdinalIgnoreCase)));
                if (index >= 0)
                    return (list, index);
            }
            return (null, -1);
        }

        private static string Tap(Page page, string key)
        {
            if (page == null)
                return "no page";
            // An open alert or action sheet takes the touch: only its buttons can be tapped.
            var dialog = Dialogs.Open.LastOrDefault();
            if (dialog != null)
                return dialog.Buttons.Contains(key, StringComparer.OrdinalIgnoreCase) && Dialogs.Answer(key) ? null : "a dialog is open: answer it first";
            var toolbarItem = page.ToolbarItems.FirstOrDefault(t => string.Equals(t.Text, key, StringComparison.OrdinalIgnoreCase) ||
                                                                     string.Equals(t.AutomationId, key, StringComparison.OrdinalIgnoreCase) ||
                                                                     string.Equals((t.IconImageSource as FileImageSource)?.File, key, StringComparison.OrdinalIgnoreCase));
            if (toolbarItem != null)
            {
                ((IMenuItemController)toolbarItem).Activate();
                return null;
            }
            var top = Touchable(page);
            var firstList = top.FirstOrDefault(e => e is ListView || e is ItemsView);
            var slash = key.IndexOf('/');
            if (slash > 0 && int.TryParse(key.Substring(0, slash), out var rowOfControl))
                return TapRow(firstList, rowOfControl, key.Substring(slash + 1));
            if (int.TryParse(key, out var row))
                return TapRow(firstList, row, null);
            var element = Find(top, key, e => true);
            if (element == null && key.StartsWith("switch ", StringComparison.OrdinalIgnoreCase))
            {
                // "switch <text>": a switch without a name, by the text beside it in its row.
                var text = key.Substring(7).Trim();
                element = top.OfType<Switch>().FirstOrDefault(s => s.Parent is Layout<View> row &&
                    row.Children.Any(c => c is Label && Screen.Matches(c, text)));
            }
            // A segment of a segmented control, by its text.
            var segments = element == null ? top.OfType<SegmentedControl.FormsPlugin.Abstractions.SegmentedControl>()
                .FirstOrDefault(s => s.Children.Any(o => string.Equals(o.Text, key, StringComparison.OrdinalIgnoreCase))) : null;
            if (segments != null)
            {
                if (!Screen.IsEnabled(segments))
                    return "disabled: " + key;
                segments.SelectedSegment = segments.Children.ToList().FindIndex(o => string.Equals(o.Text, key, StringComparison.OrdinalIgnoreCase));
                return null;
            }
            if (element == null && key == "menu" && Application.Current?.MainPage is FlyoutPage flyout)
            {
                // The navigation bar's menu button.
                flyout.IsPresented = !flyout.IsPresented;
                return null;
            }
            if (element == null)
            {
                // A list row, by one of its texts, in any list on screen.
                var (list, index) = FindRow(top, key);
                return list == null ? "nothing to tap: " + key : TapRow(list, index, key);
            }
            return TapElement(element) ? null : (Screen.IsEnabled(element) ? "not tappable: " : "disabled: ") + key;
        }

        /// <summary>
        /// A long press on a list row ("hold 1", "hold <text>"): its context actions open as an
        /// action sheet, as Android shows them, and `answer` picks one.
        /// </summary>
        private static string Hold(Page page, string key)
        {
            if (page == null)
                return "no page";
            if (Dialogs.Open.Any())
                return "a dialog is open: answer it first";
            var (list, index) = FindRow(Touchable(page), key);
            var rows = list == null ? new List<(object Item, Element Content)>() : Screen.RowViews(list).ToList();
            if (index < 0 || index >= rows.Count)
                return "no row: " + key;
            var actions = (rows[index].Content as Cell)?.ContextActions.ToList() ?? new List<MenuItem>();
            if (actions.Count == 0)
                return "no context actions: " + key;
            Dialogs.Show(new Dialog
            {
                Title = Screen.Rows(list).ElementAt(index),
                Buttons = actions.Select(a => a.Text).Concat(new[] { "cancel" }).ToList(),
                OnAnswer = button => (actions.FirstOrDefault(a => a.Text == button) as IMenuItemController)?.Activate()
            });
            return null;
        }

        /// <summary>
        /// The touched element, else the nearest one around it (below <paramref name="bound"/>)
        /// that catches taps, gets the tap.
        /// </summary>
        public static bool TapElement(Element element, Element bound = null)
        {
            for (var current = element; current != null && current != bound; current = current.Parent)
            {
                // A disabled control takes no tap.
                if ((current is Button || current is Switch || current is CheckBox ||
                     current is View catcher && catcher.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) && !Screen.IsEnabled(current))
                    return false;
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

        /// <summary>
        /// A tap on a list row ("tap 1", "tap 1/ic_check" a control in it), as on a device: the
        /// finger lands on the row's element the key names (a text, name or image), else on the
        /// row's first text. The nearest element from there up
        /// to the row that catches taps (its tap gesture, a button) gets the tap; when none does,
        /// the list takes it: a ListView raises ItemTapped and selects the item, a CollectionView
        /// selects it. A disabled row takes no tap.
        /// </summary>
        private static string TapRow(Element list, int index, string key)
        {
            if (list == null)
                return "no list";
            var rows = Screen.RowViews(list).ToList();
            if (index < 0 || index >= rows.Count)
                return "no row " + index;
            var (item, content) = rows[index];
            var view = content is ViewCell cell ? cell.View : content;
            var touched = view == null ? null : key == null
                ? Screen.All(view).FirstOrDefault(e => e is Label label && !string.IsNullOrWhiteSpace(label.FormattedText?.ToString() ?? label.Text)) ?? view
                : Screen.All(view).FirstOrDefault(e => Screen.Matches(e, key));
            if (view != null && touched == null)
                return "nothing to tap: " + key;
            if (TapElement(touched, list))
                return null;
            if (!Screen.IsEnabled(touched ?? list))
                return "disabled: " + (key ?? index.ToString());
            switch (list)
            {
                case ListView listView:
                    listView.NotifyRowTapped(index, content as Cell);
                    return null;
                case SelectableItemsView selectable when selectable.SelectionMode != SelectionMode.None:
                    selectable.SelectedItem = item;
                    return null;
                default:
                    return "row not tappable";
            }
        }

        /// <summary>The field typed into last, which has the keyboard.</summary>
        private static Element _typed;

        private static bool IsField(Element element) =>
            element is InputView || element is SearchBar || element is DatePicker || element is TimePicker;

        /// <summary>
        /// A field by its name or placeholder, else the field beside a label (type "Target date" ...),
        /// among what can take a touch. A date is typed as yyyy-MM-dd, a time as HH:mm.
        /// </summary>
        private static string Type(Page page, string key, string text)
        {
            if (page == null)
                return "no page";
            if (Dialogs.Open.Any())
                return "a dialog is open: answer it first";
            var top = Touchable(page);
            var element = Find(top, key, IsField) ??
                          (Find(top, key, e => e is Label)?.Parent is Element row ? Screen.All(row).FirstOrDefault(IsField) : null);
            if (element != null && !Screen.IsEnabled(element))
                return "disabled: " + key;
            if (element is InputView input && input.IsReadOnly)
                return "read-only: " + key;
            _typed = element;
            // The field takes the focus, as a touch on it opens the keyboard or the picker.
            if (element != null)
                ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            switch (element)
            {
                case Entry entry:
                    entry.Text = text;
                    return null;
                case Editor editor:
                    editor.Text = text;
                    return null;
                case SearchBar search:
                    search.Text = text;
                    search.OnSearchButtonPressed();
                    return null;
                case DatePicker date:
                    if (!DateTime.TryParseExact(text, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var day))
                        return "a date is typed as yyyy-MM-dd";
                    date.Date = day;
                    ((IElementController)date).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                    return null;
                case TimePicker time:
                    if (!TimeSpan.TryParse(text, System.Globalization.CultureInfo.InvariantCulture, out var clock))
                        return "a time is typed as HH:mm";
                    time.Time = clock;
                    ((IElementController)time).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                    return null;
                default:
                    return "no field: " + key;
            }
        }
    }
}
