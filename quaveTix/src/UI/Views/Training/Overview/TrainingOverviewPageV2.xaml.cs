/*
 * Shows the user's training instructions as a sorted, filterable list and starts the one the user
 * picks. LoadData asks InstructionManager for object ids, resolves them in Realm on the main
 * thread, sorts them and binds them to the collection view. A tap, or an "instruction_selected"
 * message, goes through HandleStartInstruction, which checks the instruction and offers an action
 * sheet leading to Start or HandlePreComment. The pageAppeared field and the static PageLoaded and
 * GroupConfirmationPageHasToBePushed fields decide, on each OnAppearing, whether to reload, wait
 * briefly, or only signal that the page is ready.
 */
using System;
using quaveTix.Core;
using System.Threading.Tasks;
using Realms;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using quaveTix.Models.Training;
using quaveTix.UI.Helper;
using quaveTix.UI.Views.Comment;
using quaveTix.UI.Views.Training.GroupConfirmation;
using Xamarin.Forms.Xaml;
using quaveTix.UI.Views.CustomViews.CollectionViews;
using quaveTix.UI.Views.Training.Templates;
using quaveTix.UI.Views.Training.v2;
using LocalizationPortableLib;
using quaveTix.Manager;
using quaveTix.Manager.data.comment;

namespace quaveTix.UI.Views.Training.Overview {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrainingOverviewPageV2 : ContentPage {
        
        #region members & fields

        /// <summary>
        /// Full sorted list from the last load; filters always start from it, so choosing a new
        /// filter never narrows an already filtered view. After a load it is the same collection
        /// object as instructions.
        /// </summary>
        private ObservableCollection<RealmObject> allInstructions;
        /// <summary>
        /// Sorted list from the last load. SelectInstruction looks items up here, so scroll indexes
        /// refer to this order even after a filter has swapped the displayed source.
        /// </summary>
        private ObservableCollection<RealmObject> instructions;
        /// <summary>
        /// Filter labels are matched against the action sheet selection by plain string equality in
        /// FilterList, so each label has to localize to a distinct text; on a clash, the earlier
        /// branch in FilterList wins.
        /// </summary>
        private readonly string filterAll = Localize.GetString("instruction_filter_show_all");
        private readonly string filterStartAble = Localize.GetString("instruction_filter_can_start");
        private readonly string filterNotStartable = Localize.GetString("instruction_filter_can_not_start");
        private readonly string filterLastChance = Localize.GetString("instruction_status_last_chance");
        private readonly string filterNoChance = Localize.GetString("instruction_status_nochance");
        private readonly string filterDone = Localize.GetString("instruction_filter_done");

        private CommentPage commentPage;
        /// <summary>
        /// One-shot id of an instruction to highlight after the next successful load;
        /// SelectInstruction clears it whether or not the instruction was found.
        /// </summary>
        private string InstructionId { get; set; }

        /// <summary>
        /// Completed by this page once the list is ready, then set to null, so a later load cannot
        /// call SetResult on the same source twice, which TaskCompletionSource rejects with an
        /// exception.
        /// </summary>
        public static TaskCompletionSource<bool> PageLoaded;
        /// <summary>
        /// Set after the first load from OnAppearing and reset in Start after the execution page is
        /// pushed, so returning from an execution reloads the list.
        /// </summary>
        private bool pageAppeared;

        /// <summary>
        /// While true, OnAppearing skips loading and only shows the loading view briefly; the group
        /// callback in Start resets it after pushing the confirmation page.
        /// </summary>
        public static bool GroupConfirmationPageHasToBePushed;

        #endregion

        #region constructor

        public TrainingOverviewPageV2(string instructionId = null){
            InitializeComponent();
            Title = Localize.GetString("instruction_overview_page_title");
            InstructionId = instructionId;
            
            // Toolbar button that opens the filter action sheet over allInstructions.
            var filterItem = new ToolbarItem
            {
                Priority = 0,
                IconImageSource = "ic_filter_list_white.png",
                Command = new Command(DisplayFilterActionSheet)
            };
            
            ToolbarItems.Add(filterItem);
            
            // Wires the container: a tap passes the item's object id to HandleStartInstruction,
            // and a reload request calls LoadData.
            var template = new TrainingOverviewTemplate();
            DefaultCollectionViewContainer.SetDataTemplate(template);
            DefaultCollectionViewContainer.SetTapCallback(HandleStartInstruction);
            DefaultCollectionViewContainer.SetReloadCallback(LoadData);
        }

