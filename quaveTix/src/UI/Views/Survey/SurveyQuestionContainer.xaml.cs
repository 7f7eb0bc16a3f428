/*
 * Builds the on-screen card for one survey question and saves what the user picked or typed. After
 * construction, Init builds a bordered stack holding the question text and, for some questions, a
 * comment entry, then adds the card to the parent layout. For non-"free" questions, a button and a
 * tap on the question row both pass the question's type and answers to the openAnswerSelection
 * callback. Tapping the comment entry passes this card and its grid to openEditorOverlayView, and
 * the finished text comes back through QuestionCommentTextInputFinished. GetSelectedAnswers reads
 * back the answers whose user response is marked selected.
 */
using quaveTix.Manager.data.survey;
using quaveTix.Models.survey;
using quaveTix.UI.Helper;
using quaveTix.UI.Views.CustomViews;
using quaveTix.UI.ViewModel.Survey;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Survey
{ 
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyQuestionContainer : ContentView
    {
        private readonly Xamarin.Forms.Layout<Xamarin.Forms.View> parent;
        private readonly SurveyQuestionContainerViewModel viewModel;

        private readonly Action<string, IList<RSurveyAnswer>> openAnswerSelection;
        private readonly Action<SurveyQuestionContainer, View> openEditorOverlayView;

        /// <summary>
        /// Only stores the callbacks and binds the view model; nothing is built or shown until Init
        /// is called.
        /// </summary>
        public SurveyQuestionContainer(SurveyQuestionContainerViewModel viewModel, Layout<View> parent, Action<string, IList<RSurveyAnswer>> openAnswerSelection, Action<SurveyQuestionContainer, Xamarin.Forms.View> openEditorOverlayView)
        {
            InitializeComponent();
            this.parent = parent;
            this.openAnswerSelection = openAnswerSelection;
            this.openEditorOverlayView = openEditorOverlayView;
            this.viewModel = viewModel;
            BindingContext = this.viewModel;
        }

        public void Init(bool isReadonly)
        {
            // A null or invalid question builds nothing and never adds this view to the parent, so
            // it stays out of the layout.
            if (viewModel.Question != null && viewModel.Question.IsValid)
            {
                // The question id is set as ClassId on this view, the frame, the stack and the
                // comment grid, so any of them can be matched back to the question.
                ClassId = viewModel.Question.id.ToString();
                var border = GetContainerBorder();
                border.ClassId = viewModel.Question.id.ToString();
                var container = GetStackContainer();
                border.Content = container;

                var questionText = viewModel.Question.text;
                // Required questions get a trailing " *", so a required question "Name" shows as
                // "Name *".
                if (!viewModel.Question.optional)
                {
                    questionText += " *";
                }

                var question = SurveyViewHelper.GetMultilineLabel(questionText, 20);
                Grid questionContainer = null;

                // Every type other than "free" gets the answer button; its command and the tap
                // recognizer on the whole row both lead to HandleOpenAnswersClicked, and both are
                // disabled when read-only.
                if(viewModel.Question.type != "free")
                {
                    var addOptionButton = new ButtonContentView
                    {
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.End,
                        Image = "baseline_playlist_add_black_24",
                        ImageColor = Xamarin.Forms.Color.White,
                        IsEnabled = !isReadonly,
                        CornerRadius = 2,
                        TappedCommand = new Command(HandleOpenAnswersClicked)
                    };
                    questionContainer = SurveyViewHelper.GetGridWithButton(question, addOptionButton, true);
                    questionContainer.IsEnabled = !isReadonly;

                    var addOptiontapRecognizer = new TapGestureRecognizer();
                    addOptiontapRecognizer.Tapped += (sender, e) =>
                    {
                        HandleOpenAnswersClicked();
                    };
                    questionContainer.GestureRecognizers.Add(addOptiontapRecognizer);
                }
                else
                {
                    questionContainer = SurveyViewHelper.GetStandardGrid(1, 1);
                    questionContainer.Children.Add(question, 0, 0);
                }

                container.Children.Add(new Label { Text = $"Id: {viewModel.Question.id}", TextColor = Xamarin.Forms.Color.Gray, FontSize = 8 });
                container.Children.Add(questionContainer);
                container.Children.Add(new BoxView { HeightRequest = 1, Color = quaveTix.Helper.Colors.SAM_CDC});

                // The comment field appears when answerField is "duty" or "y", or the type is
                // "free"; only "duty" marks the entry as required.
                if(viewModel.Question.answerField.Equals("duty") || viewModel.Question.answerField.Equals("y") || viewModel.Question.type == "free")
                {
                    var dutyField = viewModel.Question.answerField.Equals("duty");
                    var optionalQuestionComment = GetOptionalQuestionCommentView(isReadonly, dutyField);
                    optionalQuestionComment.ClassId = viewModel.Question.id.ToString();
                    container.Children.Add(optionalQuestionComment);
                }

                Content = border;
                this.parent.Children.Add(this);
            }
        }

        private void HandleOpenAnswersClicked()
        {
            // With an empty answer list the callback is not invoked, so tapping the row or button
            // does nothing.
            if (viewModel.Question.answers.Any())
            {
                this.openAnswerSelection?.Invoke(viewModel.Question.type, viewModel.Question.answers);
            }
        }

        public List<RSurveyAnswer> GetSelectedAnswers()
        {
            var selectedAnswers = new List<RSurveyAnswer>();
            // Callers always get a list, never null; it is empty when the question or its answers
            // are missing or invalid.
            if(viewModel.Question == null || !viewModel.Question.IsValid)
            {
                return selectedAnswers;
            }

            if(viewModel.Question.answers == null || !viewModel.Question.answers.Any())
            {
                return selectedAnswers;
            }

            foreach (var answer in viewModel.Question.answers)
            {
                // An answer counts only if it is valid and has a valid userRespond with saSelected
                // set; of three answers with one selected, the list holds just that one.
                if(answer.IsValid && answer.userRespond != null && answer.userRespond.IsValid && answer.userRespond.saSelected)
                {
                    selectedAnswers.Add(answer);
                }
            }

            return selectedAnswers;
        }

        private Frame GetContainerBorder()
        {
            return new Frame
            {
                ClassId = viewModel.Question.id.ToString(),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                BorderColor = quaveTix.Helper.Colors.FrameOutlineColor,
                BackgroundColor = Xamarin.Forms.Color.White,
                HasShadow = true,
                Margin = new Xamarin.Forms.Thickness(5, 5),
                CornerRadius = 3
            };
        }

        private StackLayout GetStackContainer()
        {
            return new StackLayout
            {
                ClassId = viewModel.Question.id.ToString(),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Xamarin.Forms.Color.White,
            };
        }

        private Grid GetOptionalQuestionCommentView(bool isReadonly, bool dutyField = false)
        {
            // Pre-fills the entry with the saved comment, or leaves it empty when the question has
            // no userRespond yet.
            var entryText = string.Empty;
            if (viewModel.Question.userRespond != null)
                entryText = viewModel.Question.userRespond.saAnswerText;
            var entry = new EntryContentView
            {
                IsRequired = dutyField,
                IsEnabled = !isReadonly,
                Entry = entryText,
                Label = LocalizationPortableLib.Localize.GetString("survey_question_comment_label"),
            };
            var grid = SurveyViewHelper.GetGridWithEntryContentView(entry);
            grid.Margin = new Thickness(0,5,0,5);

            // Editing happens in the overlay that receives this card and the grid, not in the
            // entry itself.
            entry.Tapped += (sender, e) =>
            {
                openEditorOverlayView?.Invoke(this, grid);
            };


            return grid;
        }

        public void QuestionCommentTextInputFinished(string text)
        {
            // Whitespace-only text such as "  " gives completed false, but the text is still
            // passed on unchanged.
            var completed = !string.IsNullOrWhiteSpace(text);
            SurveyManagementManager.Instance.UpdateQuestionComment(viewModel.Question, text, completed, SurveyExecutionPage.SUAGID);
        }
    }
}
