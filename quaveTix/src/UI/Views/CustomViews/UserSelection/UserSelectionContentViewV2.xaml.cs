/*
 * A Xamarin.Forms panel that lists Realm user records of one of two kinds (RUsers or
 * RSafetyPassAccessibleUsers) and lets the person tap entries to select one or several of them. A
 * tap looks the record up in the shown items by ObjectId. It writes the new IsSelected and
 * FrameBorderColor values into Realm, then updates SelectedUsers and the count badge to match.
 * Search text from the attached search bar filters a kept copy of the full list and swaps the
 * shown items, and the "no entries" label follows the filtered result. The OK and Cancel buttons
 * call the registered callbacks and then hide the panel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using LocalizationPortableLib;
using Realms;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Interfaces;
using quaveTix.Models;
using quaveTix.Models.Users;
using quaveTix.UI.Helper;
using quaveTix.UI.Views.CustomViews.CollectionViews;
using quaveTix.UI.Views.Training.Templates;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.CustomViews.UserSelection
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserSelectionContentViewV2 : ContentView, ICustomSearchBar
    {
        /// <summary>
        /// Holds the records that are currently selected, in the order they were tapped. In
        /// single-select mode it never holds more than one, because it is cleared before each add.
        /// The multi-select OK callback receives this collection itself.
        /// </summary>
        public ObservableCollection<RealmObject> SelectedUsers { get; private set; }

        /// <summary>
        /// Created in the constructor. The runtime type of its ItemsSource decides which record
        /// kind the tap and search code work with; any other type makes both do nothing.
        /// </summary>
        readonly DefaultCollectionViewContainer userSelectionContainer;

        /// <summary>
        /// The list last passed to the public SetItemSource. Every search filters this list, so a
        /// filtered view never loses records.
        /// </summary>
        private List<RealmObject> completeList;
        /// <summary>
        /// The records now shown, either completeList or a filtered copy. Only UpdateNoEntriesLabel
        /// reads it.
        /// </summary>
        private List<RealmObject> searchList;

        public static readonly BindableProperty IsSearchBarVisibleProperty =
            BindableProperty.Create(nameof(IsSearchBarVisible),
                    typeof(bool), typeof(UserSelectionContentViewV2),
                    default(bool), propertyChanged: OnIsSearchBarVisibleChanged);

        public static readonly BindableProperty IsMultiselectEnabledProperty =
            BindableProperty.Create(nameof(IsMultiselectEnabled),
                typeof(bool), typeof(UserSelectionContentViewV2),
                default(bool), propertyChanged: OnIsMultiSelectEnabledChanged);

        public static readonly BindableProperty PositiveButtonTextProperty =
            BindableProperty.Create(nameof(PositiveButtonText), typeof(string), typeof(UserSelectionContentViewV2),
                defaultValue: string.Empty, propertyChanged: OnPositiveButtonTextChanged);

        public static readonly BindableProperty NegativeButtonTextProperty =
            BindableProperty.Create(nameof(NegativeButtonText), typeof(string), typeof(UserSelectionContentViewV2),
                defaultValue: string.Empty, propertyChanged: OnNegativeButtonTextChanged);

        public static readonly BindableProperty PositiveButtonColorProperty =
            BindableProperty.Create(nameof(PositiveButtonColor), typeof(Color), typeof(UserSelectionContentViewV2),
                defaultValue: Colors.SAM_CDC, propertyChanged: OnPositiveButtonColorChanged);

        public static readonly BindableProperty NegativeButtonColorProperty =
            BindableProperty.Create(nameof(NegativeButtonColor), typeof(Color), typeof(UserSelectionContentViewV2),
                defaultValue: Color.Red, propertyChanged: OnNegativeButtonColorChanged);

        /// <summary>
        /// Only one of the two OK callbacks is used on a given click, chosen by
        /// IsMultiselectEnabled at that moment.
        /// </summary>
        private Action<ObservableCollection<RealmObject>> selectionOkTapped;
        private Action<RealmObject> singleSelectionOkTapped;
        private Action cancelTapped;

        public bool IsMultiselectEnabled
        {
            get => (bool)GetValue(IsMultiselectEnabledProperty);
            set => SetValue(IsMultiselectEnabledProperty, value);
        }

        public bool IsSearchBarVisible
        {
            get => (bool)GetValue(IsSearchBarVisibleProperty);
            set => SetValue(IsSearchBarVisibleProperty, value);
        }

        public string PositiveButtonText
        {
            get => (string)GetValue(PositiveButtonTextProperty);
            set => SetValue(PositiveButtonTextProperty, value);
        }

        public string NegativeButtonText
        {
            get => (string)GetValue(NegativeButtonTextProperty);
            set => SetValue(NegativeButtonTextProperty, value);
        }

        public Color PositiveButtonColor
        {
            get => (Color)GetValue(PositiveButtonColorProperty);
            set => SetValue(PositiveButtonColorProperty, value);
        }

        public Color NegativeButtonColor
        {
            get => (Color)GetValue(NegativeButtonColorProperty);
            set => SetValue(NegativeButtonColorProperty, value);
        }

        /// <summary>
        /// Maps true to SelectionMode.Multiple and false to Single on the inner collection view.
        /// Null or non-bool values leave the mode unchanged.
        /// </summary>
        private static void OnIsMultiSelectEnabledChanged(BindableObject bindableObject, object oldValue, object newValue)
        {
            if (newValue == null)
            {
                return;
            }

            if (newValue is bool enabled)
            {
                SelectionMode selectionMode = enabled ? SelectionMode.Multiple : SelectionMode.Single;

                ((UserSelectionContentViewV2)bindableObject).userSelectionContainer.SetSelectionMode(selectionMode);
            }
        }

        /// <summary>
        /// Showing the bar also registers this view as its listener, and hiding it detaches the
        /// listener, so a hidden bar sends no search events here.
        /// </summary>
        private static void OnIsSearchBarVisibleChanged(BindableObject bindableObject, object oldValue, object newValue)
        {
            if (newValue == null)
            {
                return;
            }

            if (newValue is bool isEnabled)
            {
                UserSelectionContentViewV2 userSelectionContentView = (UserSelectionContentViewV2)bindableObject;
                userSelectionContentView.SearchBar.IsVisible = isEnabled;
                userSelectionContentView.SetSearchBarListener(isEnabled);
            }
        }

        /// <summary>
        /// Copies the new text straight onto the button. A null value is ignored, so the button
        /// keeps its previous text.
        /// </summary>
        private static void OnPositiveButtonTextChanged(BindableObject bindableObject, object oldValue,
            object newValue)
        {
            if (newValue == null)
            {
                return;
            }

            if (newValue is string updatedText)
            {
                ((UserSelectionContentViewV2)bindableObject).ButtonPositive.Text = updatedText;
            }
        }

        private static void OnNegativeButtonTextChanged(BindableObject bindableObject, object oldValue,
            object newValue)
        {
            if (newValue == null)
            {
                return;
            }

            if (newValue is string updatedText)
            {
                ((UserSelectionContentViewV2)bindableObject).ButtonNegative.Text = updatedText;
            }
        }

        /// <summary>
        /// Applies the color to the button the same way the text handlers do. The default is used
        /// until a value is bound.
        /// </summary>
        private static void OnPositiveButtonColorChanged(BindableObject bindableObject, object oldValue,
            object newValue)
        {
            if (newValue == null)
            {
                return;
            }

            if (newValue is Color updatedColor)
            {
                ((UserSelectionContentViewV2)bindableObject).ButtonPositive.Color = updatedColor;
            }
        }

        private static void OnNegativeButtonColorChanged(BindableObject bindableObject, object oldValue,
            object newValue)
        {
            if (newValue == null)
            {
                return;
            }

            if (newValue is Color updatedColor)
            {
                ((UserSelectionContentViewV2)bindableObject).ButtonNegative.Color = updatedColor;
            }
        }

        private void SetSearchBarListener(bool enable)
        {
            if (enable)
            {
                SearchBar.SetListener(this);
            }
            else
            {
                SearchBar.SetListener(null);
            }
        }

        /// <summary>
        /// Builds the inner collection view in code rather than XAML, wires the tap handling and
        /// places the collection view in the grid.
        /// </summary>
        public UserSelectionContentViewV2()
        {
            InitializeComponent();

            // On devices reported as iPhone X the bottom margins are larger: 25 instead of 10 for
            // the frame, and 10 instead of 5 for the button row.
            var isIphoneX = DependencyService.Get<IDeviceInformation>().IsIphoneX();

            FrameUserSelectionRootContainer.Margin = isIphoneX
                ? new Thickness(10, 10, 10, 25)
                : new Thickness(10, 10);
            
            StackLayoutBottomButtons.Margin = isIphoneX
                ? new Thickness(0, 0, 0, 10)
                : new Thickness(0, 0, 0, 5);

            // Pull-to-refresh is enabled here, but a refresh only does something after
            // SetReloadCallback has supplied a reload function.
            userSelectionContainer = new DefaultCollectionViewContainer
            {
                ItemSpace = 0,
                IsRefreshEnabled = true,
                Margin = new Thickness(0,2),
                BackgroundColor = Color.Transparent
            };

            SelectedUsers = new ObservableCollection<RealmObject>();

            var userSelectionTemplate = new UserSelectionTemplate();

            userSelectionContainer.SetDataTemplate(userSelectionTemplate);

            // Receives the ObjectId of the tapped row and resolves it against the items currently
            // shown, so a filtered list still finds the right record.
            userSelectionContainer.SetTapCallback(objectId =>
            {
                RealmObject singleSelectionItem = null;
                var realm = DBManager.GetInstance();

                var enabled = false;

                // Compares the exact runtime type, so this branch only runs for a collection
                // created as ObservableCollection<RUsers>, which is what SetItemSource builds.
                if (userSelectionContainer.GetRootCollectionView.ItemsSource.GetType() ==
                    typeof(ObservableCollection<RUsers>))
                {
                    var foundUser =
                        (userSelectionContainer.GetRootCollectionView.ItemsSource as ObservableCollection<RUsers>)
                        ?.FirstOrDefault(i => i.ObjectId == objectId);

                    // Set even when the record is no longer valid. In that case enabled stays
                    // false and the record is removed from SelectedUsers further down.
                    singleSelectionItem = foundUser;

                    if (foundUser is RUsers user && user.IsValid)
                    {
                        // In single-select mode the previous selection is cleared first. If the
                        // tapped record is already selected, this loop sets it to false and the
                        // toggle below sets it back to true, so it stays selected.
                        if (!IsMultiselectEnabled)
                        {
                            realm.Write(() =>
                            {
                                foreach (RUsers userItem in SelectedUsers)
                                {
                                    userItem.IsSelected = false;
                                    userItem.FrameBorderColor = Colors.SAM_COMPLEMENT_HEX;
                                }
                            });
                        }

                        // The toggle runs in its own write transaction because Realm objects can
                        // only be changed inside Write.
                        realm.Write(() =>
                        {
                            user.IsSelected = !user.IsSelected;
                            user.FrameBorderColor =
                                user.IsSelected ? Colors.SAM_CDC_HEX : Colors.SAM_COMPLEMENT_HEX;
                        });

                        // enabled carries the record's new state to the shared SelectedUsers
                        // update below.
                        enabled = user.IsSelected;
                    }
                }
                else if (userSelectionContainer.GetRootCollectionView.ItemsSource.GetType() ==
                         typeof(ObservableCollection<RSafetyPassAccessibleUsers>))
                {
                    // Same lookup as above, for the second record kind.
                    var foundUser =
                        (userSelectionContainer.GetRootCollectionView.ItemsSource as
                           ObservableCollection<RSafetyPassAccessibleUsers>)
                       ?.FirstOrDefault(i => i.ObjectId == objectId);

                    singleSelectionItem = foundUser;

                    if (foundUser is RSafetyPassAccessibleUsers safetyPassAccessibleUsers && safetyPassAccessibleUsers.IsValid)
                    {
                        // Same single-select reset as in the RUsers branch, with the same result
                        // when an already selected record is tapped again.
                        if (!IsMultiselectEnabled)
                        {
                            realm.Write(() =>
                            {
                                foreach (RSafetyPassAccessibleUsers item in SelectedUsers)
                                {
                                    item.IsSelected = false;
                                    item.FrameBorderColor = Colors.SAM_COMPLEMENT_HEX;
                                }
                            });
                        }

                        realm.Write(() =>
                        {
                            safetyPassAccessibleUsers.IsSelected = !safetyPassAccessibleUsers.IsSelected;
                            safetyPassAccessibleUsers.FrameBorderColor =
                                safetyPassAccessibleUsers.IsSelected ? Colors.SAM_CDC_HEX : Colors.SAM_COMPLEMENT_HEX;
                        });

                        enabled = safetyPassAccessibleUsers.IsSelected;
                    }
                }

                // Nothing changes, not even the badge, when no record with that ObjectId is among
                // the shown items.
                if (singleSelectionItem != null)
                {
                    if (enabled)
                    {
                        // Example in single mode: A is selected and B is tapped. B's new state is
                        // true, SelectedUsers is cleared, B is added, and the badge shows "1". In
                        // multi mode A would stay, and the badge would show "2".
                        if (!SelectedUsers.Contains(singleSelectionItem))
                        {
                            if (!IsMultiselectEnabled)
                            {
                                SelectedUsers.Clear();
                            }

                            SelectedUsers.Add(singleSelectionItem);
                        }
                    }
                    else
                    {
                        // A record that was deselected, or found but invalid, leaves the
                        // collection.
                        if (SelectedUsers.Contains(singleSelectionItem))
                        {
                            SelectedUsers.Remove(singleSelectionItem);
                        }
                    }

                    // The badge always shows the size of SelectedUsers after the change.
                    BadgeButtonUserCount.BadgeText = SelectedUsers.Count.ToString();
                }
            });

            // Column 0, row 1 of the grid.
            GridUserSelectionContainer.Children.Add(userSelectionContainer, 0, 1);

            lblNoEntriesAvailable.Text = Localize.GetString("inspection_overview_no_items_found_hint");
        }

        /// <summary>
        /// Hands the function to the inner container, which runs it on pull-to-refresh.
        /// </summary>
        public void SetReloadCallback(Func<Task> reload)
        {
            userSelectionContainer.SetReloadCallback(reload);
        }

        /// <summary>
        /// Shows a copy of the given items and makes them the new base list for searching. It also
        /// clears the search text, so a new list never appears pre-filtered.
        /// </summary>
        public void SetItemSource<T>(ObservableCollection<T> users) where T : RealmObject
        {
            userSelectionContainer.SetItemSource(new ObservableCollection<T>(users));


            completeList = new List<RealmObject>(users);
            searchList = completeList;

            SearchBar.ClearEntryText();
            UpdateNoEntriesLabel();
        }

        /// <summary>
        /// Used by the search code. Passing false replaces only the shown list and searchList and
        /// keeps completeList, so later searches still start from all records.
        /// </summary>
        private void SetItemSource<T>(ObservableCollection<T> users, bool setCompleteList) where T : RealmObject
        {
            userSelectionContainer.SetItemSource(new ObservableCollection<T>(users));

            if (setCompleteList)
            {
                completeList = new List<RealmObject>(users);
                searchList = completeList;
            }
            else
            {
                searchList = new List<RealmObject>(users);
            }

            UpdateNoEntriesLabel();
        }

        /// <summary>
        /// The OK and Cancel buttons are hidden while loading, so they cannot be pressed during a
        /// reload or search.
        /// </summary>
        public void SetLoadingView(bool loading)
        {
            StackLayoutBottomButtons.IsVisible = !loading;
            userSelectionContainer.SetLoadingView(loading);
        }

        public void SetSelectionOkCallback(Action<ObservableCollection<RealmObject>> selectionCallback)
        {
            selectionOkTapped = selectionCallback;
        }

        public void SetSingleSelectionOkCallback(Action<RealmObject> singleSelectionCallback)
        {
            singleSelectionOkTapped = singleSelectionCallback;
        }

        public void SetCancelCallback(Action canceled)
        {
            cancelTapped = canceled;
        }

        /// <summary>
        /// In single mode the callback gets the first selected record, or null if none is selected,
        /// and the panel always closes.
        /// </summary>
        private void OnUserSelectionOkClicked(object sender, EventArgs args)
        {
            if (!IsMultiselectEnabled)
            {
                singleSelectionOkTapped?.Invoke(SelectedUsers.FirstOrDefault());

                SetUserSelectionVisibility(false);

                return;
            }

            // In multi mode, OK with nothing selected does nothing and the panel stays open.
            if (SelectedUsers != null && SelectedUsers.Any())
            {
                selectionOkTapped?.Invoke(SelectedUsers);
                SetUserSelectionVisibility(false);
            }
        }

        private void OnUserSelectionCancelClicked(object sender, EventArgs args)
        {
            cancelTapped?.Invoke();
            SetUserSelectionVisibility(false);
        }

        /// <summary>
        /// Setting InputTransparent along with IsVisible keeps the hidden panel from taking
        /// touches.
        /// </summary>
        public void SetUserSelectionVisibility(bool visible)
        {
            if (visible)
            {
                IsVisible = true;
                InputTransparent = false;
            }
            else
            {
                IsVisible = false;
                InputTransparent = true;
            }
        }

        /// <summary>
        /// An empty or null searchList swaps the collection view for the localized "no items"
        /// label.
        /// </summary>
        private void UpdateNoEntriesLabel()
        {
            var isEntryAvailable = searchList != null && searchList.Any();

            userSelectionContainer.IsVisible = isEntryAvailable;

            lblNoEntriesAvailable.IsVisible = !isEntryAvailable;
        }

        /// <summary>
        /// Runs when the person confirms the search text. It shows the loading state, rebuilds the
        /// shown list from completeList and always returns true.
        /// </summary>
        public async Task<bool> OnKeyboardEnterClicked(string typedText)
        {
            SetLoadingView(true);

            // Awaiting yields before the filtering work, so the loading state set above can take
            // effect first.
            await Task.Delay(100);

            // Blank or whitespace text restores every record from completeList as the shown list.
            // searchList becomes a copy of it, so the label shows again if the full list is empty.
            if (string.IsNullOrWhiteSpace(typedText))
            {
                if (userSelectionContainer.GetRootCollectionView.ItemsSource.GetType() ==
                    typeof(ObservableCollection<RUsers>))
                {
                    SetItemSource(new ObservableCollection<RUsers>(completeList.Cast<RUsers>()),
                        false);
                }
                else if (userSelectionContainer.GetRootCollectionView.ItemsSource.GetType() ==
                         typeof(ObservableCollection<RSafetyPassAccessibleUsers>))
                {
                    SetItemSource(new ObservableCollection<RSafetyPassAccessibleUsers>(completeList.Cast<RSafetyPassAccessibleUsers>()),
                        false);
                }

                SetLoadingView(false);

                return await Task.FromResult(true);
            }

            try
            {
                if (userSelectionContainer.GetRootCollectionView.ItemsSource.GetType() ==
                    typeof(ObservableCollection<RUsers>))
                {
                    // Matches when the text appears, ignoring case, in FullName, OrgName or the Id
                    // written as a string. For example, "12" matches a user with Id 3120 or with
                    // "12" in the name.
                    var filteredList = completeList.Where(realmObject =>
                        realmObject is RUsers rUser && (rUser.FullName.Contains(typedText,
                                                           StringComparison.InvariantCultureIgnoreCase) ||
                                                       rUser.OrgName.Contains(typedText,
                                                           StringComparison.InvariantCultureIgnoreCase) ||
                                                       rUser.Id.ToString().Contains(typedText,
                                                           StringComparison.InvariantCultureIgnoreCase)));

                    // Results are sorted by Name, then FirstName, then OrgName, then Id, whatever
                    // order completeList had.
                    filteredList = filteredList.OrderBy(u => ((RUsers)u).Name)
                        .ThenBy(u => ((RUsers)u).FirstName)
                        .ThenBy(u => ((RUsers)u).OrgName)
                        .ThenBy(u => ((RUsers)u).Id);

                    SetItemSource(new ObservableCollection<RUsers>(filteredList.Cast<RUsers>()),false);
                }
                else if (userSelectionContainer.GetRootCollectionView.ItemsSource.GetType() ==
                         typeof(ObservableCollection<RSafetyPassAccessibleUsers>))
                {
                    // Same filter and sort as the RUsers branch, applied to the second record
                    // kind.
                    var filteredList = completeList.Where(realmObject =>
                        realmObject is RSafetyPassAccessibleUsers safetyPassAccessibleUser && 
                        (safetyPassAccessibleUser.FullName.Contains(typedText,
                                                                    StringComparison.InvariantCultureIgnoreCase) ||
                         safetyPassAccessibleUser.OrgName.Contains(typedText,
                                                              StringComparison.InvariantCultureIgnoreCase) ||
                         safetyPassAccessibleUser.Id.ToString().Contains(typedText,
                                                                     StringComparison.InvariantCultureIgnoreCase)));

                    filteredList = filteredList.OrderBy(u => ((RSafetyPassAccessibleUsers)u).Name)
                                               .ThenBy(u => ((RSafetyPassAccessibleUsers)u).FirstName)
                                               .ThenBy(u => ((RSafetyPassAccessibleUsers)u).OrgName)
                                               .ThenBy(u => ((RSafetyPassAccessibleUsers)u).Id);

                    SetItemSource(new ObservableCollection<RSafetyPassAccessibleUsers>(filteredList.Cast<RSafetyPassAccessibleUsers>()), false);
                }



            }
            catch (Exception e)
            {
                // Any exception during filtering is only logged. The shown list keeps its previous
                // contents, and the loading state is still cleared below.
                Logger.WriteLine(e.Message ?? "");
            }

            SetLoadingView(false);
            return await Task.FromResult(true);
        }


        /// <summary>
        /// Typing alone does not filter. The list changes only when Enter is pressed or the search
        /// is cancelled.
        /// </summary>
        public Task<bool> OnKeyboardInput(string typedText)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Cancelling runs the blank-text path of OnKeyboardEnterClicked on the main thread, which
        /// brings back the full list. The returned task is not awaited.
        /// </summary>
        public void OnSearchCanceled()
        {
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await OnKeyboardEnterClicked(string.Empty);
            });
        }
    }
}