        #endregion

        #region override methods

        protected override async void OnAppearing(){
            base.OnAppearing();
            
            // we need this subscription to be able to display the opted group training in this page
            MessagingCenter.Subscribe<ExternalAppStartManager, string>(this, "instruction_selected", 
                (s, objectId) => {
                    HandleStartInstruction(objectId);
                }
            );

            // Case order matters: first appearance with no pending group confirmation loads data,
            // a pending group confirmation only shows the loading view for one second, and any
            // other return just signals PageLoaded without reloading.
            if(!pageAppeared && !GroupConfirmationPageHasToBePushed){
                await LoadData();
                pageAppeared = true;
            }else if(GroupConfirmationPageHasToBePushed){
                DefaultCollectionViewContainer.SetLoadingView(true);
                await Task.Delay(1000);
                DefaultCollectionViewContainer.SetLoadingView(false);
            }
            else{
                PageLoaded?.SetResult(true);
                PageLoaded = null;
            }
        }

        protected override void OnDisappearing(){
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<ExternalAppStartManager, string>(this, "instruction_selected");
        }

        #endregion
        
        #region Private Methods

        /// <summary>
        /// Loads the list. The success and error callbacks are marshalled to the main thread
        /// because they touch the Realm instance and the UI.
        /// </summary>
        private async Task LoadData(){

            DefaultCollectionViewContainer.SetLoadingView(true);

            await InstructionManager.Instance.LoadForUI(
                objectIdsLoaded: objectIds => {
                    MainThread.BeginInvokeOnMainThread(()=>{
                        // create a realm instance and search for the instruction objects with the given ids
                        Realm realm = DBManager.GetInstance();
                        // Without a Realm instance, the list and PageLoaded stay untouched; the
                        // loading view is hidden by the call at the end of LoadData.
                        if (realm == null){
                            return;
                        }
            
                        instructions = new ObservableCollection<RealmObject>();
                        // Ids with no matching RInstruction are skipped, so the list can be
                        // shorter than objectIds.
                        foreach (var objectId in objectIds){
                            var ins = realm.Find<RInstruction>(objectId);
                            if (ins != null){
                                instructions.Add(ins);
                            }
                        }

                        // Orderings:
                        //  1. CanStart, startable ones on top
                        //  2. utEnd 
                        //  3. StatusLabel 
                        //  4. utHeadline 
                        instructions = new ObservableCollection<RealmObject>(instructions.Cast<RInstruction>().OrderByDescending(i => i.CanStart).ThenBy(i => i.utEnd).ThenBy(i => i.StatusLabel).ThenBy(i => i.utHeadline));

                        // Example of the sort above: an instruction with CanStart true comes
                        // before one with CanStart false, whatever their utEnd; two startable ones
                        // are then ordered by earliest utEnd, then StatusLabel, then utHeadline.
                        allInstructions = instructions;
                        DefaultCollectionViewContainer.SetItemSource(instructions);
                        DefaultCollectionViewContainer.SetLoadingView(false);

                        // select a specific instruction if we have an id
                        if (!string.IsNullOrWhiteSpace(InstructionId)){
                            // Runs after the item source is set, so the index found by
                            // SelectInstruction matches the bound list.
                            SelectInstruction(InstructionId);
                        }

                        // Reached only on the success path; an error or a missing Realm leaves
                        // PageLoaded pending.
                        PageLoaded?.SetResult(true);
                        PageLoaded = null;
                    });
                }, 
                errorOccured: error => {
                    // Load errors are shown as an alert with the message passed by
                    // InstructionManager.
                    MainThread.BeginInvokeOnMainThread(()=>{
                        DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("Error"), error, "Ok");
                    });
                }, loadRemote:true);

