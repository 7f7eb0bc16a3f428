// Stand-in for the Android renderers: prints the current page as text and finds its controls
// for the typed commands. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace quaveTix.AndroidHost
{
    public static class Screen
    {
        /// <summary>
        /// The page the user sees: the top modal page, else the main page's current page.
        /// </summary>
        public static Page CurrentPage
        {
            get
            {
                var app = Application.Current;
                if (app == null)
                    return null;
                var modal = app.MainPage?.Navigation.ModalStack.LastOrDefault();
                return Innermost(modal ?? app.MainPage);
            }
        }

        public static Page Innermost(Page page)
        {
            while (true)
            {
                switch (page)
                {
                    case NavigationPage navigation when navigation.CurrentPage != null:
                        page = navigation.CurrentPage;
                        continue;
                    // Only the flyout's page is listed while it is open, though on Android the
                    // detail page stays drawn behind it.
                    case FlyoutPage flyout when flyout.IsPresented:
                        page = flyout.Flyout;
                        continue;
                    case FlyoutPage flyout when flyout.Detail != null:
                        page = flyout.Detail;
                        continue;
                    case TabbedPage tabbed when tabbed.CurrentPage != null:
                        page = tabbed.CurrentPage;
                        continue;
                    default:
                        return page;
                }
            }
        }

        public static string Render(Page page)
        {
            var text = new StringBuilder();
            if (page == null)
                return "(no page)";
            text.AppendLine("== " + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : ": " + page.Title) + " ==");
            foreach (var item in page.ToolbarItems)
                text.AppendLine("[toolbar] " + (item.Text ?? (item.IconImageSource as FileImageSource)?.File ?? item.AutomationId));
            Walk(page, 0, text);
            return text.ToString();
        }

        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<ScrollView, object> Scrollers = new();

        private static void Walk(Element element, int depth, StringBuilder text)
        {
            // A label at opacity 0 shows nothing on a device (a height placeholder, say).
            if (element is VisualElement visual && (!visual.IsVisible || (element is Label && visual.Opacity == 0)))
                return;
            // As the Android scroll renderer: a requested scroll is done at once (ScrollToAsync returns).
            if (element is ScrollView scroll && !Scrollers.TryGetValue(scroll, out _))
            {
                Scrollers.Add(scroll, null);
                scroll.ScrollToRequested += (sender, e) =>
                {
                    scroll.SetScrolledPosition(e.ScrollX, e.ScrollY);
                    scroll.SendScrollFinished();
                };
            }
            var line = Describe(element);
            if (line != null)
                text.AppendLine(new string(' ', Math.Min(depth, 12)) + line);
            if (element is ItemsView || element is ListView)
            {
                var index = 0;
                foreach (var row in Rows(element))
                    text.AppendLine(new string(' ', Math.Min(depth, 12)) + "  [" + index++ + "] " + row);
                return;
            }
            foreach (var child in Children(element))
                Walk(child, depth + 1, text);
        }

        public static IEnumerable<Element> Children(Element element)
        {
            if (element is Page page && !(element is ContentPage))
            {
                if (element is NavigationPage || element is FlyoutPage || element is TabbedPage)
                    return Enumerable.Empty<Element>();
            }
            // A table's cells are not its logical children.
            if (element is TableView table)
                return table.Root.SelectMany(section => section).Cast<Element>();
            return ((IElementController)element).LogicalChildren;
        }

        private static string Name(Element element)
        {
            var name = !string.IsNullOrEmpty(element.AutomationId) ? element.AutomationId : element.StyleId;
            if (string.IsNullOrEmpty(name))
                name = ImageName(element);
            return string.IsNullOrEmpty(name) ? "" : " #" + name;
        }

        /// <summary>The name of the image an image view shows; no image is drawn here.</summary>
        private static string ImageName(Element element)
        {
            switch (element)
            {
                case quaveTix.UI.Views.CustomViews.ColorImageView colorImage:
                    return colorImage.Source;
                case Image image when image.Source is FileImageSource file:
                    return file.File;
                default:
                    return null;
            }
        }

        /// <summary>
        /// A control takes touches and text only when it and every view around it are enabled. A
        /// disabled RefreshView only turns pull-to-refresh off; what it holds still takes touches.
        /// </summary>
        public static bool IsEnabled(Element element)
        {
            for (var current = element; current != null; current = current.Parent)
                if (current is VisualElement visual && !visual.IsEnabled && !(current is RefreshView))
                    return false;
            return true;
        }

        private static string Describe(Element element)
        {
            var line = Control(element);
            if (line == null || element is Label)
                return line;
            return line + (!IsEnabled(element) ? " (disabled)" : element is InputView input && input.IsReadOnly ? " (read-only)" : "");
        }

        private static string Control(Element element)
        {
            switch (element)
            {
                case Label label:
                    var labelText = label.FormattedText?.ToString() ?? label.Text;
                    return string.IsNullOrWhiteSpace(labelText) ? null : labelText.Trim();
                case Button button:
                    return "[button] " + button.Text + Name(element);
                case Entry entry:
                    // A password always shows as three stars whatever its length, while Android
                    // draws one dot for each character typed.
                    return "[entry" + Name(element) + "] " + (entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? "***" : entry.Text) +
                           (string.IsNullOrEmpty(entry.Placeholder) ? "" : " (" + entry.Placeholder + ")");
                case Editor editor:
                    return "[editor" + Name(element) + "] " + editor.Text + (string.IsNullOrEmpty(editor.Placeholder) ? "" : " (" + editor.Placeholder + ")");
                case SearchBar search:
                    return "[search" + Name(element) + "] " + search.Text;
                case Switch toggle:
                    return "[switch" + Name(element) + "] " + (toggle.IsToggled ? "on" : "off");
                case CheckBox check:
                    return "[check" + Name(element) + "] " + (check.IsChecked ? "x" : " ");
                case Picker picker:
                    // The item is shown through its ToString, so ItemDisplayBinding is ignored,
                    // unlike the Android picker, which shows the bound text.
                    return "[picker" + Name(element) + "] " + picker.SelectedItem;
                case DatePicker date:
                    // The app's date field without a date shows "...".
                    return "[date" + Name(element) + "] " + (date is quaveTix.UI.Views.CustomViews.NullableDatePicker nullable && nullable.NullDate == null ? "..." : date.Date.ToString("yyyy-MM-dd"));
                case SegmentedControl.FormsPlugin.Abstractions.SegmentedControl segments:
                    return "[segments" + Name(element) + "] " + string.Join("  ", segments.Children.Select((o, i) => (i == segments.SelectedSegment ? "[x] " : "[ ] ") + o.Text));
                case TimePicker time:
                    // The raw TimeSpan is shown and TimePicker.Format is ignored, while Android
                    // shows the time in that format (its default is "t").
                    return "[time" + Name(element) + "] " + time.Time;
                case ActivityIndicator busy:
                    return busy.IsRunning ? "[busy]" : null;
                case ProgressBar progress:
                    return "[progress] " + (int)(progress.Progress * 100) + "%";
                case WebView web:
                    return "[web] " + WebText(web.Source);
                case quaveTix.UI.Views.CustomViews.HybridWebView.VotingWebView voting:
                    return "[web] " + voting.Url;
                case quaveTix.UI.Views.CustomViews.HybridWebView.HybridWebViewV2 hybrid:
                    return "[web] " + hybrid.Uri;
                case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    return "[tap" + Name(element) + "]";
                default:
                    return null;
            }
        }

        private static readonly Dictionary<string, string> _pages = new Dictionary<string, string>();

        /// <summary>
        /// What a web view shows: its address and the text the server returns for it, or the text
        /// of the HTML it was given.
        /// </summary>
        private static string WebText(WebViewSource source)
        {
            switch (source)
            {
                case HtmlWebViewSource html:
                    return PlainText(html.Html);
                case UrlWebViewSource url when !string.IsNullOrEmpty(url.Url):
                    // Only the server stand-in on this machine is asked; other addresses are
                    // shown as they are.
                    if (!Uri.TryCreate(url.Url, UriKind.Absolute, out var address) || !address.IsLoopback)
                        return url.Url;
                    lock (_pages)
                    {
                        // Each address is fetched once and its text is kept for the life of the
                        // process, so a page that changes on the server keeps its old text here,
                        // while an Android WebView loads the page again whenever its source is
                        // set.
                        if (!_pages.TryGetValue(url.Url, out var text))
                        {
                            try
                            {
                                using (var client = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(5) })
                                    text = PlainText(client.GetStringAsync(url.Url).Result);
                            }
                            catch (Exception e)
                            {
                                text = "(" + (e.InnerException ?? e).Message + ")";
                            }
                            _pages[url.Url] = text;
                        }
                        return url.Url + "\n" + text;
                    }
                default:
                    return "";
            }
        }

        private static string PlainText(string html)
        {
            if (string.IsNullOrEmpty(html))
                return "";
            var text = System.Text.RegularExpressions.Regex.Replace(html, "<(script|style)[^>]*>.*?</\\1>", " ",
                System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            text = System.Text.RegularExpressions.Regex.Replace(text, "<[^>]+>", " ");
            text = System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(text, "\\s+", " ")).Trim();
            // Only the first 400 characters are kept, while a device shows the whole page.
            return text.Length > 400 ? text.Substring(0, 400) + "..." : text;
        }

        /// <summary>
        /// The rows of a list: each row's texts, from the item template built for the item.
        /// </summary>
        public static IEnumerable<string> Rows(Element list)
        {
            foreach (var (item, content) in RowViews(list))
            {
                var texts = new List<string>();
                if (content != null)
                    Collect(content, texts);
                yield return texts.Count > 0 ? string.Join(" | ", texts) : item?.ToString();
            }
        }

        public static IEnumerable<(object Item, Element Content)> RowViews(Element list)
        {
            IEnumerable source;
            DataTemplate template;
            switch (list)
            {
                case ListView listView:
                    source = listView.ItemsSource;
                    template = listView.ItemTemplate;
                    break;
                case ItemsView itemsView:
                    source = itemsView.ItemsSource;
                    template = itemsView.ItemTemplate;
                    break;
                default:
                    yield break;
            }
            if (source == null)
                yield break;
            foreach (var item in source.Cast<object>().ToList())
            {
                if (item is IEnumerable group && !(item is string))
                {
                    foreach (var inner in group.Cast<object>())
                        yield return (inner, Build(template, inner, list));
                    continue;
                }
                yield return (item, Build(template, item, list));
            }
        }

        private static Element Build(DataTemplate template, object item, Element list)
        {
            try
            {
                if (template is DataTemplateSelector selector)
                    template = selector.SelectTemplate(item, list);
                if (template == null)
                    return null;
                // A new view is built for every row on every render, while Android builds views
                // only for the rows on screen and reuses them.
                var content = template.CreateContent();
                if (content is Element element)
                    element.Parent = list;
                if (content is BindableObject bindable)
                    bindable.BindingContext = item;
                return content as Element;
            }
            catch (Exception e)
            {
                // A failing template becomes a text row here, while on a device the exception
                // reaches the app.
                return new Label { Text = "(row: " + e.Message + ")" };
            }
        }

        private static void Collect(Element element, List<string> texts)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            if (element is TextCell textCell)
                texts.Add(textCell.Text);
            var line = Describe(element);
            if (line != null && !line.StartsWith("[tap"))
                texts.Add(line);
            var children = element is ViewCell viewCell ? new Element[] { viewCell.View } : Children(element);
            foreach (var child in children.Where(c => c != null))
                Collect(child, texts);
        }

        /// <summary>
        /// All elements of the page, depth first, the visible ones only.
        /// </summary>
        public static IEnumerable<Element> All(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                yield break;
            yield return element;
            foreach (var child in Children(element))
                foreach (var inner in All(child))
                    yield return inner;
        }

        public static bool Matches(Element element, string key)
        {
            if (string.Equals(element.AutomationId, key, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(element.StyleId, key, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(ImageName(element), key, StringComparison.OrdinalIgnoreCase))
                return true;
            string text = null;
            switch (element)
            {
                case Button button: text = button.Text; break;
                case Label label: text = label.FormattedText?.ToString() ?? label.Text; break;
                case Entry entry: text = entry.Placeholder; break;
                case Editor editor: text = editor.Placeholder; break;
                case SearchBar search: text = search.Placeholder; break;
                // The app's image buttons (ButtonContentView, ColorImageView), by the image they show.
                default:
                    var image = (element.GetType().GetProperty("Image") ?? element.GetType().GetProperty("Source"))?.GetValue(element);
                    text = image as string ?? (image as FileImageSource)?.File;
                    break;
            }
            return text != null && string.Equals(text.Trim(), key, StringComparison.OrdinalIgnoreCase);
        }
    }
}
