/*
 * Shows the user's survey assignments as a filterable list and starts, confirms or exports a
 * tapped one. The constructor wires a toolbar filter button and the collection container's reload
 * and tap callbacks. LoadData asks SurveyManagementManager for assignment object ids, and
 * OnSurveyOverviewLoaded looks each one up in Realm to rebuild completeList. SortList then applies
 * currentFilter to that list and either fills the container or shows the info view. A tap stores
 * the selected ids in fields that the dialog callbacks read, and SetReload lets a started survey
 * make the next OnAppearing reload.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Realms;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Manager.data.survey;
using quaveTix.Models.survey;
using quaveTix.UI.Helper;
using LocalizationPortableLib;
using quaveTix.UI.Views.CustomViews;
using quaveTix.UI.Views.CustomViews.CollectionViews;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Survey.Overview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyOverviewPageV2 : ContentPage
    {
        /// <summary>
        /// Filter codes held in currentFilter; because an int field starts at 0, a new page opens
        /// on FILTER_NOT_DONE.
        /// </summary>
        const int FILTER_NOT_DONE = 0;

        const int FILTER_ALL = 1;

        const int FILTER_DONE = 2;

        private int currentFilter;

        /// <summary>
        /// Written by ItemSelected and read by the start dialog callback, which resets both to 0
        /// and "" after any answer.
        /// </summary>
        private int selectedSurveyId;

        private string selectedSurveyObjectId;

        /// <summary>
        /// Starts true so the first OnAppearing loads; later only the SetReload callback handed to
        /// InitSurveyStart can set it again.
        /// </summary>
        private bool shouldReload = true;

        /// <summary>
        /// Unfiltered survey and threesixty assignments from the last load; each load replaces it,
        /// and SortList builds every item source from it.
        /// </summary>
        private ObservableCollection<RSurveyAssignment> completeList = new ObservableCollection<RSurveyAssignment>();

        /// <summary>
        /// Sits in the collection container only while the info view shows an error or empty
        /// message; LoadData and SortList remove it before showing data.
        /// </summary>
        private Grid infoContainer;

        private SammyInfoView sammyInfoView;

        public SurveyOverviewPageV2()
        {
            InitializeComponent();
            Title = Localize.GetString("ModuleSurvey");
            ToolbarItem item = new ToolbarItem {
                Priority = 0, IconImageSource = "ic_filter_list_white.png",
                Command = new Command(DisplayFilterActionSheet)
            };
            ToolbarItems.Add(item);
            var dataTemplate = new SurveyOverviewDataTemplate();
            DefaultCollectionViewContainer.SetDataTemplate(dataTemplate);
            // The container calls LoadData on a reload request and ItemSelected with the tapped
            // item's object id.
            DefaultCollectionViewContainer.SetReloadCallback(LoadData);
            DefaultCollectionViewContainer.SetTapCallback(ItemSelected);
            infoContainer = new Grid();
            sammyInfoView = new SammyInfoView(infoContainer);
            // The container holds infoContainer from the start, so the first LoadData finds it,
            // hides it and removes it.
            DefaultCollectionViewContainer.Children.Add(infoContainer);
        }

        /// <summary>
        /// The flag is cleared only after LoadData completes, so later appearances skip loading
        /// unless SetReload(true) ran in between.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (shouldReload)
            {
                await LoadData();
                shouldReload = false;
            }
        }

        private async Task LoadData()
        {
            if (DefaultCollectionViewContainer.Children.Contains(infoContainer))
            {
                sammyInfoView.Hide();
                DefaultCollectionViewContainer.Children.Remove(infoContainer);
            }
            DefaultCollectionViewContainer.SetLoadingView(true);
            // OnSurveyOverviewLoaded is handed in as the callback that receives the ids; the
            // loading view is hidden again once this await returns.
            await SurveyManagementManager.Instance.LoadSurveyOverview(OnSurveyOverviewLoaded);
            DefaultCollectionViewContainer.SetLoadingView(false);
        }

        /// <summary>
        /// Builds a fresh completeList from the given ids. Example: for ids a, b, c, where b is not
        /// in Realm and c has another type, only a is kept. With null or empty ids the info view
        /// shows errorMsg when errorOccured, otherwise the nothing-to-do text, with LoadData as its
        /// retry action.
        /// </summary>
        private void OnSurveyOverviewLoaded(System.Collections.Generic.List<string> surveyItemsObjectIds, bool errorOccured, string errorMsg)
        {
            completeList = new ObservableCollection<RSurveyAssignment>();
            if (surveyItemsObjectIds != null && surveyItemsObjectIds.Any())
            {
                var realm = DBManager.GetInstance();
                foreach (var itemsObjectId in surveyItemsObjectIds)
                {
                    var currentSurveyItem = realm.Find<RSurveyAssignment>(itemsObjectId);
                    if (currentSurveyItem != null)
                    {
                        if (currentSurveyItem.type == "survey" || currentSurveyItem.type == "threesixty")
                        {
                            completeList.Add(currentSurveyItem);
                        }
                    }
                }
                // Reached even when every id was skipped; SortList then shows the nothing-to-do
                // view.
                SortList();
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => { DefaultCollectionViewContainer.SetLoadingView(false); });
                DefaultCollectionViewContainer.Children.Add(infoContainer);
                if (errorOccured)
                {
                    sammyInfoView?.Show(errorMsg, false, LoadData);
                }
                else
                {
                    sammyInfoView?.Show(Localize.GetString("survey_overiew_nothing_to_do"), true, LoadData);
                }
            }
        }
        
        /// <summary>
        /// Ignores ids that are not in Realm or no longer valid. Items that are not done open the
        /// start dialog under their own name. Done threesixty items awaiting confirmation open the
        /// confirm dialog only for the user whose Id equals cuId. Other done items open the PDF
        /// dialog, unless they are anonymous or a threesixty item has another confirm state.
        /// </summary>
        private void ItemSelected(string objectId)
        {
            var surveyItem = DBManager.GetInstance().Find<RSurveyAssignment>(objectId);

            if (surveyItem == null)
                return;

            if (!surveyItem.IsValid)
                return;

            // Stored before any dialog opens, because the dialog callbacks read these fields
            // rather than surveyItem.
            selectedSurveyId = surveyItem.id;
            selectedSurveyObjectId = surveyItem.ObjectId;

            if (surveyItem.status != "done")
            {
                var message = Localize.GetString("survey_overview_start_survey");
                var startButton = Localize.GetString("common_label_start");
                var cancelButton = Localize.GetString("Cancel");
                InitStartDialog(surveyItem.name, message, startButton, cancelButton);
                return;
            }

            string type = surveyItem.type;
            if (type != null)
            {
                if (type == "threesixty")
                {
                    if (surveyItem.confirmState == "open" && surveyItem.status == "done")
                    {
                        var currentUser = new UserManager().GetUser();
                        if (currentUser != null && surveyItem.cuId == currentUser.Id)
                        {
                            var title = Localize.GetString("survey_overview_confirm_dialog_title");
                            var message = Localize.GetString("survey_overview_confirm_dialog_msg");
                            var positiveAction = Localize.GetString("Yes");
                            var negativeAction = Localize.GetString("No");
                            // The confirm question reuses InitStartDialog, so answering Yes runs
                            // InitSurveyStart with the stored ids, just like starting a survey.
                            InitStartDialog(title, message, positiveAction, negativeAction);
                        }
                        else
                        {
                            DependencyService.Get<IMessageHelper>().DisplayToast(
                                Localize.GetString("survey_overview_another_user_has_to_confirm"), true);
                        }
                    }
                    else
                    {
                        // The PDF dialog is offered only for the confirm states none, confirmed
                        // and notconfirmed, and never for an anonymous assignment.
                        if (!(surveyItem.confirmState == "none" ||
                              surveyItem.confirmState == "confirmed" ||
                              surveyItem.confirmState == "notconfirmed") || surveyItem.anonymous)
                            return;

                        InitPrintPdfDialog(surveyItem.id);
                    }
                }
                else if (type == "survey")
                {
                    if (surveyItem.status != "done") return;

                    if (!surveyItem.anonymous)
                    {
                        InitPrintPdfDialog(surveyItem.id);
                    }
                }
            }
        }

        /// <summary>
        /// The callback's second argument is cast to bool and is true for the positive button. If
        /// true, taps are blocked, the loading view shows, and InitSurveyStart either returns a
        /// page to push modally or an error to show. Whatever the answer, loading is hidden
        /// afterwards, taps are re-enabled and the stored selection is reset.
        /// </summary>
        void InitStartDialog(string title, string msg, string positiveAction, string negativeAction)
        {
            DependencyService.Get<IMessageHelper>().DisplayAlert(title, msg, positiveAction, negativeAction, async (s, startSurvey) =>
            {
                if ((bool) startSurvey)
                {
                    DefaultCollectionViewContainer.SetUserMayTap(false);
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        DefaultCollectionViewContainer.SetLoadingView(true);
                    });
                    var (page, error) = await SurveyManagementManager.Instance.InitSurveyStart<RSurveyAssignment>(selectedSurveyId, 
                        selectedSurveyObjectId, SetReload);
                    if (page != null)
                    {
                        await Navigation.PushModalAsync(page);
                        
                    }
                    else
                    {
                        ShowErrorMsg(error);
                    }
                }

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    DefaultCollectionViewContainer.SetLoadingView(false);
                });
                DefaultCollectionViewContainer.SetUserMayTap(true);
                selectedSurveyObjectId = "";
                selectedSurveyId = 0;
            });
        }

        /// <summary>
        /// If the user chooses Ok, iOS pushes an AttachmentDisplayPage for the survey. Android
        /// downloads the PDF and either opens it in an external app or shows response.Message as an
        /// error. On any other platform nothing happens.
        /// </summary>
        private void InitPrintPdfDialog(int surveyId)
        {
            DependencyService.Get<IMessageHelper>().DisplayAlert(
                Localize.GetString("survey_overview_printf_pdf_title"),
                null,
                "Ok", Localize.GetString("Cancel"),
                async (s, createPdf) =>
                {
                    if ((bool) createPdf)
                    {
                        switch (Device.RuntimePlatform)
                        {
                            case Device.iOS:
                                var page = new AttachmentDisplayPage(surveyId, false);
                                await Navigation.PushAsync(page);
                                break;
                            case Device.Android:
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    DefaultCollectionViewContainer.SetLoadingView(true);
                                });
                                var response = await SurveyManagementManager.Instance.DownloadPdf(surveyId);
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    DefaultCollectionViewContainer.SetLoadingView(false);
                                });
                                if (response.Success)
                                {
                                    // On success response.Message is passed as the file argument,
                                    // alongside the PDF mime type.
                                    DependencyService.Get<IHandleFileIntent>().OpenExternalAppByMimeType(
                                        MimeTypeHelper.GetMimeType(".pdf"), response.Message);
                                }
                                else
                                {
                                    MainThread.BeginInvokeOnMainThread(() =>
                                    {
                                        DependencyService.Get<IMessageHelper>()
                                            .DisplayAlert(Localize.GetString("Error"), response.Message,
                                                "Ok");
                                    });

                                }
                                break;
                        }
                    }
                });
        }

        private void SetReload(bool reload)
        {
            shouldReload = reload;
        }

        /// <summary>
        /// A message containing the phrase "got more than one response" gets two spaces and a
        /// localized handling hint appended. A null or blank message is shown unchanged.
        /// </summary>
        private void ShowErrorMsg(string msg)
        {
            if (!string.IsNullOrWhiteSpace(msg) && msg.Contains("got more than one response"))
            {
                msg += "  " + Localize.GetString("survey_get_more_than_one_response_handling");
            }

            MainThread.BeginInvokeOnMainThread(() =>
            {
                DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("common_label_warning"), msg,
                    "Ok", string.Empty);
            });
        }

        private void DisplayFilterActionSheet()
        {
            // The button order is All, Done, Open; the callback maps them back to filter codes by
            // comparing the localized texts.
            var buttons = new[]
            {
                Localize.GetString("survey_overview_filter_all"),
                Localize.GetString("common_label_done"),
                Localize.GetString("common_label_open")
            };

            DependencyService.Get<IMessageHelper>().DisplayActionSheet(
                Localize.GetString("checklist_filter_headline"),
                Localize.GetString("Cancel"),
                null, buttons, selection =>
                {
                    if (selection != Localize.GetString("Cancel"))
                    {
                        // All maps to FILTER_ALL and Done to FILTER_DONE; any other text,
                        // including Open, falls back to FILTER_NOT_DONE.
                        currentFilter = selection.Equals(
                            Localize.GetString("survey_overview_filter_all"))
                            ? FILTER_ALL
                            : selection.Equals(Localize.GetString("common_label_done"))
                                ? FILTER_DONE
                                : FILTER_NOT_DONE;
                        SortList();
                    }
                });
        }

        /// <summary>
        /// Removes the info view, sets the item source for currentFilter and, if the result is
        /// empty, shows the nothing-to-do message with LoadData as its retry action.
        /// </summary>
        private void SortList()
        {
            if (DefaultCollectionViewContainer.Children.Contains(infoContainer))
            {
                sammyInfoView.Hide();
                DefaultCollectionViewContainer.Children.Remove(infoContainer);
            }
            
            if (currentFilter == FILTER_ALL)
            {
                DefaultCollectionViewContainer.SetItemSource(
                    new ObservableCollection<RealmObject>(completeList));
            }
            else if (currentFilter == FILTER_DONE)
            {
                // Done means done surveys, plus done threesixty assignments whose confirmState is
                // not open; those still open for confirmation count as not done.
                var filteredCollection = completeList.Where((arg) => 
                    (arg.status == "done" && arg.type == "survey") ||
                    (arg.status == "done" && arg.type == "threesixty" && arg.confirmState != "open"));
                DefaultCollectionViewContainer.SetItemSource(
                    new ObservableCollection<RealmObject>(filteredCollection));
            }
            else
            {
                // Not done keeps open or started items, and done threesixty items awaiting
                // confirmation, whose end is today or later. DateTime.Today is midnight, so an
                // item ending at any time today stays, while one that ended yesterday is dropped.
                DateTime today = DateTime.Today;
                try
                {
                    // The try covers the whole lazy query; Where runs only when the
                    // ObservableCollection is built inside it. An end date that does not parse
                    // reads as 0001-01-01, so only that item is dropped.
                    var filteredCollection = completeList.Where((arg) =>
                            (arg.status == "open" || arg.status == "started" ||
                             (arg.status == "done" && arg.type == "threesixty" && arg.confirmState == "open")) &&
                    DateFormatter.ParseStringToDateTime(arg.end, "yyyy-MM-dd HH:mm:ss") >= today);
                    DefaultCollectionViewContainer.SetItemSource(
                        new ObservableCollection<RealmObject>(filteredCollection));
                }
                catch (Exception)
                {
                    // Any exception in the query empties the list, which then triggers the
                    // nothing-to-do view below.
                    DefaultCollectionViewContainer.SetItemSource(
                        new ObservableCollection<RealmObject>());
                }
            }

            // The check reads back the source just set, so every filter branch ends in either the
            // list or the info view.
            if (!DefaultCollectionViewContainer.GetItemSource().Any())
            {
                Device.BeginInvokeOnMainThread(() => {
                    DefaultCollectionViewContainer.SetLoadingView(false);
                    DefaultCollectionViewContainer.Children.Add(infoContainer);
                    sammyInfoView?.Show(Localize.GetString("survey_overiew_nothing_to_do"), true, LoadData);
                });
                return;
            }
            Device.BeginInvokeOnMainThread(() => { DefaultCollectionViewContainer.SetLoadingView(false); });
        }
    }
}
