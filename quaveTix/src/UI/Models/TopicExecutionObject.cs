/*
 * Models one step of a topic run as deserialized by Newtonsoft.Json: navigation buttons, page
 * position, timing, question state and attachments. Two static hooks connect it to the rest of the
 * app. InstructionFinishedAction fires when an instance first becomes finished, and
 * Time.InstructionHasExecutionTime fires when a new maximum topic time is set. Button implements
 * INotifyPropertyChanged, so bound views follow its navigation flags and the opacities derived
 * from them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using quaveTix.UI.Helper;

namespace quaveTix.UI.Models
{
    public class TopicExecutionObject
    {
        /// <summary>
        /// Both statics are shared by every instance: the flag lets the finished action fire at
        /// most once until something sets the flag back to false.
        /// </summary>
        public static Func<bool, System.Threading.Tasks.Task> InstructionFinishedAction;
        public static bool FinishedAlreadySetTrue;

        /// <summary>
        /// With Required.Always, deserialization throws if "buttons" is missing or null.
        /// </summary>
        [JsonProperty("buttons", Required = Required.Always)]
        public Button Buttons { get; set; }

        private bool isInstructionFinished;

        [JsonProperty("finished")]
        public bool IsInstructionFinished
        {
            get => isInstructionFinished;
            // Only a change to true reaches the static hook, and only while FinishedAlreadySetTrue
            // is false; setting this property back to false does not reset that flag.
            // Deserializing "finished": true therefore triggers the action.
            set
            {
                if (isInstructionFinished != value)
                {
                    isInstructionFinished = value;

                    if (isInstructionFinished)
                    {
                        if (!FinishedAlreadySetTrue)
                        {
                            FinishedAlreadySetTrue = true;
                            // The action is given true, and the setter does not wait for the Task
                            // it returns.
                            InstructionFinishedAction?.Invoke(true);
                        }
                    }
                }
            }
        }

        [JsonProperty("isPreview")]
        public bool IsPreview { get; set; }

        [JsonProperty("page")]
        public Slides Page { get; set; }

        [JsonProperty("samUrl")]
        public string SamUrl { get; set; }

        [JsonProperty("samToken")]
        public string SamToken { get; set; }

        [JsonProperty("hasSession")]
        public bool HasSession { get; set; }

        [JsonProperty("tId")]
        public int Tid { get; set; }

        [JsonProperty("utId")]
        public int UtId { get; set; }

        [JsonProperty("errMsg")]
        public string ErrMsg { get; set; }

        [JsonProperty("testStarted")]
        public bool TestStarted { get; set; }

        [JsonProperty("pointPercent")]
        public bool PointPercent { get; set; }

        [JsonProperty("trials")]
        public int Trials { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("pageTitle")]
        public string PageTitle { get; set; }

        [JsonProperty("allowComment")]
        public bool AllowComment { get; set; }

        [JsonProperty("showPointPercentReport")]
        public bool ShowPointPercentReport { get; set; }

        [JsonProperty("isVideoWatched")]
        public bool IsVideoWatched { get; set; }

        [JsonProperty("times")]
        public Time Times { get; set; }

        [JsonProperty("revisionDate")]
        public string RevisionDate { get; set; }

        /// <summary>
        /// Required.Default lets "question" be absent or null.
        /// </summary>
        [JsonProperty("question", Required = Required.Default)]
        public Question Questions { get; set; }

        [JsonProperty("attachments")]
        public IList<InstructionAttachment> Attachments { get; set; }

        /// <summary>
        /// Navigation state bound by the UI: each navigation flag setter also sets a matching
        /// opacity, 1.0 when enabled and 0.3 when not, and every setter raises PropertyChanged even
        /// when the value is unchanged.
        /// </summary>
        public class Button : INotifyPropertyChanged
        {
            private bool canNavigateForward;

            [JsonProperty("forward")]
            public bool CanNavigateForward
            {
                get => canNavigateForward;
                set
                {
                    canNavigateForward = value;
                    RaisePropertyChanged();

                    // For example, deserializing "forward": false keeps the next button at 0.3
                    // opacity and raises change notifications for both CanNavigateForward and
                    // NextButtonOpacity.
                    if (canNavigateForward)
                    {
                        NextButtonOpacity = 1.0f;
                    }
                    else
                    {
                        NextButtonOpacity = 0.3f;
                    }
                }
            }

            private bool canNavigateBack;

            [JsonProperty("back")]
            public bool CanNavigateBack
            {
                get => canNavigateBack;
                set
                {

                    canNavigateBack = value;
                    RaisePropertyChanged();

                    if (canNavigateBack)
                    {
                        BackButtonOpacity = 1.0f;
                    }
                    else
                    {
                        BackButtonOpacity = 0.3f;
                    }
                }
            }
            [JsonProperty("showBack")]
            public bool ShowBack { get; set; }

            [JsonProperty("cancel")]
            public bool UserMayCancelInstruction { get; set; }

            /// <summary>
            /// Both opacities start at 0.3, so the buttons appear dimmed until a true flag is set.
            /// </summary>
            public double backButtonOpacity = 0.3f;
            public double BackButtonOpacity { get => backButtonOpacity; set { backButtonOpacity = value; RaisePropertyChanged(); } }

            private double nextButtonOpacity = 0.3f;
            public double NextButtonOpacity { get => nextButtonOpacity; set { nextButtonOpacity = value; RaisePropertyChanged(); } }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Exceptions thrown by a handler are caught and passed to Logger.WriteLine, so a
            /// failing subscriber does not break the setter that raised the event, though handlers
            /// after it in the invocation list are skipped.
            /// </summary>
            public void RaisePropertyChanged([CallerMemberName] string propertyName = "")
            {
                if (PropertyChanged != null)
                {
                    try
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                    }
                    catch(Exception e)
                    {
                        Logger.WriteLine("-->" + e);
                    }

                }
            }
        }

        /// <summary>
        /// Page position from the "page" object: Current and Total, plus the page Id.
        /// </summary>
        public class Slides
        {
            [JsonProperty("current")]
            public int Current { get; set; }

            [JsonProperty("total")]
            public int Total { get; set; }

            [JsonProperty("id")]
            public int Id { get; set; }
        }

        public class Time
        {
            /// <summary>
            /// Invoked with the Time instance whenever MaxTopicTime changes; because the field
            /// starts at 0, deserializing a nonzero "maxTopicTime" fires it, while a 0 does not.
            /// </summary>
            public static Action<Time> InstructionHasExecutionTime;

            private double minPageTime;
            [JsonProperty("minPageTime")]
            public double MinPageTime
            {
                get => minPageTime;
                set
                {
                    minPageTime = value;
                }
            }

            private int maxTopicTime;
            [JsonProperty("maxTopicTime")]
            public int MaxTopicTime
            {
                get => maxTopicTime;
                // The comparison reads the property, which returns the backing field, so assigning
                // an equal value leaves the hook silent.
                set
                {
                    if (MaxTopicTime != value)
                    {
                        maxTopicTime = value;
                        InstructionHasExecutionTime?.Invoke(this);
                    }
                }
            }

            private int remainingExecutionTime;
            [JsonProperty("remainingExecutionTime")]
            public int RemainingExecutionTime
            {
                get => remainingExecutionTime;
                set
                {
                    if (remainingExecutionTime != value)
                    {
                        remainingExecutionTime = value;
                    }
                }
            }

            private int timeOnPage;
            [JsonProperty("timeOnPage")]
            public int TimeOnPage
            {
                get => timeOnPage;
                set
                {
                    timeOnPage = value;
                }
            }
        }

        /// <summary>
        /// Question state; the property IsLasQuestion maps to the JSON name "isLastQuestion".
        /// </summary>
        public class Question
        {
            [JsonProperty("isQuestion")]
            public bool IsQuestion { get; set; }

            [JsonProperty("isLastQuestion")]
            public bool IsLasQuestion { get; set; }
        }

        /// <summary>
        /// Plain attachment metadata; unlike Button, it raises no change notifications.
        /// </summary>
        public class InstructionAttachment
        {
            [JsonProperty("id")]
            public int Id { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("filetype")]
            public string FileType { get; set; }

            [JsonProperty("filesize")]
            public double FileSize { get; set; }

            [JsonProperty("embedded")]
            public bool Embedded { get; set; }
        }
    }
}
