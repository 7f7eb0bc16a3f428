/*
 * Lets a gatekeeper pick an organisation from an overlay list, loads that organisation's attendees
 * through the view model, and builds the attendee list by hand as header and attendee frames
 * inside slList, each sliding in from the right edge. On first appearance it loads organisations
 * and opens the selection overlay. Choosing an organisation, or pressing refresh (which reselects
 * the current one), reloads attendees, rebuilds the list and rebuilds the toolbar: a place button,
 * plus a sort toggle for grouped or flat display when groups exist. Pressing enter in the search
 * bar filters by FormattedFullName and rebuilds the list without the staggered entry.
 * viewModel.IsBusy is raised before each async step and lowered when it ends, and the bottom bar
 * binds its enabled state to IsNotBusy.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Interfaces;
using quaveTix.Models.Gatekeeper;
using quaveTix.UI.Models;
using quaveTix.UI.ViewModel.Gatekeeper;
using quaveTix.UI.Views.CustomViews;
using quaveTix.UI.Views.Gatekeeper.Templates;
using quaveTix.UI.Views.Gatekeeper.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Gatekeeper
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GatekeeperAttendeeOverviewPage : SEContentPage, ICustomSearchBar
    {
        /// <summary>
        /// Caps how many items per list get a staggered slide-in; items past the cap wait a fixed
        /// time and then snap into place.
        /// </summary>
        private const int NUM_MAX_ANIMATIONS = 5;
        /// <summary>
        /// Delays and animation lengths below are in milliseconds, as Task.Delay and Animate take
        /// them.
        /// </summary>
        private const int GROUP_ANIMATION_DELAY = 100;
        private const int GROUP_ANIMATION_TIME = 100;
        private const int ATTENDEE_ANIMATION_DELAY = 100;
        private const int ATTENDEE_ANIMATION_TIME = 100;

        private GatekeeperAttendeeOverviewViewModel viewModel;
        private ListSelectionOverlayContentView listSelectionOverlayContentView;
        private DataTemplate organisationTemplate;
        /// <summary>
        /// Guards the one-time organisation load in OnAppearing, so coming back from the details
        /// page keeps the current selection and list.
        /// </summary>
        private bool pageAlreadyAppeared;
        /// <summary>
        /// Kept so its badge can be updated later; stays null until SetupToolbar finds at least one
        /// group.
        /// </summary>
        private ToolbarItem toolbarItemOrderBy;

        public GatekeeperAttendeeOverviewPage()
            : base(addCloseConnectionToolbarItem: true, showConnectionStatus: true)
        {
            InitializeComponent();
            HideConnectivityStatusToolbarItem();

            viewModel = new GatekeeperAttendeeOverviewViewModel();
            BindingContext = viewModel;
            // Busy stays set until OnAppearing has loaded the organisations.
            viewModel.IsBusy = true;
            listSelectionOverlayContentView = new ListSelectionOverlayContentView(gridList);
            organisationTemplate = new DataTemplate(typeof(GatekeeperOrganisationTemplate));

            Title = viewModel.LabelAttendees;
            listSelectionOverlayContentView.SetItemTemplate(ref organisationTemplate);
            // The overlay cannot be closed until an organisation has been chosen;
            // OnOrganisationSelected enables the button.
            listSelectionOverlayContentView.EnableCloseButton(false);
            customSearchBar.SetCancelButtonVisibility(false);
            customSearchBar.SetListener(this);
            customSearchBar.SetCornerRadius(0);
        }

        private void SetupBottomBar()
        {
            BottomBar.BindingContext = viewModel;
            BottomBar.SetBinding(BottomBarContentView.IsEnabledProperty, "IsNotBusy");
            BottomBar.SetRowIndex(3);
            BottomBar.AddItem("ic_cached_black_24dp", OnRefresh);
        }

        private void OnRefresh()
        {
            // Re-runs the selection path with the current organisation; if none is set yet, the
            // type check in OnOrganisationSelected fails and nothing happens.
            OnOrganisationSelected(null, new SelectedItemChangedEventArgs(viewModel.Organisation, 0));
        }

        private void SetupToolbar()
        {
            // Cleared first because this runs after every selection or cancel, and repeated runs
            // would otherwise stack duplicate items.
            ToolbarItems.Clear();
            if (viewModel.ListAttendeeGroups.Any())
            {
                toolbarItemOrderBy = new ToolbarItem
                {
                    IconImageSource = "ic_sort_white",
                    Command = new Command(OnToolbarOrderByItemTapped)
                };
                ToolbarItems.Add(toolbarItemOrderBy);
                // Returns early here, since only one item exists yet; the call after the place
                // button is what sets the badge.
                UpdateToolbarItemBadges();
            }

            var toolbarItem = new ToolbarItem
            {
                IconImageSource = "ic_ort_white",
                Command = new Command(OnToolbarPlaceItemTapped)
            };
            ToolbarItems.Add(toolbarItem);
            UpdateToolbarItemBadges();
        }

        private void OnToolbarPlaceItemTapped()
        {
            ShowOrganisationSelection();
        }

        private void OnToolbarOrderByItemTapped()
        {
            // The list is then rebuilt from the full AttendeeGroups and Attendees, so toggling
            // drops any search filter, and SetupAttendeeList clears the search text.
            viewModel.IsGroupingEnabled = !viewModel.IsGroupingEnabled;
            Device.BeginInvokeOnMainThread(async () =>
            {
                viewModel.IsBusy = true;
                await Task.Delay(GROUP_ANIMATION_DELAY);
                viewModel.ListAttendeeGroups = viewModel.AttendeeGroups.ToList();
                viewModel.ListAttendees = viewModel.Attendees.ToList();
                await SetupAttendeeList();
                UpdateToolbarItemBadges();
                viewModel.IsBusy = false;
            });
        }

        private void UpdateToolbarItemBadges()
        {
            // Only acts once both the sort and place items exist.
            if (ToolbarItems.Count < 2 || toolbarItemOrderBy == null)
            {
                return;
            }

            var helper = DependencyService.Get<IToolbarItemBadgeHelper>();
            // A checkmark badge marks the flat (ungrouped) mode; grouped mode shows no badge text.
            helper.SetBadgeText(this,
                toolbarItemOrderBy,
                viewModel.IsGroupingEnabled ? string.Empty : viewModel.UnicodeCheckmark,
                Color.Red,
                Color.White);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The first appearance loads organisations, opens the overlay and sets up the
                // bottom bar. Later appearances only refresh the badge and clear the busy flag
                // raised by OnDisappearing or by OnAttendeeSelected.
                if (!pageAlreadyAppeared)
                {
                    await viewModel.LoadOrganisations();
                    ShowOrganisationSelection();
                    SetupBottomBar();
                    pageAlreadyAppeared = true;
                }
                UpdateToolbarItemBadges();
                viewModel.IsBusy = false;
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Set so the list is inactive while away; OnAppearing clears it again.
            viewModel.IsBusy = true;
        }

        private void ShowOrganisationSelection()
        {
            // The toolbar is emptied while the overlay is open and rebuilt by SetupToolbar on
            // selection or cancel.
            ToolbarItems.Clear();
            listSelectionOverlayContentView.InitializeAndShow(viewModel.LabelOrganisation,
                                                              viewModel.Organisations,
                                                              OnOrganisationSelected,
                                                              false,
                                                              OnOrganisationCanceled);
        }

        private void OnOrganisationSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            var item = eventArgs.SelectedItem;
            // Only an RGatekeeperOrganisation starts loading; a null or other selected item is
            // ignored.
            if (item is RGatekeeperOrganisation organisation)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    viewModel.IsBusy = true;
                    await Task.Delay(GROUP_ANIMATION_DELAY);
                    // Old frames are removed before the new organisation's attendees load, so
                    // stale entries never show under the new selection.
                    slList.Children.Clear();
                    await Task.Delay(GROUP_ANIMATION_DELAY);
                    viewModel.Organisation = organisation;
                    await viewModel.LoadAttendees();
                    await SetupAttendeeList();
                    // Both the search bar and the attendee total are shown only when the loaded
                    // organisation has at least one group.
                    if (viewModel.AttendeeGroups.Any())
                    {
                        customSearchBar.Show();
                    }
                    else
                    {
                        customSearchBar.HideSearchBar();
                    }
                    viewModel.IsTotalNumberAttendeesVisible = viewModel.AttendeeGroups.Any();
                    // After the first successful selection the overlay may be dismissed, which
                    // leads to OnOrganisationCanceled.
                    listSelectionOverlayContentView.EnableCloseButton();
                    SetupToolbar();
                    viewModel.IsBusy = false;
                });
            }
        }

        private void OnOrganisationCanceled(object sender, System.EventArgs eventArgs)
        {
            SetupToolbar();
        }

        /// <summary>
        /// searched is true only when called from the search handler; isSearchTextEmpty marks a
        /// search whose text was blank.
        /// </summary>
        private async Task SetupAttendeeList(bool searched = false, bool isSearchTextEmpty = false)
        {
            slList.Children.Clear();
            await Task.Delay(GROUP_ANIMATION_DELAY);
            // Org changes and sort toggles reset the query; search calls keep the typed text.
            if (!searched)
            {
                customSearchBar.ClearEntryText();
            }

            if (viewModel.IsGroupingEnabled)
            {
                var currentIndex = 0;
                foreach (var group in viewModel.ListAttendeeGroups)
                {
                    // Groups start collapsed, except after a non-empty search, where matching
                    // attendees are shown expanded.
                    group.IsExpanded = searched && !isSearchTextEmpty;

                    // Outside a search, headers start transparent and shifted one page width to
                    // the right, ready to slide in.
                    var headerFrame = new GatekeeperAttendeeHeaderFrame
                    {
                        BindingContext = group,
                        TranslationX = searched ? 0 : Content.Width,
                        Opacity = searched ? 1 : 0
                    };
                    var headerGesture = new TapGestureRecognizer();
                    headerGesture.Tapped += (sender, eventArgs) => OnExpandHide(group);
                    headerFrame.GestureRecognizers.Add(headerGesture);
                    slList.Children.Add(headerFrame);

                    // Stored so OnExpandHide can flash this header's background.
                    group.View = headerFrame;
                    if (!searched)
                    {
                        // Captured per iteration because the lambda runs later. Headers 0 to 5
                        // animate after 0, 100, ... 500 ms; header 6 and later wait 600 ms and
                        // then snap into place.
                        var headerIndex = currentIndex++;
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            if (headerIndex <= NUM_MAX_ANIMATIONS)
                            {
                                await Task.Delay(headerIndex * GROUP_ANIMATION_DELAY);
                                headerFrame.Animate(headerFrame.Id.ToString(),
                                                    time => OnFadeIn(headerFrame, time),
                                                    16,
                                                    GROUP_ANIMATION_TIME,
                                                    Easing.SinInOut,
                                                    (d, b) => OnFadeInComplete(headerFrame, d, b));
                            }
                            else
                            {
                                await Task.Delay(600);
                                OnFadeInComplete(headerFrame, 0, true);
                            }
                        });
                    }
                    var subIndex = 0;
                    foreach (var attendee in group.Attendees)
                    {
                        // subIndex restarts at 0 for each group, so striping and staggering are
                        // counted within a group.
                        AddAttendeeItem(attendee, subIndex++, searched, isSearchTextEmpty);
                    }
                }
            }
            else
            {
                var index = 0;
                foreach (var attendee in viewModel.ListAttendees)
                {
                    AddAttendeeItem(attendee, index++, searched, isSearchTextEmpty);
                }
            }
        }

        private void AddAttendeeItem(RGatekeeperAttendee attendee, int index, bool searched, bool isSearchTextEmpty)
        {
            // Even indices get CellColorStraight and odd ones CellColorOdd. Only a non-empty
            // search places the frame in view at once; otherwise it starts off-screen and
            // transparent.
            var attendeeFrame = new GatekeeperAttendeeFrame
            {
                BindingContext = attendee,
                BackgroundColor = index % 2 == 0 ? Colors.CellColorStraight : Colors.CellColorOdd,
                TranslationX = searched && !isSearchTextEmpty ? 0 : Content.Width,
                Opacity = searched && !isSearchTextEmpty ? 1 : 0
            };
            var attendeeGesture = new TapGestureRecognizer();
            attendeeGesture.Tapped += (sender, eventArgs) => OnAttendeeSelected(attendee);
            attendeeFrame.GestureRecognizers.Add(attendeeGesture);
            slList.Children.Add(attendeeFrame);

            // Stored so fade and expand/hide code can reach the frame through the attendee.
            attendee.View = attendeeFrame;
            // In flat mode every item is marked visible and faded in, search results included,
            // since FadeInAttendee resets the frame first.
            if (!viewModel.IsGroupingEnabled)
            {
                attendee.IsVisible = true;
                FadeInAttendee(attendee, index);
            }

            // Outside a search, grouped attendees start hidden (collapsed) and flat ones visible;
            // during a search the flag set by the filter is kept.
            if (!searched)
            {
                attendee.IsVisible = !viewModel.IsGroupingEnabled;
            }
        }

        /// <summary>
        /// time runs from 0 to 1. At 0.5 the view is half opaque and half a page width to the
        /// right; at 1 it is fully shown in place.
        /// </summary>
        private void OnFadeIn(View view, double time)
        {
            view.Opacity = time;
            view.TranslationX = Content.Width * (1 - time);
        }

        /// <summary>
        /// Forces the final shown state whether the animation finished or was aborted.
        /// </summary>
        private void OnFadeInComplete(View view, double d, bool b)
        {
            view.Opacity = 1;
            view.TranslationX = 0;
        }

        /// <summary>
        /// Mirror of OnFadeIn: moves the view out to the right while it fades.
        /// </summary>
        private void OnFadeOut(View view, double time)
        {
            view.Opacity = 1 - time;
            view.TranslationX = Content.Width * time;
        }

        /// <summary>
        /// Final hidden state: transparent and one page width to the right.
        /// </summary>
        private void OnFadeOutComplete(View view, double d, bool b)
        {
            view.Opacity = 0;
            view.TranslationX = Content.Width;
        }

        private void OnAttendeeSelected(RGatekeeperAttendee attendee)
        {
            viewModel.Attendee = attendee;
            Device.BeginInvokeOnMainThread(async () =>
            {
                viewModel.IsBusy = true;
                await Task.Delay(GROUP_ANIMATION_DELAY);
                // Only valid attendees open the details page, which receives the attendee's uId
                // and the organisation's oId.
                if (viewModel.Attendee.IsValid)
                {
                    var attendeePage = new GatekeeperAttendeeDetailsPage(viewModel.Attendee.uId, viewModel.Organisation.oId);
                    await Navigation.PushAsync(attendeePage);
                }
            });
        }

        private void OnExpandHide(GatekeeperAttendeeGroup group)
        {
            var subIndex = 0;
            // The header flashes on every tap, whether it expands or collapses.
            AnimateBackgroundColor(group.View);
            foreach (var attendee in group.Attendees)
            {
                // IsExpanded is read before the toggle below. A collapsed group shows its
                // attendees with a stagger, and an expanded one hides them at once without
                // animation.
                if (!group.IsExpanded)
                {
                    /// To show
                    attendee.IsVisible = true;
                    FadeInAttendee(attendee, subIndex++);
                }
                else
                {
                    /// To hide
                    attendee.IsVisible = false;
                    OnFadeOutComplete(attendee.View, 0, true);
                }
            }
            // Flipped only after the loop, so every attendee in the group takes the same branch.
            group.IsExpanded = !group.IsExpanded;
        }

        /// <summary>
        /// Since we limit the number of animations to NUM_MAX_ANIMATIONS,
        /// we have to do some special calls, so we don't have two or more
        /// animations on a view
        /// </summary>
        private void FadeInAttendee(RGatekeeperAttendee attendee, int index)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                /// Abort active animation first and make it invisible
                attendee.View.AbortAnimation(attendee.View.Id.ToString());
                OnFadeOutComplete(attendee.View, 0, true);
                /// Animate the view if it should be visible
                if (index + 1 <= NUM_MAX_ANIMATIONS)
                {
                    await Task.Delay(index * ATTENDEE_ANIMATION_DELAY);
                    attendee.View.Animate(attendee.View.Id.ToString(),
                                          time => OnFadeIn(attendee.View, time),
                                          16,
                                          ATTENDEE_ANIMATION_TIME,
                                          Easing.SinInOut,
                                          (d, b) => OnFadeInComplete(attendee.View, d, b));
                }
                else
                {
                    await Task.Delay(6 * ATTENDEE_ANIMATION_DELAY);
                    OnFadeInComplete(attendee.View, 0, true);
                }
            });
        }

        private void AnimateBackgroundColor(View view)
        {
            // Each RGBA component is interpolated linearly from CellGroupColor to SAM_CDC over one
            // animation length, and then back again in the finished callback. At time 0.5 each
            // component sits halfway between the two colours.
            var startColor = Colors.CellGroupColor;
            var targetColor = Colors.SAM_CDC;

            var diffR = targetColor.R - startColor.R;
            var diffG = targetColor.G - startColor.G;
            var diffB = targetColor.B - startColor.B;
            var diffA = targetColor.A - startColor.A;
            view.Animate(view.Id.ToString(), time =>
            {
                view.BackgroundColor = new Color(startColor.R + diffR * time,
                                                 startColor.G + diffG * time,
                                                 startColor.B + diffB * time,
                                                 startColor.A + diffA * time);
            }, 16, GROUP_ANIMATION_TIME, Easing.SinIn, (d, b) =>
            {
                // Starts only after the first half finishes, so the colour returns exactly to
                // CellGroupColor.
                view.Animate(view.Id.ToString(), time =>
                {
                    view.BackgroundColor = new Color(targetColor.R - diffR * time,
                                                     targetColor.G - diffG * time,
                                                     targetColor.B - diffB * time,
                                                     targetColor.A - diffA * time);
                }, 16, GROUP_ANIMATION_TIME, Easing.SinIn);
            });
        }

        public async Task<bool> OnKeyboardEnterClicked(string searchText)
        {
            // With no groups loaded there is nothing to filter. It returns true like every other
            // path.
            if (!viewModel.AttendeeGroups.Any())
            {
                return true;
            }
            viewModel.IsBusy = true;
            await Task.Delay(GROUP_ANIMATION_DELAY);

            if (viewModel.IsGroupingEnabled)
            {
                if (!string.IsNullOrWhiteSpace(searchText))
                {
                    searchText = searchText.ToLowerInvariant();
                    var filteredList = new List<GatekeeperAttendeeGroup>();
                    foreach (var group in viewModel.AttendeeGroups)
                    {
                        // The Where clause also sets IsVisible on every attendee it checks, true
                        // only for matches. ToList forces it to run over the whole group.
                        var filteredAttendees = group.Attendees
                                                     .Where(attendee =>
                                                     {
                                                         var contains = attendee.FormattedFullName.Contains(searchText, System.StringComparison.InvariantCultureIgnoreCase);
                                                         attendee.IsVisible = contains;
                                                         return contains;
                                                     })
                                                     .ToList();
                        if (filteredAttendees.Any())
                        {
                            // A new group holding only the matches under the same header; the
                            // original groups in AttendeeGroups stay whole.
                            var filteredGroup = new GatekeeperAttendeeGroup
                            {
                                Header = group.Header
                            };
                            filteredGroup.AddRange(filteredAttendees);
                            filteredList.Add(filteredGroup);
                        }
                    }
                    viewModel.ListAttendeeGroups = filteredList;
                    await SetupAttendeeList(searched: true);
                }
                else
                {
                    // A blank search in grouped mode hides every attendee and restores all groups,
                    // which SetupAttendeeList then shows collapsed.
                    foreach (var group in viewModel.AttendeeGroups)
                    {
                        foreach (var attendee in group.Attendees)
                        {
                            attendee.IsVisible = false;
                        }
                    }
                    viewModel.ListAttendeeGroups = viewModel.AttendeeGroups.ToList();
                    await SetupAttendeeList(searched: true, isSearchTextEmpty: true);
                }
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(searchText))
                {
                    searchText = searchText.ToLowerInvariant();
                    // Flat-mode filter: the same name match, with the same IsVisible side effect
                    // on each attendee.
                    viewModel.ListAttendees = viewModel.Attendees.Where(attendee =>
                    {
                        var contains = attendee.FormattedFullName.Contains(searchText, System.StringComparison.InvariantCultureIgnoreCase);
                        attendee.IsVisible = contains;
                        return contains;
                    }).ToList();
                    await SetupAttendeeList(searched: true);
                }
                else
                {
                    // A blank search in flat mode restores the full list, which fades in again.
                    viewModel.ListAttendees = viewModel.Attendees.ToList();
                    await SetupAttendeeList(searched: true, isSearchTextEmpty: true);
                }
            }
            viewModel.IsBusy = false;
            return true;
        }

        /// <summary>
        /// Typing does not filter; the list changes only when enter is pressed.
        /// </summary>
        public Task<bool> OnKeyboardInput(string typedText)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// No action is needed, since the constructor hides the cancel button.
        /// </summary>
        public void OnSearchCanceled()
        {
        }
    }
}
