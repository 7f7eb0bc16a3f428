/*
 * Loads the user's suggestions that are in work, optionally limited to one place, and exposes them
 * as a single group for a grouped list. RefreshCommand drives the load: it disables the toolbar
 * through the injected action, raises the busy flags, runs LoadSuggestions and then restores
 * everything, logging any exception. LoadSuggestions asks SuggestionManager to refresh from the
 * server, then reads the stored rows from the Realm database and resolves a place path and a
 * category name for each. Tapping an item forwards it to the handler given to
 * SetSuggestionTappedEvent.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LocalizationPortableLib;
using Realms;
using quaveTix.Core;
using quaveTix.Manager;
using quaveTix.Manager.Api.Response;
using quaveTix.Models.suggestion;
using quaveTix.UI.Helper;
using quaveTix.UI.Models;
using Xamarin.Forms;

namespace quaveTix.UI.ViewModel
{
    public class SuggestionOverviewViewModel : BaseViewModel
    {
        private ObservableCollection<SuggestionGroup> suggestions;

        private bool noSuggestionsFound;

        private bool isRefreshing;

        private Action<bool> onEnableToolbar;

        private string placeObjectId;

        EventHandler<SuggestionItem> suggestionTappedEvent;

        public ICommand OnSuggestionTapped { get; set; }

        /// <summary>
        /// A blank placeObjectId falls back to the globally selected place, if one is selected.
        /// Otherwise it stays blank and no place filter is applied.
        /// </summary>
        public SuggestionOverviewViewModel(string placeObjectId)
        {
            Suggestions = new ObservableCollection<SuggestionGroup>();
            OnSuggestionTapped = new Command<SuggestionItem>(SuggestionTapped);
            this.placeObjectId = placeObjectId;
            if (String.IsNullOrWhiteSpace(placeObjectId) && GlobalSettings.Instance.IsCurrentlyAPlaceSelected)
            {
                this.placeObjectId = GlobalSettings.Instance.CurrentPlaceObjectId;
            }
        }

        /// <summary>
        /// Returns the first category whose kcId equals id, or null when none matches.
        /// </summary>
        private RSuggestionCategory GetCategory(Realm realm, string id)
        {
            return realm.All<RSuggestionCategory>().FirstOrDefault(c => c.kcId.Equals(id));
        }

        private void SuggestionTapped(SuggestionItem suggestionItem)
        {
            // Does nothing when no handler has been set.
            this.suggestionTappedEvent?.Invoke(this, suggestionItem);
        }

        /// <summary>
        /// Replaces any earlier handler instead of adding to it.
        /// </summary>
        public void SetSuggestionTappedEvent(EventHandler<SuggestionItem> eventHandler)
        {
            this.suggestionTappedEvent = eventHandler;
        }

        /// <summary>
        /// RefreshCommand calls this action before and after loading, so it must be set before the
        /// command runs.
        /// </summary>
        public void SetEnableToolbarAction(Action<bool> onEnableToolbar)
        {
            this.onEnableToolbar = onEnableToolbar;
        }

        private async Task LoadSuggestions()
        {
            HasNoSuggestionsFound = false;
            // The server result is used only for its Success flag and message. The list itself
            // always comes from the database query below, so stored rows still show when the
            // request fails.
            SamResponse response = await SuggestionManager.Instance.LoadSuggestionsInWork(true);
            IQueryable<RSuggestion> suggestionsInWork = SuggestionManager.Instance.LoadSuggestionsInWorkFromDb();

            // Only a failed request combined with an empty database ends in the error alert and
            // the empty state. A failure with stored rows falls through and shows those rows.
            if (!response.Success && !suggestionsInWork.Any())
            {
                DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("Error"), response.Message, "Ok", null);
                HasNoSuggestionsFound = true;
                return;
            }

            var group = new SuggestionGroup();

            Realm realm = DBManager.GetInstance();
            if (!String.IsNullOrWhiteSpace(placeObjectId))
            {
                RPlace currentPlace = realm.Find<RPlace>(placeObjectId);
                if (currentPlace != null)
                {
                    // If pId does not parse, placeId stays 0 and the filter keeps only suggestions
                    // whose usAreaId is 0.
                    int.TryParse(currentPlace.pId, out int placeId);
                    suggestionsInWork = suggestionsInWork.Where(s => s.usAreaId == placeId);
                }
            }

            foreach (RSuggestion suggestion in suggestionsInWork)
            {
                // Places are matched by comparing the pId text with the numeric area id turned
                // into a string; for example, area 12 matches pId "12". A missing place or
                // category becomes an empty string in the item.
                RPlace place = realm.All<RPlace>().FirstOrDefault(p => p.pId == suggestion.usAreaId.ToString());
                RSuggestionCategory category = GetCategory(realm, suggestion.usCategorie.ToString());
                if (category == null)
                {
                    category = GetCategory(realm, suggestion.usCategorie.ToString());
                }

                var suggestionItem = new SuggestionItem
                {
                    ObjectId = suggestion.ObjectId,
                    Description = suggestion.usTitle,
                    Date = suggestion.ptaCreated,
                    Place = place != null ? place.FullPath : string.Empty,
                    Category = category != null ? category.kcName : string.Empty
                };

                group.Add(suggestionItem);
            }

            // The whole collection is replaced instead of edited, so the setter's notification
            // rebinds the list.
            Suggestions = new ObservableCollection<SuggestionGroup> { group };
            // This re-runs the possibly filtered query; an empty result turns on the
            // no-suggestions message.
            HasNoSuggestionsFound = !suggestionsInWork.Any();
        }

        /// <summary>
        /// Each read of this property builds a new Command instance.
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                return new Command(async () =>
                {
                    onEnableToolbar(false);
                    IsRefreshing = true;
                    IsBusy = true;
                    // The busy flags are raised before this 100 ms pause, so bound views can show
                    // them before loading begins.
                    await Task.Delay(100);

                    try
                    {
                        // Exceptions are logged by message only. The flags and toolbar are
                        // restored either way, because the reset follows the catch.
                        await LoadSuggestions();
                    }
                    catch (Exception e)
                    {
                        Logger.WriteLine(e.Message);
                    }

                    IsRefreshing = false;
                    IsBusy = false;
                    onEnableToolbar(true);
                });
            }
        }

        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                isRefreshing = value;
                RaisePropertyChanged(nameof(IsRefreshing));
            }
        }

        public ObservableCollection<SuggestionGroup> Suggestions
        {
            get => suggestions;
            set
            {
                suggestions = value;
                RaisePropertyChanged(nameof(Suggestions));
            }
        }

        public bool HasNoSuggestionsFound
        {
            get => noSuggestionsFound;
            set
            {
                noSuggestionsFound = value;
                RaisePropertyChanged(nameof(HasNoSuggestionsFound));
            }
        }

        /// <summary>
        /// The indicator size is 100 on iOS and 40 on every other platform.
        /// </summary>
        public double ActivityIndicatorSize => Device.RuntimePlatform == Device.iOS ? 100 : 40;

        public string NoSuggestionsFound => Localize.GetString("suggestion_no_suggestions_found");

        public string Title => Localize.GetString("suggestion_submodule_my_suggestions");

        public string LoadingMessage => Localize.GetString("common_message_loading_data");
    }
}
