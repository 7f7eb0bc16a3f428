/*
 * Lists ad hoc survey roots and lets the user start one. LoadData asks SurveyAdhocManager for root
 * ids, looks each id up in the Realm database, labels it started or open, and hands the list to
 * the shared collection container; an empty or failed load shows SammyInfoView with a retry
 * instead. A tap either creates a new survey or, after asking the user, reopens the existing one,
 * and then pushes the survey page modally. The shouldReload flag decides whether OnAppearing
 * reloads everything or only refreshes the status labels. SetReloadState is passed to
 * InitSurveyStart so the flag can be changed from there.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using LocalizationPortableLib;
using Realms;
using quaveTix.Core;
using quaveTix.Manager.data.survey;
using quaveTix.Models.survey;
using quaveTix.UI.Helper;
using quaveTix.UI.Views.CustomViews;
using quaveTix.UI.Views.CustomViews.CollectionViews;
using Xamarin.Forms;

namespace quaveTix.UI.Views.Survey.Overview
{
    public partial class AdhocOverviewPage : SEContentPage
    {
        /// <summary>
        /// Hosts the info view and is a child of the container only while there is nothing to list.
        /// </summary>
        readonly Grid infoContainer;
        readonly SammyInfoView sammyInfoView;
        

        /// <summary>
        /// Starts true so the first appearance does a full load, is cleared after that load, and
        /// can be set again only through SetReloadState.
        /// </summary>
        bool shouldReload = true;

        public AdhocOverviewPage() : base(true, true)
        {
            InitializeComponent();

            Title = Localize.GetString("ModuleSurveySub_adhoc");
            
            var template = new AdhocOverviewTemplate();
            
            DefaultCollectionViewContainer.SetDataTemplate(template);
            // The same LoadData is also handed to the info view as its retry action, so both paths
            // reload the list the same way.
            DefaultCollectionViewContainer.SetReloadCallback(LoadData);
            DefaultCollectionViewContainer.SetAsyncTapCallback(ItemSelected);

            infoContainer = new Grid();
            sammyInfoView = new SammyInfoView(infoContainer);

            // Added here so the info area exists from the start; LoadData removes it again before
            // each load.
            DefaultCollectionViewContainer.Children.Add(infoContainer);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // A full load runs only on the first appearance or after SetReloadState(true);
            // otherwise the items already shown are kept.
            if (shouldReload)
            {
                DefaultCollectionViewContainer.SetLoadingView(true);
                await LoadData();
                DefaultCollectionViewContainer.SetLoadingView(false);

                shouldReload = false;
            }
            else
            {
                // This pass only re-evaluates status labels, so a survey opened since the last
                // visit shows as started. It stops at the first item that is not an
                // RSurveyAdhocRoot or whose check fails.
                foreach (var realmObject in DefaultCollectionViewContainer.GetItemSource())
                {
                    if (realmObject is RSurveyAdhocRoot adhocItem)
                    {
                        var success = await CheckStatus(adhocItem);

                        if (!success)
                        {
                            break;
                        }
                    }
                    else
                    {
                        // nothing to do it is not adhoc
                        break;
                    }
                }
            }
        }

        async Task LoadData()
        {
            // Taking the info view out first keeps an old message from staying beside freshly
            // loaded items after a retry.
            if (DefaultCollectionViewContainer.Children.Contains(infoContainer))
            {
                sammyInfoView.Hide();
                DefaultCollectionViewContainer.Children.Remove(infoContainer);
            }

            // The callback receives the root ids, a success flag and a message; only a non-empty
            // id list leads to the item path.
            await SurveyAdhocManager.Instance.LoadAdhocSurveyOverview(async (list, success, msg) =>
            {
                var items = new ObservableCollection<RSurveyAdhocRoot>();

                if (list != null && list.Any())
                {
                    var realm = DBManager.GetInstance();

                    foreach (var id in list)
                    {
                        // Ids with no matching local object are skipped silently.
                        var adhocItem = realm.Find<RSurveyAdhocRoot>(id);

                        if (adhocItem != null)
                        {
                            // A failed status check stops the loop, but the items collected so far
                            // are still shown. With ids 5, 7 and 9 and a failure at 7, only 5 is
                            // listed.
                            var statusSuccess = await this.CheckStatus(adhocItem);

                            if (!statusSuccess)
                            {
                                break;
                            }

                            items.Add(adhocItem);
                        }
                    }

                    // Wrapped as RealmObject because the container's item source is typed that
                    // way; OnAppearing casts back to RSurveyAdhocRoot.
                    DefaultCollectionViewContainer.SetItemSource(new ObservableCollection<RealmObject>(items));

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DefaultCollectionViewContainer.SetLoadingView(false);
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DefaultCollectionViewContainer.SetLoadingView(false);
                    });
                    
                    // The info container is put back only here, in the empty branch, so it never
                    // sits next to a list.
                    DefaultCollectionViewContainer.Children.Add(infoContainer);

                    // A failed load shows the manager's message; a successful but empty load shows
                    // the nothing-to-do text. Both offer LoadData as a retry.
                    if (!success)
                    {
                        sammyInfoView?.Show(msg, false, LoadData);
                    }
                    else
                    {
                        sammyInfoView?.Show(Localize.GetString("survey_overiew_nothing_to_do"), true, LoadData);
                    }
                }
            });
        }

        /// <summary>
        /// Resolves true once StatusValue is set. On an exception it resolves false only after the
        /// user dismisses the alert, so callers wait on the dialog before stopping their loops.
        /// </summary>
        async Task<bool> CheckStatus(RSurveyAdhocRoot adhocItem)
        {
            var tcs = new TaskCompletionSource<bool>();

            try
            {
                var adhocAlreadyOpened = SurveyAdhocManager.Instance.IsAdhocSurveyAlreadyCreated(adhocItem.id) != null;
                adhocItem.StatusValue = adhocAlreadyOpened ? Localize.GetString("common_label_started") : Localize.GetString("common_label_open");
                tcs.SetResult(true);
            }
            catch (Exception e)
            {
                DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("Error"), 
                    e.Message, 
                    "Ok", 
                    null,
                    completedSelectButton =>
                    {
                        tcs.SetResult(false);
                    });
            }

            return await tcs.Task;
        }

        /// <summary>
        /// Looks the tapped object up again by objectId; a missing or no longer valid object is
        /// ignored without showing the loading view.
        /// </summary>
        async Task ItemSelected(string objectId)
        {
            var realm = DBManager.GetInstance();

            var adhocSurvey = realm?.Find<RSurveyAdhocRoot>(objectId);
            
            if (adhocSurvey == null || !adhocSurvey.IsValid)
            {
                return;
            }
            
            Device.BeginInvokeOnMainThread(() =>
            {
                DefaultCollectionViewContainer.SetLoadingView(true);
            });

            try
            {
                var alreadyOpenSurveyAdhoc = SurveyAdhocManager.Instance.IsAdhocSurveyAlreadyCreated(adhocSurvey.id);
                var shouldOpenSurveyCreated = true;

                // The user is asked only when a created survey already exists for this root.
                if (alreadyOpenSurveyAdhoc != null)
                {
                    shouldOpenSurveyCreated = await ShowAdhocAlreadyCreatedDialog(alreadyOpenSurveyAdhoc.ObjectId);
                }

                // Either there is no existing survey, or the user chose to create a new one (the
                // dialog has already cleared the old entries); otherwise the existing survey is
                // reopened.
                if (alreadyOpenSurveyAdhoc == null || shouldOpenSurveyCreated)
                {
                    await HandleCreateNewOne(adhocSurvey.id);
                }
                else
                {
                    Logger.WriteLine(".......Start already existing survey (RSurveyAdhocCreated).......");
                    await Start<RSurveyAdhocCreated>(alreadyOpenSurveyAdhoc.id, alreadyOpenSurveyAdhoc.ObjectId);
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    DefaultCollectionViewContainer.SetLoadingView(false);
                });
            }
            catch (Exception e)
            {
                // This also catches an exception from clearing the database in the dialog; the
                // loading view is hidden only after the alert is dismissed.
                DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("Error"), 
                    e.Message, 
                    "Ok", 
                    null,
                    completedSelectButton =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DefaultCollectionViewContainer.SetLoadingView(false);
                        });
                    });
            }
        }

        /// <summary>
        /// A failed response or one without an ObjectId shows an error and starts nothing. If the
        /// created object is not found locally, the method returns without a message.
        /// </summary>
        async Task HandleCreateNewOne(int adhocRootId)
        {
            var response = await SurveyAdhocManager.Instance.CreateAdhocSurvey(adhocRootId);

            if (!response.Success)
            {
                ShowErrorMsg(response.Message);
                return;
            }

            if (response.ObjectId == null)
            {
                ShowErrorMsg(response.Message + " response data is null");
                return;
            }

            var surveyAdhocCreated = DBManager.GetInstance().Find<RSurveyAdhocCreated>(response.ObjectId);
            if (surveyAdhocCreated != null)
            {
                await Start<RSurveyAdhocCreated>(surveyAdhocCreated.id, surveyAdhocCreated.ObjectId);
                Logger.WriteLine(".......Start new created survey (RSurveyAdhocCreated).......");
            }
        }

        /// <summary>
        /// InitSurveyStart returns either a page to show or a localized error text; SetReloadState
        /// lets the started survey mark this list for a full reload.
        /// </summary>
        async Task Start<T>(int id, string objectId) where T : RealmObject
        {
            var(page, localizedString) = await SurveyManagementManager.Instance.InitSurveyStart<T>(id, objectId, null, SetReloadState);
            
            if (page != null)
            {
                await Navigation.PushModalAsync(page);
            }
            else
            {
                ShowErrorMsg(localizedString);
            }
        }

        /// <summary>
        /// The alert is not awaited and its button callback does nothing.
        /// </summary>
        static void ShowErrorMsg(string msg)
        {
            DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("Error"), 
                msg, 
                "Ok", 
                null,
                buttonSelected =>
                {
                    
                });
        }
        
        /// <summary>
        /// Resolves true for "create new one" only after the existing entries are cleared; a
        /// failure while clearing becomes an exception for the awaiting caller. "open existing"
        /// resolves false.
        /// </summary>
        static Task<bool> ShowAdhocAlreadyCreatedDialog(string objectId)
        {
            var tcs = new TaskCompletionSource<bool>();

            DependencyService.Get<IMessageHelper>().DisplayAlert("Info",
                Localize.GetString("survey_adhoc_already_opened_info"),
                Localize.GetString("survey_adhoc_create_new_one_selection"),
                Localize.GetString("survey_adhoc_open_existing_selection"),
                positiveSelection =>
                {
                    if (positiveSelection)
                    {
                        try
                        {
                            SurveyManagementManager.Instance.ClearAdhocDatabaseEntries(objectId);
                            tcs.SetResult(true);
                        }
                        catch (Exception e)
                        {
                            tcs.SetException(e);
                        }
                    }
                    else
                    {
                        tcs.SetResult(false);
                    }
                });

            return tcs.Task;
        }

        void SetReloadState(bool reload)
        {
            shouldReload = reload;
        }
    }
}