            // if a error happened while loading the instructions we can't reload if he is offline, therefore we need to call this:
            MainThread.BeginInvokeOnMainThread(()=>{
                // This is queued after LoadForUI returns and does not depend on the callbacks, so
                // the loading view is also hidden when the success callback returned early.
                DefaultCollectionViewContainer.SetLoadingView(false);
            });
        }
        
                /// <summary>
        /// Scrolls to a specific Instruction and select it
        /// </summary>
        /// <param name="id"></param>
        private void SelectInstruction(string id){
            // Matches on utTid, not on the object id used by HandleStartInstruction and Start.
            var instruction = instructions.Cast<RInstruction>().FirstOrDefault(i => i.utTid == id);
            if (instruction != null){
                instruction.IsSelected = true;
                // The position in instructions becomes the scroll target; the list has a single
                // group, hence groupIndex 0.
                var targetItem = instructions.IndexOf(instruction);
                DefaultCollectionViewContainer.ScrollToItem(targetItem, groupIndex: 0, animated: false);
            }
            else{
                // No instruction with that utTid is in the loaded list, so an error-or-permission
                // alert is shown instead.
                DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("Error"), Localize.GetString("instruction_error_or_no_permission"), Localize.GetString("Ok"));
            }

            InstructionId = null;
        }
        
        /// <summary>
        /// Checks run in a fixed order: connectivity, id, database object, required fields,
        /// startability, then page count; the first failing check shows its hint or returns
        /// silently and stops.
        /// </summary>
        private void HandleStartInstruction(string objectId){
            

            // Both a missing internet connection and the app's forced offline mode block starting,
            // and the hint joins two localized texts with ". ".
            if(Connectivity.NetworkAccess != NetworkAccess.Internet || QueueManager.IsForcedOfflineModeOn()){
                ShowInstructionCantBeStartedUserHint(Localize.GetString("you_are_offline_hint") + ". " + Localize.GetString("instruction_cannot_start_instruction_toast"));
                return;
            }

            if (string.IsNullOrWhiteSpace(objectId)){
                ShowInstructionCantBeStartedUserHint("Could not find instruction");
                return;
            }
            
            Realm realm = DBManager.GetInstance();
            var instruction = realm?.Find<RInstruction>(objectId);
            if (instruction == null || !instruction.IsValid){
                ShowInstructionCantBeStartedUserHint("DB Error");
                return;
            }
            
            // Missing status fields end the method silently, without a hint.
            if (string.IsNullOrWhiteSpace(instruction.utCanStart) 
                || string.IsNullOrWhiteSpace(instruction.utPages) 
                || string.IsNullOrWhiteSpace(instruction.utStatus))
            {
                // something is wrong
                return;
            }
                
            // A "0" in utCanStart blocks starting unless utStatus is "done"; for example,
            // utCanStart "0" with utStatus "done" passes and can be opened again.
            if (instruction.utCanStart == "0" && instruction.utStatus != "done"){
                ShowInstructionCantBeStartedUserHint(Localize.GetString("instruction_cannot_start_instruction_toast"));
                return;
            }

            // A page count of "0" blocks everything except documents, which can run without
            // slides.
            if (instruction.utPages == "0" && instruction.tType != "document"){
                ShowInstructionCantBeStartedUserHint(Localize.GetString("instruction_cannot_start_instruction_no_slides_available"));
                return;                
            }
            
            // Kept in a variable because the selection callback compares the chosen text against
            // it to pick the single-user start.
            var startLabel = instruction.tType == "document"
                ? Localize.GetString("topic_exe_v2_action_sheet_option_start_document")
                : Localize.GetString("topic_exe_v2_action_sheet_option_start");

            var actions = new List<string>{
                startLabel
            };

            // The group start option is offered only when the instruction allows group execution.
            if (instruction.CanPerformGroupInstruction){
                actions.Add(Localize.GetString("topic_exe_v2_action_sheet_option_start_group"));
            }
            
            // The comment option depends on the instruction configuration, not on the individual
            // instruction.
            if (InstructionConfigManager.Instance.IsCommentEnabled()){
                // is comment allowed?
                actions.Add(Localize.GetString("topic_exe_v2_action_sheet_option_write_comment"));
            }

            // The callback identifies the chosen action by comparing localized texts, so Cancel
            // and the comment option are checked before the start options.
            DependencyService.Get<IMessageHelper>().DisplayActionSheet(Localize.GetString("common_label_please_choose"), Localize.GetString("Cancel"), null, actions.ToArray(), async selection => {
                if (selection.Equals(Localize.GetString("Cancel"))){
                    return;
                }

                if (selection.Equals(Localize.GetString("topic_exe_v2_action_sheet_option_write_comment"))){
                    await HandlePreComment(instruction);
                    return;
                }
                
                if (selection.Equals(startLabel)){
                    // Start is run on the main thread because it pushes pages and updates the
                    // collection view.
                    await MainThread.InvokeOnMainThreadAsync(async () => { await Start(objectId); });
                }
                else if (selection.Equals(Localize.GetString("topic_exe_v2_action_sheet_option_start_group"))){
                    await MainThread.InvokeOnMainThreadAsync(async () => { await Start(objectId, groupInstruction:true); });
                }
            });
        }

        /// <summary>
        /// Opens the pre-execution comment form; utId must parse as an integer topic id, otherwise
        /// nothing happens.
        /// </summary>
        private async Task HandlePreComment(RInstruction instruction){
            if(!int.TryParse(instruction.utId, out var topicId)) return;
            
            // Both a successful upload and closing the form pop this modal page.
            commentPage = new CommentPage(
                CommentManager.Instance.GetDetailsDictionary_TypeBeforeExecution(topicId), instruction.utHeadline, topicId,
                InstructionConfigManager.Instance.UserMaySendAnonymousComment(),
                "usertopic", true)
            {
                CommentUploadFinishedSuccessfully = async () => {
                    await Navigation.PopModalAsync();
                },
                ClosedPage = async () => {
                    await Navigation.PopModalAsync();
                }
            };

            await Navigation.PushModalAsync(commentPage);
        }

        /// <summary>
        /// Starts an instruction alone or as a group. Taps are disabled while the start is prepared
        /// so a second tap cannot start another one.
        /// </summary>
        private async Task Start(string objectId, bool groupInstruction = false){

            DefaultCollectionViewContainer.SetUserMayTap(false);
            var lastPageExists = false;

            Logger.WriteLine("ObjectID " + objectId);

            Realm realm = DBManager.GetInstance();
            var instruction = realm?.Find<RInstruction>(objectId);

            if (instruction == null){
                return;
            }
            if (!instruction.IsValid){
                DependencyService.Get<IMessageHelper>().DisplayToast(Localize.GetString("common_message_database_error"));
                return;
            }

            // The configuration decides whether resuming is possible from utLastPage, the document
            // type and the done status; only then is the user asked, and the answer is passed on
            // as lastPageExists.
            if (InstructionConfigManager.Instance.UserMayContinueTraining(instruction.utLastPage, instruction.tType == "document", instruction.utStatus == "done")){
                lastPageExists = await ShowContinueDialog();
            }

            // On failure the second tuple value is not a URL but the message shown as a toast
            // below.
            var (success, iUrl) = InstructionManager.Instance.GenerateInstructionUrl(instruction, lastPageExists, groupInstruction);
            
            if (success){
                var instructionExecutionPage = new InstructionExecutionPageV2(iUrl, documentInstruction: instruction.tType == "document", groupInstruction: groupInstruction, tId: instruction.utTid, revisionDate:instruction.utRevisiondate);
                if (groupInstruction){
                    // After a group execution, the callback pushes the group confirmation page for
                    // the instruction's utTid and then clears GroupConfirmationPageHasToBePushed.
                    instructionExecutionPage.SetGroupInstructionCallback(async utTid => {
                        await MainThread.InvokeOnMainThreadAsync(async () => {
                            await Navigation.PushModalAsync(new InstructionGroupConfirmationPage(utTid, previousTopicSelection: false), false);
                            GroupConfirmationPageHasToBePushed = false;
                        });
                        await Task.FromResult(true);
                    });
                }
                
                await Navigation.PushModalAsync(instructionExecutionPage);
                // Cleared so the next OnAppearing, when the execution page is closed, reloads the
                // list.
                pageAppeared = false;
            }
            else{
                DependencyService.Get<IMessageHelper>().DisplayToast(iUrl);
            }

            DefaultCollectionViewContainer.SetUserMayTap(true);
        }

        /// <summary>
        /// Turns the callback-based alert into an awaitable result: the bool handed to the callback
        /// completes the task and is returned unchanged.
        /// </summary>
        private async Task<bool> ShowContinueDialog(){
            var task = new TaskCompletionSource<bool>();
            
            DependencyService.Get<IMessageHelper>().DisplayAlert(
                "Info",
                Localize.GetString("topic_exe_v2_restart_dialog_msg"),
                Localize.GetString("topic_exe_v2_restart_dialog_action_continue"),
                Localize.GetString("topic_exe_v2_restart_dialog_action_start_again"),
                task.SetResult);

            return await task.Task;
        }
        
        /// <summary>
        /// Always queued to the main thread, because HandleStartInstruction can also be reached
        /// from the messaging callback.
        /// </summary>
        private void ShowInstructionCantBeStartedUserHint(string hint){
            MainThread.BeginInvokeOnMainThread(() => {
                DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("Error"), hint, "Ok");
            });
        }
    
        /// <summary>
        /// The filtered result is bound as a new collection; instructions and allInstructions stay
        /// unchanged, so the next filter again starts from the full list.
        /// </summary>
        private void DisplayFilterActionSheet()
        {
            var actions = new[]{filterAll, filterStartAble, filterNotStartable, filterLastChance, filterNoChance, filterDone};
            DependencyService.Get<IMessageHelper>().DisplayActionSheet(Localize.GetString("checklist_filter_headline"), Localize.GetString("Cancel"), null, actions, selection => {
                if(selection != Localize.GetString("Cancel")){
                    var collection = FilterList(allInstructions, selection);
                    DefaultCollectionViewContainer.SetItemSource(new ObservableCollection<RealmObject>(collection));
                }
            });
        }

        /// <summary>
        /// Returns the input unchanged for "show all", an empty list when nothing is loaded yet,
        /// and an empty list for an unknown label.
        /// </summary>
        private ObservableCollection<RealmObject> FilterList(ObservableCollection<RealmObject> items, string filter)
        {
            if (items == null)
            {
                return new ObservableCollection<RealmObject>();
            }

            if (filter == filterAll)
            {
                return items;
            }

            var filtered = new ObservableCollection<RealmObject>();
            if (filter == filterStartAble)
            {
                filtered = new ObservableCollection<RealmObject>(items.Where(i => ((RInstruction)i).CanStart));
            }
            else if (filter == filterNotStartable)
            {
                filtered = new ObservableCollection<RealmObject>(items.Where(i => ((RInstruction)i).CantStart));
            }
            else if (filter == filterNoChance)
            {
                // "No chance" needs both CantStart and utSpecialStatus "nochance", while "last
                // chance" needs CanStart and "lastchance"; an instruction marked "lastchance" that
                // cannot start matches neither.
                filtered = new ObservableCollection<RealmObject>(items.Where(i => ((RInstruction)i).CantStart && ((RInstruction)i).utSpecialStatus == "nochance"));
            }
            else if (filter == filterLastChance)
            {
                filtered = new ObservableCollection<RealmObject>(items.Where(i => ((RInstruction)i).CanStart && ((RInstruction)i).utSpecialStatus == "lastchance"));
            }
            else if (filter == filterDone)
            {
                // "Done" looks only at utSpecialStatus, independent of whether the instruction can
                // start.
                filtered = new ObservableCollection<RealmObject>(items.Where(i => ((RInstruction)i).utSpecialStatus == "done"));
            }
            return filtered;
        }

        #endregion
    }
}
