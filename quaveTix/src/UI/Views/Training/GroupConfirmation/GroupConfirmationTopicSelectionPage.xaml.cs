/*
 * Loads group topics, shows them in a list the user can search locally, and opens a confirmation
 * page for the topic the user picks. On first appearance, and on each pull-to-refresh through the
 * reload callback, LoadTopics asks the manager for data and then fills both the list and
 * topicsCopy from the local database. The search bar filters topicsCopy and sets searchNeedReset
 * until an empty search restores the full list. A tapped topic is looked up by id, confirmed in an
 * alert, and pushed as a modal page that receives PopPage so it can remove this page.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LocalizationPortableLib;
using Realms;
using quaveTix.Core;
using quaveTix.Manager.Api.Response;
using quaveTix.Models.Training;
using quaveTix.UI.Views.Training.Templates;
using quaveTix.UI.Views.CustomViews.CollectionViews;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Training.GroupConfirmation {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupConfirmationTopicSelectionPage : ContentPage, ICustomSearchBar {
        /// <summary>
        /// Full unfiltered topic list that search filters and restores from; while it is empty,
        /// every search only takes the reset path.
        /// </summary>
        private ObservableCollection<RGroupTopic> topicsCopy = new ObservableCollection<RGroupTopic>();
        
        private ObservableCollection<RealmObject> searchResults;
        /// <summary>
        /// Keeps OnAppearing from reloading when the page reappears after a modal is closed.
        /// </summary>
        private bool alreadyAppeared;
        /// <summary>
        /// True while a filtered list is shown; pull-to-refresh stays disabled for that time.
        /// </summary>
        private bool searchNeedReset;

        public GroupConfirmationTopicSelectionPage() {
            Title = LocalizationPortableLib.Localize.GetString("group_confirmation_topic_page_title");
            InitializeComponent();

            var _GroupTopicTemplate = new GroupTopicTemplate();

            TopicDefaultCollectionViewContainer.SetDataTemplate(_GroupTopicTemplate);
            TopicDefaultCollectionViewContainer.SetTapCallback(OnTopicSelected);
            TopicDefaultCollectionViewContainer.SetReloadCallback(LoadTopics);

            SearchBar.SetListener(this);
        }

        protected override async void OnAppearing() {
            base.OnAppearing();

            if (!alreadyAppeared) {
                await LoadTopics();
                alreadyAppeared = true;
            }
        }

        /// <summary>
        /// Handed to the modal page as RemoveTopicPage, so that page can pop this page off the
        /// navigation stack.
        /// </summary>
        private async Task PopPage() {
            await MainThread.InvokeOnMainThreadAsync(async () => {
                await Navigation.PopAsync();
            });
        }

        private async Task LoadTopics() {
            TopicDefaultCollectionViewContainer.SetLoadingView(true);
            SamResponse response = await InstructionGroupConfirmationManager.Instance.LoadTopicData();

            // On success the rows are read from the local database, not from the response.
            if (response.Success) {
                MainThread.BeginInvokeOnMainThread(() => {
                    // ToArray runs the Realm query once, so the list and topicsCopy hold the same
                    // objects.
                    var allTopics = Core.DBManager.GetInstance().All<RGroupTopic>().OrderBy(i => i.Headline).AsEnumerable().ToArray();
                    
                    TopicDefaultCollectionViewContainer.SetItemSource(new ObservableCollection<RealmObject>(allTopics));

                    // A fresh collection replaces the old one, so search never sees topics from an
                    // earlier load.
                    topicsCopy = new ObservableCollection<RGroupTopic>();

                    foreach (RGroupTopic groupTopic in allTopics) {
                        topicsCopy.Add(groupTopic);
                    }
                });
            } else {
                Device.BeginInvokeOnMainThread(() => {
                    DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("Error"), response.Message, "Ok");
                });
            }

            // Runs after either branch, so the loading view is hidden even when loading fails.
            MainThread.BeginInvokeOnMainThread(() => {
                TopicDefaultCollectionViewContainer.SetLoadingView(false);
            });
        }

        private void OnTopicSelected(string objectId) {
            TopicDefaultCollectionViewContainer.SetLoadingView(true);

            var db = DBManager.GetInstance();
            var groupTopic = db.Find<RGroupTopic>(objectId);

            // An id with no match, or an object that is no longer valid, shows the not-found alert
            // instead.
            if (groupTopic != null && groupTopic.IsValid) {
                DependencyService.Get<IMessageHelper>().DisplayAlert(groupTopic.Headline, null,
                    Localize.GetString("group_confirmation_alert_select_topic"), Localize.GetString("Cancel"), selection => {
                        if (selection) {
                            MainThread.InvokeOnMainThreadAsync(async () => {
                                await Navigation.PushModalAsync(new InstructionGroupConfirmationPage(groupTopic.Id.ToString(), true) {
                                    RemoveTopicPage = PopPage,
                                    TopicTitle = groupTopic.Headline
                                });
                            });
                        }
                    });
            } else {
                DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("Error"),
                    Localize.GetString("group_confirmation_alert_did_not_found_topic"), "Ok");
            }

            // Hidden as soon as the alert call returns; any push happens later, in the selection
            // callback.
            TopicDefaultCollectionViewContainer.SetLoadingView(false);
        }

        public Task<bool> OnKeyboardEnterClicked(string typedText) {
            // Empty text, or no topics loaded yet, brings back the full list, but only when a
            // filter is active.
            if (string.IsNullOrWhiteSpace(typedText) || !topicsCopy.Any()) {
                if (searchNeedReset) {
                    TopicDefaultCollectionViewContainer.SetItemSource(new ObservableCollection<RealmObject>(topicsCopy));
                    searchNeedReset = false;
                    TopicDefaultCollectionViewContainer.IsRefreshEnabled = true;
                }

                return Task.FromResult(true);
            }
            
            // 20.06.2021: Trim space at end, because some barcode scanner add this
            string typedTextCleaned = Regex.Replace(typedText, @"[ \t]+$", "");
            
            // Matches a case-insensitive substring of the headline or the exact Id text, so "abc "
            // is trimmed to "abc" and matches "ABC Basics".
            var results = topicsCopy.Where(i => i.Headline.ToLower().Contains(typedTextCleaned.ToLower()) || i.Id.ToString() == typedTextCleaned).OrderBy(i => i.Headline).AsEnumerable().ToArray();

            if (results.Any()) {
                searchResults = new ObservableCollection<RealmObject>(results);

                TopicDefaultCollectionViewContainer.SetItemSource(searchResults);
                // Scrolls back to the first result in case the list was scrolled before the
                // search.
                TopicDefaultCollectionViewContainer.GetRootCollectionView?.ScrollTo(0, -1, ScrollToPosition.MakeVisible, true);

                searchNeedReset = true;
                TopicDefaultCollectionViewContainer.IsRefreshEnabled = false;
            } else {
                // With no match the current list stays as it is, including any earlier filter.
                DependencyService.Get<IMessageHelper>().DisplayToast(Localize.GetString("search_no_match_toast"), false);
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Typing alone never filters; the list changes only when Enter is pressed.
        /// </summary>
        public Task<bool> OnKeyboardInput(string typedText) {
            return Task.FromResult(false);
        }

        /// <summary>
        /// Cancelling leaves any filter in place; only an empty Enter restores the list.
        /// </summary>
        public void OnSearchCanceled() {
        }
    }
}
