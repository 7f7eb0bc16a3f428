/*
 * Lays out a row of icon buttons across a fixed-height grid, one star-width column per item, in
 * the order they are added. The index returned by AddItem or AddAsyncItem is the item's position
 * in the item list and also its grid column; every other public method takes that index and
 * ignores out-of-range values. Whether an item is enabled comes from three flags that are ANDed
 * together: the view's own IsEnabled, the bar-wide flag set by Enable and the item's own flag.
 * Taps pass through one gate that also rejects hidden items and async items that are still
 * running. Badges are created lazily on the item's own grid.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using quaveTix.Helper;
using quaveTix.UI.Helper;
using Xamarin.Forms;

namespace quaveTix.UI.Views.CustomViews
{
    /// <summary>
    /// Bar of icon buttons at the bottom of a page; each item is addressed by the index its Add
    /// method returned and can carry a badge.
    /// </summary>
    public class BottomBarContentView : ContentView
    {
        /// <summary>
        /// Fixed height of the bar grid; the items fill it vertically.
        /// </summary>
        private const double BAR_HEIGHT = 50;
        /// <summary>
        /// Also used for the badge offset, which moves the badge half an icon width to the right of
        /// centre.
        /// </summary>
        private const double ICON_SIZE = 28;
        /// <summary>
        /// Opacity of disabled items; enabled items use 1.
        /// </summary>
        private const double DISABLED_OPACITY = 0.4;

        private readonly Grid _gridItems;
        /// <summary>
        /// Items are never removed, so the index an Add method returns stays valid and matches both
        /// the list position and the grid column.
        /// </summary>
        private readonly List<BottomBarItem> _items = new List<BottomBarItem>();
        /// <summary>
        /// Bar-wide flag kept apart from each item's own flag, so re-enabling the bar restores
        /// exactly the items that were enabled before.
        /// </summary>
        private bool _isBarEnabled = true;

        /// <summary>
        /// Holds the views and the state of one bar item; only one of Action and AsyncAction is
        /// set, depending on which Add method created it.
        /// </summary>
        private class BottomBarItem
        {
            public Grid Root { get; set; }
            public ContentView ImageHolder { get; set; }
            public Frame Badge { get; set; }
            public Label BadgeLabel { get; set; }
            /// <summary>
            /// Kept so that ShowItem can collapse the column without rebuilding the grid.
            /// </summary>
            public ColumnDefinition Column { get; set; }
            public string Icon { get; set; }
            public bool UseDefaultImage { get; set; }
            public bool IsEnabled { get; set; } = true;
            /// <summary>
            /// True only while an async action is awaited; it blocks further taps.
            /// </summary>
            public bool IsRunning { get; set; }
            public Action Action { get; set; }
            public Func<Task> AsyncAction { get; set; }
        }

        public BottomBarContentView()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.End;
            BackgroundColor = Colors.SAM_CDC;

            // No spacing or padding, so the star columns share the width evenly: four visible
            // items get a quarter each.
            _gridItems = new Grid
            {
                HeightRequest = BAR_HEIGHT,
                ColumnSpacing = 0,
                RowSpacing = 0,
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            Content = _gridItems;
        }

        /// <summary>
        /// Adds an item whose action runs on every tap.
        /// </summary>
        public int AddItem(string icon, Action action)
        {
            return AddBottomBarItem(new BottomBarItem { Icon = icon, Action = action });
        }

        /// <summary>
        /// Adds an item whose task must finish before the item reacts to a tap again.
        /// </summary>
        public int AddAsyncItem(string icon, Func<Task> action)
        {
            return AddBottomBarItem(new BottomBarItem { Icon = icon, AsyncAction = action });
        }

        /// <summary>
        /// Calling this again replaces the text of the existing badge; it never adds a second
        /// badge.
        /// </summary>
        public void AddBadge(int index, string text)
        {
            SetBadge(index, text);
        }

        /// <summary>
        /// A null or empty text hides the badge.
        /// </summary>
        public void SetBadge(int index, string text)
        {
            // An invalid index has already been logged by GetItem and is ignored here.
            var item = GetItem(index);
            if (item == null)
            {
                return;
            }

            // The badge is built on first use and reused later.
            if (item.Badge == null)
            {
                item.BadgeLabel = new Label
                {
                    TextColor = Color.White,
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                };
                // InputTransparent lets taps on the badge reach the item's tap recognizer;
                // TranslationX of 14 places it near the icon's right edge.
                item.Badge = new Frame
                {
                    BackgroundColor = Color.Red,
                    CornerRadius = 9,
                    HasShadow = false,
                    Padding = new Thickness(5, 0, 5, 0),
                    MinimumWidthRequest = 18,
                    HeightRequest = 18,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start,
                    TranslationX = ICON_SIZE / 2,
                    Margin = new Thickness(0, 3, 0, 0),
                    InputTransparent = true,
                    Content = item.BadgeLabel,
                };
                // Added after the image holder, so it is drawn above the icon.
                item.Root.Children.Add(item.Badge);
            }

            item.BadgeLabel.Text = text;
            // SetBadge(i, "3") shows "3"; SetBadge(i, "") hides the badge but keeps the frame for
            // later use.
            item.Badge.IsVisible = !string.IsNullOrEmpty(text);
        }

        /// <summary>
        /// Enables or disables all items at once; the state of each single item is kept.
        /// </summary>
        public void Enable(bool enable)
        {
            // Enable(false) followed by EnableItem(i, true) leaves item i disabled, because
            // UpdateItemState needs all three flags.
            _isBarEnabled = enable;
            foreach (var item in _items)
            {
                UpdateItemState(item);
            }
        }

        public void EnableItem(int index, bool enable = true)
        {
            var item = GetItem(index);
            if (item == null)
            {
                return;
            }

            // Stored apart from the bar flag, so a later Enable(true) keeps this choice.
            item.IsEnabled = enable;
            UpdateItemState(item);
        }

        public void DisableItem(int index)
        {
            EnableItem(index, false);
        }

        /// <summary>
        /// A hidden item gives up its place, so the other items share the width.
        /// </summary>
        public void ShowItem(int index, bool show)
        {
            var item = GetItem(index);
            if (item == null)
            {
                return;
            }

            // Hiding also blocks taps, since IsItemTappable checks Root.IsVisible.
            item.Root.IsVisible = show;
            // With three items, hiding one makes its column zero wide and the other two take half
            // the width each; showing it again restores an equal share.
            item.Column.Width = show ? GridLength.Star : new GridLength(0, GridUnitType.Absolute);
        }

        public void SetIcon(int index, string icon)
        {
            var item = GetItem(index);
            if (item == null)
            {
                return;
            }

            item.Icon = icon;
            // StyleId follows the icon, so the item's identifier changes together with its image.
            item.Root.StyleId = icon;
            // CreateImage builds a new view with the icon fixed into it, so the image is replaced
            // rather than updated.
            item.ImageHolder.Content = CreateImage(item);
        }

        /// <summary>
        /// An item with the default image shows the icon in its own colours instead of tinting it
        /// in the bar's icon colour.
        /// </summary>
        public void SetImageDefault(int index, bool useDefaultImage)
        {
            var item = GetItem(index);
            if (item == null)
            {
                return;
            }

            item.UseDefaultImage = useDefaultImage;
            item.ImageHolder.Content = CreateImage(item);
        }

        /// <summary>
        /// Moves the bar to another row of the page's root grid.
        /// </summary>
        public void SetRowIndex(int rowIndex)
        {
            // This sets the Grid.Row attached property and only takes effect when the bar's parent
            // is a Grid.
            Grid.SetRow(this, rowIndex);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // The view's own IsEnabled is part of every item's state, so a change re-applies the
            // state to all items.
            if (propertyName == IsEnabledProperty.PropertyName && _items != null)
            {
                foreach (var item in _items)
                {
                    UpdateItemState(item);
                }
            }
        }

        private int AddBottomBarItem(BottomBarItem item)
        {
            // Each item gets its own star column, so existing items shrink to make room.
            item.Column = new ColumnDefinition { Width = GridLength.Star };
            _gridItems.ColumnDefinitions.Add(item.Column);

            // The holder keeps a fixed icon size and lets taps through to the item's root grid.
            item.ImageHolder = new ContentView
            {
                WidthRequest = ICON_SIZE,
                HeightRequest = ICON_SIZE,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                InputTransparent = true,
            };
            item.ImageHolder.Content = CreateImage(item);

            // The icon name identifies the item (StyleId, unlike AutomationId, may change with the icon).
            item.Root = new Grid
            {
                StyleId = item.Icon,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            item.Root.Children.Add(item.ImageHolder);

            var tapGestureRecognizer = new TapGestureRecognizer();
            // The handler captures the item itself, not its index.
            tapGestureRecognizer.Tapped += async (sender, eventArgs) => await OnItemTapped(item);
            item.Root.GestureRecognizers.Add(tapGestureRecognizer);

            _items.Add(item);
            // The third item added gets index 2 and sits in grid column 2.
            int index = _items.Count - 1;
            _gridItems.Children.Add(item.Root, index, 0);

            // Applies the current bar state, so an item added after Enable(false) starts disabled.
            UpdateItemState(item);

            return index;
        }

        private View CreateImage(BottomBarItem item)
        {
            // The plain Image shows the icon in its own colours.
            if (item.UseDefaultImage)
            {
                return new Image
                {
                    Source = item.Icon,
                    Aspect = Aspect.AspectFit,
                };
            }

            // Other items are tinted white by the ColorImageView.
            var image = new ColorImageView();
            image.SetValue(ColorImageView.SourceProperty, item.Icon);
            image.SetValue(ColorImageView.ForegroundProperty, Color.White);
            return image;
        }

        private async Task OnItemTapped(BottomBarItem item)
        {
            // Disabled, hidden or still running items ignore the tap.
            if (!IsItemTappable(item))
            {
                return;
            }

            try
            {
                if (item.AsyncAction != null)
                {
                    // Further taps are ignored until the task has finished.
                    item.IsRunning = true;
                    await item.AsyncAction();
                }
                else
                {
                    item.Action?.Invoke();
                }
            }
            catch (Exception e)
            {
                // An exception from either kind of action is logged with the icon name and not
                // rethrown from the tap handler.
                Logger.WriteLine($"BottomBar {item.Icon}: {e}");
            }
            finally
            {
                // Reset even after a failure, so an async item never stays locked; for plain
                // actions this has no effect.
                item.IsRunning = false;
            }
        }

        private bool IsItemTappable(BottomBarItem item)
        {
            // Mirrors the checks in UpdateItemState and adds visibility and the running flag,
            // which do not change the opacity.
            return IsEnabled && _isBarEnabled && item.IsEnabled && item.Root.IsVisible && !item.IsRunning;
        }

        private void UpdateItemState(BottomBarItem item)
        {
            bool isEnabled = IsEnabled && _isBarEnabled && item.IsEnabled;
            item.Root.IsEnabled = isEnabled;
            item.Root.Opacity = isEnabled ? 1 : DISABLED_OPACITY;
        }

        private BottomBarItem GetItem(int index)
        {
            // Out-of-range indices are logged and yield null; every caller returns early on null.
            if (index < 0 || index >= _items.Count)
            {
                Logger.WriteLine($"BottomBar: no item at index {index}");
                return null;
            }

            return _items[index];
        }
    }
}
