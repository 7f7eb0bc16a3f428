using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Models.Measures;
using quaveTix.UI.Views.Measures;
using quaveTix.UI.ViewModel.Survey;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Survey
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyMeasureView : ContentView
    {
        private readonly SurveyMeasureViewModel viewModel;

        private readonly Action<bool> showLoadingView;
        private readonly Action<string, string> onSaveMeasureUserResponse;
        private readonly Action<string> onDeleteMeasureRelation;

        /// <summary>
        /// View which displays Measure items in a list below a text element (Edge measure).
        /// </summary>
        /// <param name="answerId">OID of related question paper</param>
        /// <param name="onSaveMeasureUserResponse">callback for storing a relation between the survey and Measure (OID)</param>
        /// <param name="onDeleteMeasureRelation">callback for removing a relation between survey and Measure (OID)</param>
        /// <param name="showLoadingView">global indicator for busy app</param>
        /// <param name="measures">list of existing measures</param>
        /// <param name="isReadonly">controls the visibility of Measure tools</param>
        public SurveyMeasureView(string answerId, Action<string, string> onSaveMeasureUserResponse, Action<string> onDeleteMeasureRelation, Action<bool> showLoadingView, IEnumerable<RMeasureDetail> measures, bool isReadonly)
        {
            InitializeComponent();

            ClassId = answerId;
            this.onDeleteMeasureRelation = onDeleteMeasureRelation;
            this.onSaveMeasureUserResponse = onSaveMeasureUserResponse;
            this.showLoadingView = showLoadingView;
            viewModel = new SurveyMeasureViewModel(isReadonly);
            BindingContext = viewModel;

            // Existing measures are added through the same method as new ones, so the list height
            // is sized from the start.
            foreach (var item in measures)
            {
                AddMeasureItemToListView(item);
            }
        }

        /// <summary>
        /// Asks for confirmation and opens the Measure view for creating a new Measure document.
        /// </summary>
        public void OnAddMeasureTapped(object sender, EventArgs args)
        {
            DependencyService.Get<IMessageHelper>().DisplayAlert(
                Localize.GetString("survey_add_measure_dialog_title"),
                Localize.GetString("survey_add_measure_dialog_desc"),
                Localize.GetString("Yes"), Localize.GetString("Cancel"),
                Handle_MeasureDialogSelection, false);
        }

        private async System.Threading.Tasks.Task Handle_MeasureDialogSelection(object sender, bool addMeasure)
        {
            if (addMeasure)
            {
                // param 'answerId' used as measure document ID is not needed to be cross-referenced
                var measurePage = new MeasurePage("", null, "tmpSurvey", 1, false);
                measurePage.SetUploadFinishedCallback(MeasureUploadedCallback);

                await Navigation.PushAsync(measurePage);
                // The flag is set after the await, so it marks a measure page as already pushed
                // onto the navigation stack.
                SurveyExecutionPage.MEASURE_PAGE_ON_STACK = true;
            }
        }

        /// <summary>
        /// Runs after the measure page uploads. A failed upload, or a measure missing from the
        /// local database, changes nothing. A created measure is added and linked to the survey. An
        /// edited one only has its title refreshed, and only if it is already listed here.
        /// </summary>
        private void MeasureUploadedCallback(string measureObjectId, bool success, bool created)
        {
            if (!success)
            {
                return;
            }

            var measure = DBManager.GetInstance().Find<RMeasureDetail>(measureObjectId);
            if (measure == null)
            {
                return;
            }

            if (created)
            {
                AddMeasureItemToListView(measure);
                // create relation between documents (survey and measure)
                onSaveMeasureUserResponse?.Invoke(ClassId, measure.ObjectId);
            }
            else
            {
                // get view cell of current selected Measure and change title
                var existingCellEntry = viewModel.MeasureListSource.FirstOrDefault(arg => arg.MeasureObjectId == measureObjectId);
                if (existingCellEntry == null)
                {
                    return;
                }

                // Begin and end refresh around the title change make the list redraw the cell with
                // the new title.
                listViewSurveyMeasures.BeginRefresh();
                existingCellEntry.Title = measure.title;
                listViewSurveyMeasures.EndRefresh();
            }
        }

        private void AddMeasureItemToListView(RMeasureDetail measure)
        {
            viewModel.MeasureListSource.Add(new SurveyMeasureViewModel.MeasureEntry { MeasureObjectId = measure.ObjectId, MeasureSamId = measure.id.ToString(), Title = measure.title });
            // Each entry is given 40 units of list height, so three measures request 120. The list
            // has no scrolling room of its own and grows with every added entry. Removing an entry
            // does not shrink it again.
            int gridSize = 40 * viewModel.MeasureListSource.Count;
            listViewSurveyMeasures.HeightRequest = gridSize;
        }

        /// <summary>
        /// Measure item selected. Calls the Measure view with selected Measure ObjectId.
        /// Selection can be removed by user.
        /// </summary>
        public void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // if there are any issues with Measure display, the selected Measure item is still removable by user
            // => passing title to meassage dialog for verifying delete selection
            string selectedMeasureTitle = "";
            // These stay empty when the tapped item is not a MeasureEntry. The delete dialog then
            // shows an empty title, and the delete looks up an empty id.
            string selectedMeasureObjectId = "";

            SurveyMeasureViewModel.MeasureEntry selectedMeasure = e.Item as SurveyMeasureViewModel.MeasureEntry;
            if (selectedMeasure != null)
            {
                selectedMeasureTitle = selectedMeasure.Title;
                selectedMeasureObjectId = selectedMeasure.MeasureObjectId;
            }

            // unselect already clicked item
            ((ListView)sender).SelectedItem = null;

            DependencyService.Get<IMessageHelper>().DisplayAlert(
                Localize.GetString("common_label_please_choose"),
                "",
                Localize.GetString("survey_measure_open_measure"),
                Localize.GetString("Cancel"),
                async (s, posAction) =>
                {
                    if (posAction)
                    {
                        showLoadingView?.Invoke(true);
                        // The short delay lets the loading indicator appear before building and
                        // pushing the measure page blocks the UI thread.
                        await System.Threading.Tasks.Task.Delay(100);

                        // The object id is read again from the tapped item instead of from
                        // selectedMeasureObjectId. If the item is not a MeasureEntry, this passes
                        // null and the page opens with no existing measure.
                        var measurePage = new MeasurePage((e.Item as SurveyMeasureViewModel.MeasureEntry)?.MeasureObjectId, null, "tmpSurvey", 1, viewModel.IsReadonly);
                        measurePage.SetUploadFinishedCallback(MeasureUploadedCallback);

                        await Navigation.PushAsync(measurePage);
                        // The loading indicator is only cleared after the push completes. If the
                        // push throws, the indicator stays shown.
                        showLoadingView?.Invoke(false);
                        SurveyExecutionPage.MEASURE_PAGE_ON_STACK = true;
                    }
                }, false, enableNegativeAction: !viewModel.IsReadonly,
                negativeAction: () =>
                {
                    DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("common_label_delete_confirmation_alert_title"), selectedMeasureTitle, Localize.GetString("delete"), Localize.GetString("Cancel"),
                        async (s, posAction) =>
                        {
                            // remove Measure relation
                            if (posAction)
                            {
                                await HandleMeasureDelete(selectedMeasureObjectId);
                            }
                        });
                }, optionalText: Localize.GetString("survey_measure_delete_measure"));
        }

        /// <summary>
        /// The relation is only removed when the measure exists locally and the "remove" update
        /// succeeds. Otherwise the list entry stays as it was.
        /// </summary>
        private async System.Threading.Tasks.Task HandleMeasureDelete(string measureObjectId)
        {
            showLoadingView?.Invoke(true);

            var measure = DBManager.GetInstance().Find<RMeasureDetail>(measureObjectId);
            if (measure != null)
            {
                var measureDeleteResult = await MeasureManager.Instance.Update(measureObjectId, "remove");
                if (measureDeleteResult.Success)
                {
                    // retrieve repsective Measure item (view cell)
                    var measureEntry = viewModel.MeasureListSource.FirstOrDefault(m => m.MeasureObjectId == measureObjectId);
                    if (measureEntry != null)
                    {
                        string measureSamId = measureEntry.MeasureSamId;
                        viewModel.MeasureListSource.Remove(measureEntry);

                        // delete relation (measure, explanation text) between survey and Measure document
                        onDeleteMeasureRelation?.Invoke(measureSamId);
                    }
                }
            }

            // This runs on every path without an exception, including when the measure is not
            // found.
            showLoadingView?.Invoke(false);
        }
    }
}
