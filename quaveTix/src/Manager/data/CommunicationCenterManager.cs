/*
 * A lazily created singleton keeps the communication-center task list in the local Realm database
 * in step with the backend and sends the user's task confirmations back. Creating the instance
 * starts a timer that, every 300 seconds, calls UpdateCommunicationCenter on the main thread while
 * a module page with a bottom bar is the root of the flyout detail navigation. That method
 * disables the task bar item, runs Load to download tasks and compare them with the ids and types
 * stored before, may show a "new tasks" alert, and then re-enables the item. UploadConfirmTask
 * stores the confirmation flags locally first, then uploads them, queues them or shows an error,
 * and marks the task answered only on success. GetCount relies on that answered flag, and the
 * isRunning flag keeps updates from overlapping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LocalizationPortableLib;
using Realms;
using quaveTix.Core;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using quaveTix.Models;
using quaveTix.Models.CommunicationCenter;
using quaveTix.Models.Labels;
using quaveTix.UI;
using quaveTix.UI.Helper;
using quaveTix.UI.Views.CommunicationCenter;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace quaveTix.Manager.data
{
    public class CommunicationCenterManager : RealmDataManager
    {
        /// <summary>
        /// The API identifiers name the backend endpoints handed to RequestFactory downloads and
        /// uploads. The REQUEST_ values are sent as the "action" parameter, except that
        /// REQUEST_CONFIRM_GROUP_TRAINING is also reused as the parameter key "confirm".
        /// </summary>
        private const string API_IDENTIFIER_COUNT = "CommunicationCenter_Count";
        private const string API_IDENTIFIER_TASKS = "CommunicationCenter_Tasks";
        public const string API_IDENTIFIER_GROUP_TRAINING = "CommunicationCenter_GroupTraining";
        public const string API_IDENTIFIER_OFFERED_CHECKUP = "CommunicationCenter_OfferedCheckup";
        private const string REQUEST_GET = "get";
        public const string REQUEST_CONFIRM_GROUP_TRAINING = "confirm";
        public const string REQUEST_SET_FEEDBACK_FOR_OFFERED_CHECKUPS = "setFeedbackForOfferedCheckups";
        public const string REQUEST_SET_READ_AND_FEEDBACK_FOR_OFFERED_CHECKUPS = "setReadAndFeedbackForOfferedCheckups";
        
        /// <summary>
        /// Volatile so that a thread reading outside the lock in Instance sees either null or a
        /// fully constructed manager.
        /// </summary>
        private static volatile CommunicationCenterManager _instance;

        /// <summary>
        /// Set when UpdateCommunicationCenter starts and cleared on each path that leaves it after
        /// that point, so a timer tick or a manual call arriving mid-update returns at once.
        /// </summary>
        private bool isRunning;

        /// <summary>
        /// Holds the handle of the last "new tasks" alert, supplied through
        /// OnAlertDialogObjectInstantiated, so a second alert is not stacked on one still visible.
        /// </summary>
        private object alertDialogObject;

        /// <summary>
        /// These custom labels stay null until InitializeCustomLabels has run.
        /// </summary>
        public string CustomLabelConfirmGroupTraining { get; private set; }
        public string CustomLabelTaskGroupWarning { get; private set; }
        public string CustomLabelTasksOfferedResponseStep1NewOffer { get; private set; }
        public string CustomLabelTasksOfferedResponseStep1Question { get; private set; }
        public string CustomLabelTasksOfferedResponseStep2Hint { get; private set; }
        public string CustomLabelTasksOfferedResponseStep2Warning { get; private set; }

        /// <summary>
        /// The timer starts the first time Instance is read, and its first tick fires only after a
        /// full UPDATE_CYCLE_DELAY, not immediately.
        /// </summary>
        private CommunicationCenterManager()
        {
            //start update-service
            this.StartUpdateCycle();
        }

        public static CommunicationCenterManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    // The second null check inside the lock stops two threads that both saw null
                    // from creating two managers, each with its own timer.
                    lock (SyncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new CommunicationCenterManager();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Interpreted as seconds by TimeSpan.FromSeconds, so updates run every five minutes.
        /// </summary>
        private const int UPDATE_CYCLE_DELAY = 300;

        private static readonly object SyncRoot = new Object();

        private void StartUpdateCycle()
        {
            // Device.StartTimer keeps repeating while the callback returns true, and it always
            // does here, so the cycle runs for the lifetime of the app.
            Device.StartTimer(TimeSpan.FromSeconds(UPDATE_CYCLE_DELAY), () =>
            {
                try
                {
                    // Updates run only when MainPage is a FlyoutPage whose Detail is a
                    // NavigationPage rooted at a ModulePage with a bottom bar. First() throws on
                    // an empty stack, which the catch below absorbs.
                    if (Application.Current.MainPage is FlyoutPage flyOutPage &&
                        flyOutPage.Detail is NavigationPage navigationPage &&
                        navigationPage.Navigation.NavigationStack.First() is ModulePage currentPage &&
                        currentPage.BottomBar != null
                    )
                    {
                        // The main-thread task is not awaited, so the tick returns at once.
                        // Passing false makes the update skip itself while a task overview page is
                        // open.
                        MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            //get data from backend and update task-item
                            await this.UpdateCommunicationCenter(ignoreTaskOverviewPageCheck: false);
                        });
                    }
                }
                catch (Exception e)
                {
                    // Exceptions are only logged; because true is still returned, a failing tick
                    // does not stop later ticks.
                    Logger.WriteLine(e.Message);
                }

                return true;
            });
        }

        /**
         * load count
         */
        private async Task<SamResponse> LoadCount()
        {
            var result = new SamResponse();
            // When downloading is not permitted, the freshly constructed response is returned
            // untouched.
            if (!(await this.IsDownloadPermitted()))
            {
                return result;
            }

            try
            {
                var parameterList = new List<KeyValuePair<string, string>>() {
                    new KeyValuePair<string, string>("action", REQUEST_GET)
                };

                result = await RequestFactory.Create(RequestType.Default).Download<RCommunicationCenterCount>(
                    API_IDENTIFIER_COUNT, parameterList
                );

                // A successful download is further narrowed: it counts only if at least one
                // RCommunicationCenterCount exists in the local database afterwards.
                if (result.Success)
                {
                    var count = DBManager.GetInstance().All<RCommunicationCenterCount>().FirstOrDefault();
                    result.Success = count != null;
                }
            }
            catch (Exception e)
            {
                result.Success = false;
                result.Message = e.Message;
                Logger.WriteLine(e.Message);
            }

            return result;
        }

        /**
         * load tasks
         */
        private async Task<SamResponse> LoadTasks()
        {
            var result = new SamResponse();
            if (!(await this.IsDownloadPermitted()))
            {
                return result;
            }

            try
            {
                var parameterList = new List<KeyValuePair<string, string>>() {
                    new KeyValuePair<string, string>("action", REQUEST_GET)
                };

                // Unlike LoadCount, the result of this download is passed through without checking
                // the database.
                result = await RequestFactory.Create(RequestType.Default).Download<RCommunicationCenterTask>(
                    API_IDENTIFIER_TASKS, parameterList
                );
            }
            catch (Exception e)
            {
                result.Success = false;
                result.Message = e.Message;
                Logger.WriteLine(e.Message);
            }

            return result;
        }

        /**
         * load tasks from api and db
         */
        private async Task<bool> Load()
        {
            //collect key information of previous loaded tasks
            var previousTasks = DBManager.GetInstance().All<RCommunicationCenterTask>();
            // The ids and types are copied into a list before downloading because a Realm query is
            // live and would otherwise already show the new data when compared.
            var previousTasksIdType = previousTasks.ToList().Select(t => new {id = t.id, type = t.type}).ToList();
            
            // A failed or disallowed download reports no new tasks.
            if (!(await this.LoadTasks()).Success)
            {
                return false;
            }

            //compare previous entries with new data to check if notification is necessary
            previousTasks = DBManager.GetInstance().All<RCommunicationCenterTask>();
            // Returns true on the first task whose id was not stored before, or whose type has
            // just changed to OPEN_OFFERED_CHECKUP_FEEDBACK. Example: before {1:A, 2:B}, after
            // {1:A, 2:OPEN_OFFERED_CHECKUP_FEEDBACK} gives true at task 2. Before {1:A, 2:B},
            // after {1:A} gives false, because removed tasks never trigger a notification.
            foreach (var task in previousTasks)
            {
                //try to get previous task by id 
                var previousTask = previousTasksIdType.FirstOrDefault(t => t.id == task.id);

                //previous version did not contain task, notification necessary 
                if (previousTask == null)
                {
                    return true;
                }

                //check task type by key which can change over time
                //if new type is "show feedback for offered checkup", notification necessary
                if (task.type == "OPEN_OFFERED_CHECKUP_FEEDBACK" && task.type != previousTask.type)
                {
                    return true;
                }
            }

            return false;
        }

        /**
         * Upload confirmation or unconfirmation of task
         */
        public async Task<SamResponse> UploadConfirmTask(
            string objectId, bool confirmed, bool feedbackConfirmed, bool isQueueRequest = false)
        {
            // If no task matches objectId, this response is returned as constructed, with the
            // generic upload error message.
            SamResponse result = new SamResponse()
            {
                Message = Localize.GetString("common_message_upload_error")
            };

            //find task by objectId
            var db = DBManager.GetInstance();
            var comCenterTask = db.Find<RCommunicationCenterTask>(objectId);
            if (comCenterTask != null)
            {
                //write confirmed state
                db.Write(() =>
                {
                    // The flags are stored locally before any upload, so they persist whether the
                    // upload succeeds, fails or is queued.
                    comCenterTask.IsConfirmed = confirmed;
                    comCenterTask.IsFeedbackConfirmed = feedbackConfirmed;
                });

                // When the upload is not permitted and isQueueRequest is true, nothing is queued
                // again and the response is left unchanged.
                if (await this.IsUploadPermitted(isQueueRequest))
                {
                    //perform upload now
                    try
                    {
                        var parameterList = new List<KeyValuePair<string, string>>();

                        // The branches are checked in the order group training, checkup response,
                        // checkup feedback. A task matching none of them sends nothing and keeps
                        // the initial response.
                        if (comCenterTask.IsGroupTraining)
                        {
                            //group training confirmed
                            parameterList.Add(new KeyValuePair<string, string>("action", REQUEST_CONFIRM_GROUP_TRAINING));
                            parameterList.Add(new KeyValuePair<string, string>("id", comCenterTask.id.ToString()));
                            // bool.ToString yields "True" or "False", so ToLower turns the value
                            // into "true" or "false".
                            parameterList.Add(new KeyValuePair<string, string>(
                                REQUEST_CONFIRM_GROUP_TRAINING, confirmed.ToString().ToLower()
                            ));

                            result = await RequestFactory.Create(RequestType.Default).Upload(
                                API_IDENTIFIER_GROUP_TRAINING, parameterList
                            );
                        }
                        else if (comCenterTask.IsCheckupResponse)
                        {
                            parameterList.Add(new KeyValuePair<string, string>(
                                "action", REQUEST_SET_READ_AND_FEEDBACK_FOR_OFFERED_CHECKUPS)
                            );
                            parameterList.Add(new KeyValuePair<string, string>("id", comCenterTask.id.ToString()));
                            // A checkup response sends both flags, under the keys confirmRead and
                            // confirmFeedback.
                            parameterList.Add(new KeyValuePair<string, string>(
                                "confirmRead", confirmed.ToString().ToLower()
                            ));
                            parameterList.Add(new KeyValuePair<string, string>(
                                "confirmFeedback", feedbackConfirmed.ToString().ToLower()
                            ));

                            result = await RequestFactory.Create(RequestType.Default).Upload(
                                API_IDENTIFIER_OFFERED_CHECKUP, parameterList
                            );
                        }
                        else if (comCenterTask.IsCheckupFeedback)
                        {
                            //task confirm but feedback wasn't confirmed
                            parameterList.Add(new KeyValuePair<string, string>(
                                "action", REQUEST_SET_FEEDBACK_FOR_OFFERED_CHECKUPS)
                            );
                            parameterList.Add(new KeyValuePair<string, string>("id", comCenterTask.id.ToString()));
                            // The checkup feedback call sends only the confirmed value, under the
                            // key "confirm"; feedbackConfirmed is not sent.
                            parameterList.Add(new KeyValuePair<string, string>(
                                REQUEST_CONFIRM_GROUP_TRAINING, confirmed.ToString().ToLower()
                            ));

                            result = await RequestFactory.Create(RequestType.Default).Upload(
                                API_IDENTIFIER_OFFERED_CHECKUP, parameterList
                            );
                        }
                    }
                    catch (Exception e)
                    {
                        // A thrown upload becomes a failed response carrying the exception
                        // message, which the alert below displays.
                        result.Success = false;
                        result.Message = e.Message;
                        Logger.WriteLine(e.Message);
                    }
                }
                else if (!isQueueRequest)
                {
                    //add item to upload queue
                    try
                    {
                        // The branch order is the same as for the direct upload; each branch
                        // passes the task and two identifier strings to the queue.
                        if (comCenterTask.IsGroupTraining)
                        {
                            QueueManager.AddItem(comCenterTask, REQUEST_CONFIRM_GROUP_TRAINING, 
                                API_IDENTIFIER_GROUP_TRAINING);
                        }
                        else if (comCenterTask.IsCheckupResponse)
                        {
                            QueueManager.AddItem(comCenterTask, API_IDENTIFIER_OFFERED_CHECKUP, 
                                REQUEST_SET_READ_AND_FEEDBACK_FOR_OFFERED_CHECKUPS);
                        }
                        else if (comCenterTask.IsCheckupFeedback)
                        {
                            QueueManager.AddItem(comCenterTask, API_IDENTIFIER_OFFERED_CHECKUP, 
                                API_IDENTIFIER_OFFERED_CHECKUP);
                        }

                        // Queuing counts as success, so the task is marked answered and no error
                        // alert appears.
                        result.Message = Localize.GetString("added_to_queue");
                        result.Success = true;
                    }
                    catch (Exception e)
                    {
                        result.Message = e.Message;
                        Logger.WriteLine(e.Message);
                    }
                }

                // Only a successful upload or queue sets wasAnswered, which removes the task from
                // GetCount.
                if (result.Success)
                {
                    //mark as answered
                    db = DBManager.GetInstance();
                    db.Write(() => 
                    {
                        comCenterTask.wasAnswered = true;
                    });
                }
            }
            
            // Whenever Success is false at this point, whether from a missing task, an upload
            // failure or a queuing exception, the user sees result.Message.
            if (!result.Success)
            {
                //display upload error
                DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("Error"),
                    result.Message, Localize.GetString("Ok"));
            }

            return result;
        }

        /**
         * find tasks amount
         */
        public int GetCount()
        {
            // Only unanswered tasks are counted, while GetTasks returns every stored task,
            // answered ones included.
            var tasks = DBManager.GetInstance().All<RCommunicationCenterTask>()
                .Where(t => !t.wasAnswered);
            return tasks.Count();
        }

        /**
         * find tasks
         */
        public IQueryable<RCommunicationCenterTask> GetTasks()
        {
            // The query is live, so callers see later database changes without querying again.
            return DBManager.GetInstance().All<RCommunicationCenterTask>();
        }

        /**
         * update communication center
         */
        public async Task UpdateCommunicationCenter(bool ignoreTaskOverviewPageCheck = false)
        {
            if (this.isRunning)
            {
                return;
            }

            this.isRunning = true;

            //get data from backend and update task-item
            try
            {
                //avoid update-service interference with task list page operations
                if (Application.Current.MainPage is FlyoutPage flyOutPage &&
                    flyOutPage.Detail is NavigationPage navigationPage &&
                    navigationPage.Navigation.NavigationStack.First() is ModulePage currentPage &&
                    currentPage.BottomBar != null
                )
                {
                    foreach (var page in navigationPage.Navigation.NavigationStack)
                    {
                        // Any CommunicationCenterTaskOverviewPage anywhere on the stack aborts the
                        // update unless the caller sets ignoreTaskOverviewPageCheck; isRunning is
                        // reset before returning.
                        if (!ignoreTaskOverviewPageCheck && page is CommunicationCenterTaskOverviewPage) {
                            this.isRunning = false;
                            return;
                        }
                    }

                    //disable task-item if module-page is not busy, otherwise page might be animating while item is disabled 
                    if (!currentPage.IsBusy())
                    {
                        // Disabling happens only while the page is not busy, so the item is not
                        // disabled in the middle of an animation.
                        currentPage.BottomBar.DisableItem(currentPage.TaskIconIndex);
                    }

                    //load count and tasks
                    var newBadge = await this.Load();

                    // The page layout is checked again because the user may have navigated during
                    // the awaited download. If it no longer matches, the alert and the bar update
                    // are skipped.
                    if (Application.Current.MainPage is FlyoutPage flyOutPage2 &&
                        flyOutPage2.Detail is NavigationPage navigationPage2 &&
                        navigationPage2.Navigation.NavigationStack.First() is ModulePage currentPage2 &&
                        currentPage2.BottomBar != null
                    )
                    {
                        //trigger "new tasks" notification
                        if (newBadge)
                        {
                            //check if alert-dialog is already visible
                            if (!DependencyService.Get<IMessageHelper>().IsAlertDialogVisible(this.alertDialogObject))
                            {
                                //trigger message alert
                                DependencyService.Get<IMessageHelper>().DisplayAlert(
                                    Localize.GetString("common_label_info"),
                                    Localize.GetString("common_message_new_tasks_available"),
                                    Localize.GetString("Ok"),
                                    alertDialogObjectCallback: this.OnAlertDialogObjectInstantiated
                                );
                            }
                        }

                        //update item in task bar
                        currentPage2.UpdateTaskItem();

                        // The item is re-enabled only on a page that is not busy, matching the
                        // check made before disabling it.
                        if (!currentPage2.IsBusy())
                        {
                            currentPage2.BottomBar.EnableItem(currentPage2.TaskIconIndex);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged, and execution continues to the reset of isRunning, so one
                // failed update does not block later ones.
                Logger.WriteLine(e.Message);
            }

            this.isRunning = false;
        }

        /// <summary>
        /// Called by the message helper with the alert it created, giving the next update a handle
        /// to test for visibility.
        /// </summary>
        private void OnAlertDialogObjectInstantiated(object alertDialogObject)
        {
            this.alertDialogObject = alertDialogObject;
        }

        /**
        * initializes the custom labels for this manager. Should be used after login and changing the language
        */
        public void InitializeCustomLabels()
        {
            CustomLabelConfirmGroupTraining = LabelManager.Instance.GetLabel<RCommonLabels>("Common_Communication_Task_Group_Confirm", true);
            CustomLabelTaskGroupWarning = LabelManager.Instance.GetLabel<RCommonLabels>("Common_Communication_Task_Group_Warning", true);
            CustomLabelTasksOfferedResponseStep1NewOffer = LabelManager.Instance.GetLabel<RCommonLabels>("Common_Communication_Tasks_OfferedResponse_Step1_NewOffer", true);
            CustomLabelTasksOfferedResponseStep1Question = LabelManager.Instance.GetLabel<RCommonLabels>("Common_Communication_Tasks_OfferedResponse_Step1_Question", true);
            CustomLabelTasksOfferedResponseStep2Hint = LabelManager.Instance.GetLabel<RCommonLabels>("Common_Communication_Tasks_OfferedResponse_Step2_Hint", true);
            CustomLabelTasksOfferedResponseStep2Warning = LabelManager.Instance.GetLabel<RCommonLabels>("Common_Communication_Tasks_OfferedResponse_Step2_Warning", true);
        }
    }
}
