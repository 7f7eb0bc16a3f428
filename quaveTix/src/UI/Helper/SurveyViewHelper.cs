/*
 * Builds and looks up the views of a survey page inside a stack of question containers, and routes
 * text editing through one shared editor overlay. Question and answer containers get callbacks
 * from this class: one to open the overlay and one to choose the single- or multi-selection list
 * setup. The overlay's finish event writes the text back to the entry and to the container that
 * opened it. The search and validation methods assume each question is a ContentView whose ClassId
 * is the question id, wrapping a Frame that wraps a StackLayout, with answer grids and entries
 * nested inside that StackLayout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using quaveTix.Manager.data.survey;
using quaveTix.Models.survey;
using quaveTix.UI.ViewModel.Survey;
using quaveTix.UI.Views.CustomViews;
using quaveTix.UI.Views.Survey;
using Xamarin.Forms;

namespace quaveTix.UI.Helper
{
    public class SurveyViewHelper
    {
        /// <summary>
        /// Receives the answers of a question whose answer type is "std"; this helper is passed as
        /// the sender.
        /// </summary>
        private readonly Action<object, IEnumerable<RSurveyAnswer>> initSingleSelectionListView;
        /// <summary>
        /// Receives the answers of every question whose answer type is not "std".
        /// </summary>
        private readonly Action<object, IEnumerable<RSurveyAnswer>> initMultiSelectionListView;
        private readonly Action<bool> showLoadingView;
        /// <summary>
        /// Called with a question's ContentView after answers are created by user interaction. Its
        /// task is not awaited.
        /// </summary>
        private readonly Func<View, Task> scrollToNextElementCallback;

        /// <summary>
        /// Page stack holding one ContentView per question, matched by ClassId; every lookup below
        /// starts here.
        /// </summary>
        private readonly StackLayout rootStackLayoutQuestionContainer;

        private readonly EditorOverlayContentView editorOverlayView;
        private readonly Grid gridOverlay;

        /// <summary>
        /// Created on the first AddPacketTitleAndParents call and dropped again by
        /// ResetPacketTitleContentView.
        /// </summary>
        private PacketTitleContentView packetTitleContentView = null;

        public const int FONT_SIZE_QUESTION = 20;
        public const int FONT_SIZE_ANSWER = 16;
        public const int LABEL_TYPE_QUESTION = 0;
        public const int LABEL_TYPE_ANSWER = 1;

        public const string QUESTION_OPTIONAL_ANSWER_LABEL = "question_optional_answer_label";
        /// <summary>
        /// Appended to a question id to form the ClassId of that question's multi-selection answer
        /// grid, e.g. question 42 gives "42_ms_answer_grid_root".
        /// </summary>
        public const string MULTI_SELECTION_ANSWER_GRID = "_ms_answer_grid_root";

        public SurveyViewHelper(Action<object, IEnumerable<RSurveyAnswer>> initSingleSelectionListView, Action<object, IEnumerable<RSurveyAnswer>> initMultiSelectionListView, Action<bool> showLoadingView, Func<View, Task> scrollToNextElement, Grid gridOverlay, StackLayout questionContainerStack)
        {
            this.initSingleSelectionListView = initSingleSelectionListView;
            this.initMultiSelectionListView = initMultiSelectionListView;
            this.showLoadingView = showLoadingView;
            scrollToNextElementCallback = scrollToNextElement;
            rootStackLayoutQuestionContainer = questionContainerStack;
            this.gridOverlay = gridOverlay;

            // A single overlay is created for the whole page and reused for every text input. It
            // starts empty and hidden.
            editorOverlayView = new EditorOverlayContentView(gridOverlay);
            editorOverlayView.Init(false, "", "", null);
            editorOverlayView.Hide();
            // Runs when the user finishes typing. The text is copied into the entry that opened
            // the overlay, then forwarded to the opener: a question container stores it as the
            // question comment, and an answer container stores it under the entry's ClassId.
            editorOverlayView.TextInputFinished += (s, source) =>
            {
                if (s is EditorOverlayContentView editorView)
                {

                    if (editorView.DestinationView is EntryContentView entryContentView)
                    {
                        var text = EditorOverlayContentView.TypedText;
                        entryContentView.Entry = text;

                        // With no source class, the handler returns here, before the reset and
                        // hide at the end.
                        if (editorView.SourceClass == null) return;
                        if (editorView.SourceClass is SurveyQuestionContainer container) container.QuestionCommentTextInputFinished(text);
                        else if (editorView.SourceClass is SurveyAnswerContainer answerContainer) answerContainer.SaveAnswerResult(editorView.DestinationView.ClassId, text);
                    }
                }

                // The overlay keeps the last typed text but forgets its destination and source, so
                // the next ShowEditorOverlayView call must supply them again.
                editorOverlayView.Init(false, EditorOverlayContentView.TypedText, "", null);
                editorOverlayView.Hide();
            };

        }

        /// <summary>
        /// Passed as a callback to question and answer containers. The overlay is shown first. It
        /// is bound to an entry only when sourceView is a Grid holding an EntryContentView, which
        /// is the shape GetGridWithEntryContentView builds. For any other view the overlay opens
        /// without a destination.
        /// </summary>
        private void ShowEditorOverlayView(object sourceClass, View sourceView)
        {
            editorOverlayView.Show();

            if (sourceView is Grid grid)
            {
                var entryContentView = grid.Children.FirstOrDefault(arg => arg is EntryContentView);

                if (entryContentView is EntryContentView originContentView)
                {
                    var text = originContentView.Entry.ToString();
                    // Copies the grid's ClassId onto the entry, so that the finish handler can
                    // pass it to SaveAnswerResult.
                    originContentView.ClassId = sourceView.ClassId;
                    editorOverlayView.InitWithSourceClass(sourceClass, originContentView, text);
                }

            }
        }

        /// <summary>
        /// A null list is ignored. The title view is created once and then reused, so later calls
        /// add more titles to the same view.
        /// </summary>
        public void AddPacketTitleAndParents(List<string> titles)
        {
            if (titles == null) return;
            if (packetTitleContentView == null)
                packetTitleContentView = new PacketTitleContentView(rootStackLayoutQuestionContainer);
            packetTitleContentView.AddTitles(titles, rootStackLayoutQuestionContainer);
        }

        /// <summary>
        /// Only drops the reference. Title views already in the stack stay there, and the next
        /// AddPacketTitleAndParents call creates a new title view.
        /// </summary>
        public void ResetPacketTitleContentView()
        {
            packetTitleContentView = null;
        }

        /// <summary>
        /// Does nothing when no title view has been created yet or after a reset. The same applies
        /// to RemoveAllPacketTitles.
        /// </summary>
        public void RemoveLastPacketTitle()
        {
            if (packetTitleContentView != null)
                packetTitleContentView.RemoveLastPacketTitle(rootStackLayoutQuestionContainer);
        }

        public void RemoveAllPacketTitles()
        {
            if (packetTitleContentView != null)
                packetTitleContentView.RemoveAllPacketTitles();
        }
        /// <summary>
        /// Builds the question container, then renders the answers it reports as already selected.
        /// userInteraction is false, so loading a question never triggers a scroll.
        /// </summary>
        public async Task AddQuestionView(StackLayout rootParent, RSurveyQuestion question, bool isReadonly)
        {
            var container = new SurveyQuestionContainer(new SurveyQuestionContainerViewModel(question), rootParent, SetupAnswers, ShowEditorOverlayView);
            container.Init(isReadonly);

            var selectedAnswers = container.GetSelectedAnswers();
            await CreateAnswerViews(selectedAnswers, false, isReadonly);
        }

        #region INIT_VIEWS

        /// <summary>
        /// Does nothing for an empty list. The question id comes from the first answer, so every
        /// answer in the list is rendered under that one question. Nothing is rendered if the
        /// question's container has not been added to the root stack.
        /// </summary>
        public async Task CreateAnswerViews(List<RSurveyAnswer> selectedAnswers, bool userInteraction, bool isReadonly = false)
        {
            if (selectedAnswers.Any())
            {
                var questionId = selectedAnswers.Select(x => x.sqId).FirstOrDefault();
                var sourceView = FindQuestionStackContainer(questionId.ToString());

                if (sourceView is StackLayout stack)
                {
                    // Removes the multi-selection grid built by an earlier selection, so that
                    // choosing answers again replaces it instead of adding a second copy.
                    ClearMultiSelectionAnswerElements(questionId.ToString());

                    var container = new SurveyAnswerContainer(new SurveyAnswerContainerViewModel(selectedAnswers), stack, ShowEditorOverlayView, showLoadingView, questionId, isReadonly);
                    await container.Init();

                    // Scrolling happens only after a choice the user made. Since the callback's
                    // task is not awaited, this method can return before the scroll ends.
                    if (userInteraction)
                    {
                        if (rootStackLayoutQuestionContainer.Children.FirstOrDefault(x => x.ClassId == questionId.ToString()) is ContentView contentView)
                        {
                            scrollToNextElementCallback?.Invoke(contentView);
                        }
                    }
                }
            }
        }
        #endregion
        #region GET_VIEWS
        /// <summary>
        /// Wraps the raw HTML string in an HtmlWebViewSource. The view fills the space it is given.
        /// </summary>
        private WebView GetWebView(string html)
        {
            var htmlSource = new HtmlWebViewSource
            {
                Html = html
            };

            var welcomeWebView = new SurveyWebView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Source = htmlSource
            };
            return welcomeWebView;
        }

        /// <summary>
        /// Welcome View
        /// </summary>
        /// <returns></returns>
        public View GetWelcomeView(string html)
        {
            // The image is added before the web view, so it appears above the HTML content.
            var mainStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };
            var sammyImage = new Image
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Source = "sammy_top",
                Margin = new Thickness(0, 0, 0, 20)
            };
            mainStackLayout.Children.Add(sammyImage);
            mainStackLayout.Children.Add(GetWebView(html));

            return mainStackLayout;
        }

        /// <summary>
        /// Standard Grid
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="columns"></param>
        /// <returns></returns>
        public static Grid GetStandardGrid(int rows = 1, int columns = 1)
        {
            // Every row has automatic height and every column gets an equal star width. For
            // example, rows 2 and columns 3 give two content-sized rows and three columns of one
            // third each. Zero for either count adds no definitions of that kind.
            var grid = new Grid();
            for (var i = 0; i < rows; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)});
            }
            for (var i = 0; i < columns; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)});
            }

            return grid;
        }


        /// <summary>
        /// Grid with Button
        /// </summary>
        /// <param name="v"></param>
        /// <param name="button"></param>
        /// <param name="isIconVisible"></param>
        /// <returns></returns>
        public static Grid GetGridWithButton(View v, ButtonContentView button, bool isIconVisible = true)
        {
            var grid = new Grid();

            // A single row that takes all the height.
            grid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Star)});

            // The star weights 0.8 and 0.2 split the width 80% to 20%, with the view on the left
            // and the button on the right.
            grid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(0.8, GridUnitType.Star)});
            grid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(0.2, GridUnitType.Star)});

            grid.Children.Add(v, 0, 0);
            grid.Children.Add(button, 1, 0);

            return grid;
        }

        /// <summary>
        /// Grid with EntryContentView
        /// </summary>
        /// <param name="entryContentView"></param>
        /// <returns></returns>
        public static Grid GetGridWithEntryContentView(EntryContentView entryContentView)
        {
            // The one-cell grid built here is the Grid-with-EntryContentView shape that
            // ShowEditorOverlayView and HasInvalidEntries look for.
            var grid = GetStandardGrid();

            grid.Children.Add(entryContentView);

            return grid;
        }

        /// <summary>
        /// answerClassIdType becomes the label's ClassId, which FindAnswerLabelView can match on.
        /// The margin is set only when t is given.
        /// </summary>
        public static MultilineLabel GetMultilineLabel(string text, int textSize, string answerClassIdType = "", Thickness? t = null)
        {
            var multiLineLabel = new MultilineLabel
            {
                ClassId = answerClassIdType,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Text = text,
                TextColor = Color.Black,
                FontSize = textSize,
            };

            if (t.HasValue) multiLineLabel.Margin = t.Value;

            return multiLineLabel;
        }

        private BoxView GetBoxViewSeparator(double height, Color c)
        {
            var boxview = new BoxView();
            boxview.HeightRequest = height;
            boxview.Color = c;
            return boxview;
        }

        #endregion

        #region SETUP
        /// <summary>
        /// Setups the answers.
        /// </summary>
        /// <param name="answerType">Answer type.</param>
        /// <param name="answers">Answers.</param>
        private void SetupAnswers(string answerType, IList<RSurveyAnswer> answers)
        {
            // Only the exact string "std" selects the single-selection list. Any other value,
            // including null, goes to the multi-selection list.
            if (answerType == "std")
            {
                initSingleSelectionListView?.Invoke(this, answers);
            }
            else
            {
                initMultiSelectionListView?.Invoke(this, answers);
            }
        }
        #endregion

        #region SEARCH
        /// <summary>
        /// Looks through the grids directly inside the question's stack and returns the first
        /// MultilineLabel, filtered by ClassId when answerLabelType is not blank. Returns null when
        /// the question is not found or no grid holds a matching label.
        /// </summary>
        public View FindAnswerLabelView(string classId, string answerLabelType = "")
        {
            View found = null;

            var children = GetRootStackChildren(classId);
            foreach (var child in children)
            {
                if (child is Grid childGrid)
                {
                    if (!string.IsNullOrWhiteSpace(answerLabelType))
                    {
                        found = childGrid.Children.FirstOrDefault(arg => arg is MultilineLabel && arg.ClassId == answerLabelType);
                    }
                    else
                    {
                        found = childGrid.Children.FirstOrDefault(arg => arg is MultilineLabel);
                    }

                    if (found != null)
                    {
                        break;
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Follows the ContentView, Frame, StackLayout chain for the question whose ClassId
        /// matches. If any link has a different type, the result is null.
        /// </summary>
        private View FindQuestionStackContainer(string classId)
        {
            View found = null;

            if (rootStackLayoutQuestionContainer.Children.FirstOrDefault(x => x.ClassId == classId) is ContentView contentView)
            {
                if (contentView.Content is Frame holderFrame)
                {
                    if (holderFrame.Content is StackLayout stack)
                    {
                        found = stack;
                    }
                }
            }

            return found;
        }
        #endregion

        /// <summary>
        /// Same chain as FindQuestionStackContainer, but it returns an empty list instead of null,
        /// so callers can loop over the result without a check.
        /// </summary>
        private IEnumerable<View> GetRootStackChildren(string classId)
        {
            if (rootStackLayoutQuestionContainer.Children.FirstOrDefault(x => x.ClassId == classId) is ContentView contentView)
            {
                if (contentView.Content is Frame holderFrame)
                {
                    if (holderFrame.Content is StackLayout stack)
                    {
                        return stack.Children;
                    }
                }
            }

            return new List<View>();
        }

        /// <summary>
        /// Removes only the first child whose ClassId is the question id plus the multi-selection
        /// suffix. Nothing happens if the question or the grid is missing.
        /// </summary>
        public void ClearMultiSelectionAnswerElements(string classId)
        {
            if (FindQuestionStackContainer(classId) is StackLayout stack)
            {
                var answerGrid = stack.Children.FirstOrDefault(x => x.ClassId == classId + MULTI_SELECTION_ANSWER_GRID);

                if (answerGrid != null) stack.Children.Remove(answerGrid);
            }
        }

        /// <summary>
        /// Checks the mandatory input elements for all visible questions.
        /// </summary>
        /// <returns><c>true</c>, if mandatory input elements was checked, <c>false</c> otherwise.</returns>
        public bool CheckMandatoryInputElements(StackLayout rootStackLayoutContainer)
        {
            // Starts true, so an empty container, or one with no matching question views, passes.
            var b = true;

            foreach (var child in rootStackLayoutContainer.Children)
            {
                if (child is ContentView cv)
                {
                    if (cv.Content is Frame frame)
                    {
                        // Packet title frames share the ContentView and Frame shape, so they are
                        // skipped by their ClassId.
                        if (child.ClassId != "packet_title_frame")
                        {
                            if (frame.Content is StackLayout stackLayout)
                            {
                                // The stored answers are checked first, by question id and the
                                // current survey execution's SUAGID. The visible entries are
                                // checked only if that passes.
                                if (!SurveyManagementManager.CheckMandatoryQuestions(cv.ClassId, SurveyExecutionPage.SUAGID))
                                {
                                    b = false;
                                    // The first failing question ends the loop and the method
                                    // returns false.
                                    break;
                                }


                                if (HasInvalidEntries(cv.ClassId, stackLayout))
                                {
                                    b = false;
                                    break;
                                }

                                else
                                {
                                    b = true;
                                }

                            }

                        }
                    }
                }
            }
            return b;
        }

        /// <summary>
        /// Looks for EntryContentViews at two depths: directly inside a grid of the question stack,
        /// and three grids deep. Entries at any other depth are not checked.
        /// </summary>
        private bool HasInvalidEntries(string questionId, StackLayout questionStack)
        {
            var invalidInput = false;

            foreach (var element in questionStack.Children)
            {
                if (element is Grid elementGrid)
                {
                    foreach (var child in elementGrid.Children)
                    {
                        if (child is Grid childGrid)
                        {
                            foreach (var innerChild in childGrid.Children)
                            {
                                if (innerChild is Grid innerChildGrid)
                                {
                                    foreach (var ninthChild in innerChildGrid.Children)
                                    {

                                        if (ninthChild is EntryContentView innerEntryContentView)
                                        {
                                            if (!ValidateEntryContentView(innerEntryContentView))
                                            {
                                                invalidInput = true;
                                                // This break and the one below leave only their own
                                                // loop. The flag is never reset to false, so one
                                                // invalid entry anywhere still makes the result
                                                // true.
                                                break;
                                            }
                                        }

                                    }

                                }

                            }
                        }

                        if (child is EntryContentView entryContentView)
                        {
                            if (!ValidateEntryContentView(entryContentView))
                            {
                                invalidInput = true;
                                break;
                            }
                        }
                    }
                }
            }

            return invalidInput;
        }

        private bool ValidateEntryContentView(EntryContentView entryContentView)
        {
            // Entries not marked required pass without any check of their content.
            if (entryContentView.IsRequired is true)
            {
                return entryContentView.ValidateEntry();
            }

            return true;
        }

        /// <summary>
        /// Searches the question's stack for a SurveyAttachmentView two grids deep whose ClassId is
        /// the answer id as a string, e.g. answer 7 matches ClassId "7". Returns null if the
        /// question container is missing or has no children.
        /// </summary>
        public View FindSurveyAttachmentViewByAnswerId(int answerId, int questionId)
        {
            View sav = null;

            if (!(FindQuestionStackContainer(questionId.ToString()) is StackLayout stack))
            {
                return null;
            }

            if (stack.Children == null || !stack.Children.Any()) return null;

            foreach (var elementStackChild in stack.Children)
            {
                if (elementStackChild is Grid questionGrid)
                {
                    foreach (var questionChild in questionGrid.Children)
                    {
                        if (questionChild is Grid answerGrid)
                        {
                            foreach (var answerGridChild in answerGrid.Children)
                            {
                                if (answerGridChild is SurveyAttachmentView view)
                                {
                                    if (view.ClassId == answerId.ToString())
                                    {
                                        sav = answerGridChild;
                                        // The break leaves only the innermost loop, so if several
                                        // grids hold a match, the one found last is returned.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return sav;
        }
    }
}
