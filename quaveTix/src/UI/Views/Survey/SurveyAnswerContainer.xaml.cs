/*
 * Builds the answer list for one survey question as a one-column grid of bordered cells, one cell
 * per answer, and adds it to the parent question layout. Call Init after construction: it awaits
 * the grid build, because measure answers may fetch missing measures from the server. Answers
 * whose type is not "std" get an editor below their label: date, text, number, measure list or
 * attachment list. Editors carry the answer id in ClassId and save through
 * SurveyManagementManager, matching it against the view model's answers with sqId equal to
 * questionId.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Collections.Generic;
using quaveTix.Models.survey;
using quaveTix.Helper;
using quaveTix.UI.Helper;
using quaveTix.Models.Measures;
using Lottie.Forms;
using LocalizationPortableLib;
using quaveTix.UI.ViewModel.Survey;
using quaveTix.UI.Views.CustomViews;
using quaveTix.Core;
using quaveTix.Manager.data.survey;

namespace quaveTix.UI.Views.Survey
{
	public partial class SurveyAnswerContainer : ContentView
	{
		/// <summary>
		/// Receives this container and the grid wrapping a text entry; invoked only when a tfield,
		/// textarea or tfieldduty entry is tapped.
		/// </summary>
		private readonly Action<SurveyAnswerContainer, View> openEditorOverlayView;
		/// <summary>
		/// Passed on to SurveyMeasureView and called with true and then false around the attachment
		/// load.
		/// </summary>
		private readonly Action<bool> showLoadingView;
		private readonly Layout<View> parentQuestionContainer;
		/// <summary>
		/// Used in the grid ClassId and as a filter on every save, so an answer is found only when
		/// its sqId equals this value.
		/// </summary>
		private readonly int questionId;
		/// <summary>
		/// Disables every editor and also suppresses the default save of an empty date answer.
		/// </summary>
		private readonly bool isReadonly;
		private SurveyAnswerContainerViewModel ViewModel
		{
			get;
			set;
		}

		/// <summary>
		/// Builds no UI; the answer cells exist only after Init completes.
		/// </summary>
		public SurveyAnswerContainer(SurveyAnswerContainerViewModel viewModel, Layout<View> parentQuestionContainer, Action<SurveyAnswerContainer, View> openEditorOverlayView, Action<bool> showLoadingView, int questionId, bool isReadonly)
		{
			InitializeComponent();
			this.parentQuestionContainer = parentQuestionContainer;
			this.openEditorOverlayView = openEditorOverlayView;
			this.showLoadingView = showLoadingView;
			this.questionId = questionId;
			this.isReadonly = isReadonly;
			ViewModel = viewModel;
			BindingContext = ViewModel;
		}

		/// <summary>
		/// When there are no answers the grid is null, so Content stays unchanged and nothing is
		/// added to the parent layout.
		/// </summary>
		public async Task Init()
		{
			Grid answerElements = await GenerateMultiSelectionAnswerElements();
			if(answerElements != null)
			{
				Content = answerElements;
				parentQuestionContainer.Children.Add(Content);
			}
		}

		/// <summary>
		/// Returns the mapped value when the text is a key of UNICODE_EMOJIS, otherwise the text
		/// unchanged.
		/// </summary>
		private string CheckForUnicodeEmojis(string answerText)
		{
			string resultText = answerText;

			if (RSurveyAnswer.UNICODE_EMOJIS.ContainsKey(answerText))
			{
				resultText = RSurveyAnswer.UNICODE_EMOJIS.GetValueOrDefault(answerText);
			}

			return resultText;
		}

		/// <summary>
		/// UI Generation for Multiple Selection Survey Question
		/// </summary>
		private async Task<Grid> GenerateMultiSelectionAnswerElements()
		{
			// Stays null when Answers is null or empty, which is how Init knows to skip adding
			// anything.
			Grid answersGrid = null;
			if (ViewModel.Answers != null && ViewModel.Answers.Any())
			{
				answersGrid = SurveyViewHelper.GetStandardGrid(ViewModel.Answers.Count, 1);
				answersGrid.RowSpacing = 30;
				answersGrid.ClassId = questionId + "_ms_answer_grid_root";
				answersGrid.BackgroundColor = Color.White;
				int answersCount = ViewModel.Answers.Count;
				// Each cell has three columns (5 left border, star content, 20 right edge) and
				// five rows, or six when an editor is present.
				for (int i = 0; i < answersCount; ++i)
				{

					// Straight borders are coloured BoxViews; the right side uses images for
					// rounded corners.
					var boxTop = new BoxView
					{
						HorizontalOptions = LayoutOptions.FillAndExpand,
						HeightRequest = 5,
						Color = quaveTix.Helper.Colors.SAM_CDC,
					};

					var boxLeft = new BoxView
					{
						VerticalOptions = LayoutOptions.FillAndExpand,
						WidthRequest = 5,
						Color = quaveTix.Helper.Colors.SAM_CDC
					};

					var rightFillBox = new BoxView
					{
						WidthRequest = 20,
						Color = quaveTix.Helper.Colors.SAM_CDC
					};

					var boxBottom = new BoxView
					{
						WidthRequest = 5,
						Color = quaveTix.Helper.Colors.SAM_CDC
					};

					var topRightCorner = new Image
					{
						WidthRequest = 20,
						Source = "rounded_corner_top_right.png",
						Aspect = Aspect.Fill,
						VerticalOptions = LayoutOptions.FillAndExpand,
						HorizontalOptions = LayoutOptions.FillAndExpand,
					};

					var bottomRightCorner = new Image
					{
						WidthRequest = 20,
						Aspect = Aspect.Fill,
						Source = "rounded_corner_bottom_right.png",
						VerticalOptions = LayoutOptions.FillAndExpand,
						HorizontalOptions = LayoutOptions.FillAndExpand,
					};

					var answer = ViewModel.Answers.ElementAt(i);

					string answerLabelText = CheckForUnicodeEmojis(answer.text);

					var answerLabel = SurveyViewHelper.GetMultilineLabel(answerLabelText, 16, "", new Thickness(15, 0, 5, 5));
					answerLabel.ClassId = $"{answer.id}";
					var additionalAnswerView = false;
					View answerDetailsView = null;

					// Unknown non-std types get a null view from GetAdditionalAnswerView, so their
					// cell shows only the label.
					if (!answer.type.Equals("std"))
					{
						answerDetailsView = await GetAdditionalAnswerView(answer);
						additionalAnswerView = answerDetailsView != null;
					}

					Grid answerCell = new Grid()
					{
						RowSpacing = 0,
						ColumnSpacing = 0,
						ClassId = $"{answer.id}",
					};

					// BoxTop
					answerCell.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });

					// Label
					answerCell.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
					// Row layout: 0 top border (5), 1 padding (10), 2 label, optional 3 editor,
					// then padding (10) and bottom border (5); with an editor that is rows 0 to 5.
					answerCell.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
					if (additionalAnswerView)
					{
						answerCell.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
					}

					// BoxBottom
					answerCell.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
					answerCell.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });

					answerCell.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });
					answerCell.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
					answerCell.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });

					// The top border spans columns 0 and 1, because column 2 of rows 0 and 1 holds
					// the top-right corner image.
					answerCell.Children.Add(boxTop, 0 /* Column */, 0 /* Row */);
					Grid.SetColumnSpan(boxTop, 2);

					answerCell.Children.Add(boxLeft, 0, 0);
					// Spans every row: 6 with an editor, 5 without.
					Grid.SetRowSpan(boxLeft, additionalAnswerView ? 6 : 5);

					answerCell.Children.Add(topRightCorner, 2, 0);
					Grid.SetRowSpan(topRightCorner, 2);

					answerCell.Children.Add(answerLabel, 1, 2);

					if (additionalAnswerView)
					{
						answerCell.Children.Add(answerDetailsView, 1, 3);
					}

					answerCell.Children.Add(rightFillBox, 2, 2);
					// Fills column 2 between the two corner images: the label row alone, or the
					// label and editor rows.
					Grid.SetRowSpan(rightFillBox, additionalAnswerView ? 2 : 1);

					// Example: with an editor the corner covers rows 4 and 5 and the bottom border
					// sits on row 5; without one, rows 3 and 4 and row 4.
					answerCell.Children.Add(bottomRightCorner, 2, additionalAnswerView ? 4 : 3);
					Grid.SetRowSpan(bottomRightCorner, 2);

					answerCell.Children.Add(boxBottom, 0, additionalAnswerView ? 5 : 4);
					Grid.SetColumnSpan(boxBottom, 2);

					answersGrid.Children.Add(answerCell, 0 /* Column */, i /* Row */);
				}
			}

			return answersGrid;
		}

		/// <summary>
		/// Save Result for Text Answers
		/// </summary>
		public void SaveAnswerResult(string answerId, string result)
		{
			if(!ViewModel.Answers.Any())
				return;
			// Convert.ToInt32 throws on a non-numeric id and gives 0 for null. An id with no
			// matching answer for this question saves nothing, silently.
			int answerIdInt = Convert.ToInt32(answerId);
			var answer = ViewModel.Answers.FirstOrDefault(arg => arg.id == answerIdInt && arg.sqId == questionId);
			if (answer != null)
			{
				// Always records the answer as selected.
				SurveyManagementManager.Instance.UpdateAnswer(answer, result, answerSelected: true, SurveyExecutionPage.SUAGID);
			}
		}

		/// <summary>
		/// save answer result for measure
		/// </summary>
		private void SaveAnswerMeasureResult(string answerId, string measureObjectId)
		{
			if (!ViewModel.Answers.Any())
				return;
			int answerIdInt = Convert.ToInt32(answerId);
			var answer = ViewModel.Answers.FirstOrDefault(arg => arg.id == answerIdInt && arg.sqId == questionId);
			if (answer == null)
				return;
			if (!SurveyManagementManager.Instance.UpdateMeasureAnswer(answer, measureObjectId, SurveyExecutionPage.SUAGID))
			{
				// A failed save only shows a toast; nothing is retried.
				DependencyService.Get<IMessageHelper>().DisplayToast("Error while saving local db measures survey user response", true);
			}
		}

		/// <summary>
		/// save answer result for attachment
		/// </summary>
		private void SaveAnswerAttachmentResult(string answerId, string surveyAttachmentObjectId, bool attachmentAdded)
		{
			if (!ViewModel.Answers.Any())
				return;

			// The lookup and the update are queued on the main thread, so this method returns
			// before the save has run.
			Device.BeginInvokeOnMainThread(() =>
			{
				int answerIdInt = Convert.ToInt32(answerId);
				var answer = ViewModel.Answers.FirstOrDefault(arg => arg.id == answerIdInt && arg.sqId == questionId);
				if (answer == null)
					return;
				if (!SurveyManagementManager.Instance.UpdateAttachmentAnswer(answer, surveyAttachmentObjectId, SurveyExecutionPage.SUAGID, attachmentAdded))
				{
					DependencyService.Get<IMessageHelper>().DisplayToast("Error while saving local db attachment survey user response", true);
				}
			});
		}

		/// <summary>
		/// Other types require specialized user control.
		/// </summary>
		private async Task<View> GetAdditionalAnswerView(RSurveyAnswer answer)
		{
			View answerView = null;
			// An empty string means there is no saved response yet.
			var currentResult = answer.userRespond != null ? answer.userRespond.saAnswerText : "";
			var answerId = answer.id.ToString();
			switch (answer.type) {
				// Shows the saved value parsed with the "yyyy-MM-dd HH:mm:ss" pattern, or the
				// current time when nothing is saved.
				case "datefield":
					var dateView = new EntryContentView
					{
						IsRequired = true,
						IsEnabled = !isReadonly,
						Entry = string.IsNullOrWhiteSpace(currentResult) ? DateTime.Now : DateFormatter.ParseStringToDateTime(currentResult, "yyyy-MM-dd HH:mm:ss"),
						ClassId = answerId,
						Label = Localize.GetString("common_label_select_date"),
						EntryCompleted = new Command((obj) =>
						{
							var entryView = obj as EntryContentView;
							if (entryView != null)
							{
								var result = entryView.Entry;
								// Saves only when the entry value is a DateTime, converting it to
								// the effective-format string first.
								if (result is DateTime)
								{
									var ptaDateTime = (DateTime)result;
									var ptaDateTimeEffectiveFormat = DateFormatter.ParseDateTimeToPTAEffectiveFormatString(ptaDateTime);
									SaveAnswerResult(entryView.ClassId, ptaDateTimeEffectiveFormat);
								}
							}
						})
					};
					// When editable and still empty, stores the current effective time at build
					// time, so an untouched date answer is still recorded as selected.
					if (!isReadonly && string.IsNullOrWhiteSpace(currentResult))
						SaveAnswerResult(answerId, DateFormatter.GetPtaEffectiveTime());
					answerView = SurveyViewHelper.GetGridWithEntryContentView(dateView);
					break;
				case "tfield":
				case "textarea":
				case "tfieldduty":
					// Only tfieldduty is marked required.
					bool isRequired = answer.type == "tfieldduty";
					var entryView = new EntryContentView
					{
						IsRequired = isRequired,
						IsEnabled = !isReadonly,
						Entry = currentResult,
						Label = Localize.GetString("survey_answer_textfield_label"),
					};
					answerView = SurveyViewHelper.GetGridWithEntryContentView(entryView);
					// No save command is attached here; tapping passes the wrapping grid, whose
					// ClassId is set to the answer id below, to the overlay callback.
					entryView.Tapped += (object sender, EventArgs e) =>
					{
						openEditorOverlayView?.Invoke(this, answerView);
					};
					break;
				case "numberfield":
					// A saved value that is not an integer shows as 0; for example "12.5" or ""
					// both show 0.
					if (!int.TryParse(currentResult, out int answerResult))
						answerResult = 0;
					var numberView = new EntryContentView
					{
						IsRequired = false,
						IsEnabled = !isReadonly,
						IsNumeric = true,
						ClassId = answerId,
						Entry = answerResult,
						Label = Localize.GetString("survey_answer_numberfield_label"),
						EntryCompleted = new Command((obj) =>
						{
							var entryView = obj as EntryContentView;
							if (entryView == null)
								return;
							SaveAnswerResult(entryView.ClassId, Convert.ToString(entryView.Entry));
						})
					};
					answerView = SurveyViewHelper.GetGridWithEntryContentView(numberView);
					break;
				case "measure_grid":
				case "measure":
					IList<RMeasureDetail> measures = new List<RMeasureDetail>();
					if (answer.userRespond?.measureRelations != null && answer.userRespond.measureRelations.Any())
					{
						foreach (var measureRelation in answer.userRespond.measureRelations)
						{
							// A relation is looked up by gmId when that is nonzero, otherwise by
							// its object id.
							var measureDetail = measureRelation.gmId != 0 ? MeasureManager.Instance.GetFromDB(measureRelation.gmId) : MeasureManager.Instance.GetFromDBByObjectId(measureRelation.MeasureObjectId);
							if (measureDetail != null)
							{
								measures.Add(measureDetail);
							}
							else
							{
								Logger.WriteLine($"NOT FOUND Load from remote measureRelation.gmId ---> {measureRelation.gmId}");
								// A relation found neither locally nor remotely is left out of the
								// list.
								var measureDetailFromServer = await MeasureManager.Instance.GetById(measureRelation.gmId);
								if (measureDetailFromServer != null)
								{
									measures.Add(measureDetailFromServer);
								}
							}
						}
					}
					// The measure view saves through SaveAnswerMeasureResult and removes relations
					// through DeleteMeasureRelation.
					answerView = new SurveyMeasureView(answerId, SaveAnswerMeasureResult, DeleteMeasureRelation, showLoadingView, measures, isReadonly);
					break;
				case "attachment":
					IList<RAttachment> savedAttachments = new List<RAttachment>();
					if (answer.userRespond?.attachments != null)
					{
						showLoadingView(true);
						if (answer.userRespond.attachments.Any())
							savedAttachments = answer.userRespond.attachments;
						showLoadingView(false);
					}
					answerView = new SurveyAttachmentView(answerId, savedAttachments, SaveAnswerAttachmentResult, isReadonly);
					break;
			}

			if (answerView != null)
			{
				// Setting ClassId to the answer id lets the overlay and the callbacks map the view
				// back to its answer.
				answerView.ClassId = answerId;
			}

			return answerView;
		}

		private void DeleteMeasureRelation(string measureSamId)
		{
			// A non-numeric id is ignored. Otherwise each answer's relations are tried in turn,
			// stopping at the first one the manager reports as deleted.
			if (int.TryParse(measureSamId, out int measureSamIdInt))
			{
				foreach (var answer in ViewModel.Answers)
				{
					if (answer.userRespond != null)
					{
						if (SurveyManagementManager.Instance.DeleteMeasureRelation(measureSamIdInt, answer.userRespond.measureRelations))
							break;
					}
				}
			}
		}
	}
}
