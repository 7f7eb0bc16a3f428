/*
 * Holds the bindable state of a page where a date range and topics are chosen before a PDF is
 * generated. Each setter raises a property change so bound controls refresh. Some setters cascade:
 * a topic count above zero enables the generate button, and that setter in turn sets the button's
 * opacity. The two entry-completed commands record the chosen dates and unlock the instruction
 * button once both dates exist.
 */
using System;
using System.Windows.Input;
using LocalizationPortableLib;
using quaveTix.UI.Views.CustomViews;
using Xamarin.Forms;

namespace quaveTix.UI.ViewModel
{
    public class SafetyPassPageViewModel : BaseViewModel
    {
        private string selectAllButtonText;
        
        private bool isAdminModeActive;

        private DateTime dateFromValue;

        private DateTime dateToValue;

        private bool showInstructionButtonEnabled;

        private double showInstructionButtonOpacity;

        private bool isTopicListVisible;

        private bool isArbMedListVisible;
        
        private int selectedTopicCount;

        private double generatePdfButtonOpacity;

        private bool generatePdfButtonEnabled;

        private bool isSelectAllButtonEnabled;

        private double selectAllButtonOpacity;

        private Command entryDateFromCompleted;

        private Command entryDateToCompleted;

        public SafetyPassPageViewModel()
        {
            // The default range covers the whole calendar year that DateTime.Today falls in, from
            // 1 January to 31 December.
            DateFromValue = new DateTime(DateTime.Today.Year, 1, 1);
            DateToValue = new DateTime(DateTime.Today.Year, 12, 31);
            // The instruction and PDF buttons start disabled and dimmed to 0.3. The PDF opacity is
            // also set directly here, although the GeneratePdfButtonEnabled setter would set it
            // too.
            ShowInstructionButtonEnabled = false;
            ShowInstructionButtonOpacity = 0.3;
            GeneratePdfButtonEnabled = false;
            GeneratePdfButtonOpacity = 0.3;
            IsTopicListVisible = false;
            // Select-all is dimmed without touching IsSelectAllButtonEnabled, which defaults to
            // false, so the flag and the opacity agree from the start.
            SelectAllButtonOpacity = 0.3;
            // The button starts with the select-all wording; DeselectAllButtonLabel supplies the
            // other wording that SelectAllButtonText can take.
            SelectAllButtonText = SelectAllButtonLabel;
        }

        /// <summary>
        /// Each label is looked up through Localize on every read, so no text is cached in this
        /// class.
        /// </summary>
        public string SelectAllButtonLabel => Localize.GetString("safety_pass_button_select_all");

        public string DeselectAllButtonLabel => Localize.GetString("safety_pass_button_deselect_all");

        public string LabelDateFrom => Localize.GetString("safety_pass_date_from_label");

        public string LabelDateTo => Localize.GetString("safety_pass_date_to_label");

        public string ShowInstructionButtonText => Localize.GetString("safety_pass_btn_show_instructions");

        public string GeneratePdfText => Localize.GetString("safety_pass_button_generate");

        public string UserSelectionCancelButton => Localize.GetString("Cancel");

        public string TimeIntervalHeaderLabel => Localize.GetString("safety_pass_time_header_label");

        public string DataHeaderLabel => Localize.GetString("safety_pass_data_header_label");

        public string SelectAllButtonText
        {
            get => selectAllButtonText;
            set
            {
                selectAllButtonText = value;
                RaisePropertyChanged(nameof(SelectAllButtonText));
            }
        }

        public bool IsAdminModeActive
        {
            get => isAdminModeActive;
            set
            {
                isAdminModeActive = value;
                RaisePropertyChanged(nameof(IsAdminModeActive));
            }
        }

        public DateTime DateFromValue
        {
            get => dateFromValue;
            set
            {
                dateFromValue = value;
                RaisePropertyChanged(nameof(DateFromValue));
            }
        }

        public DateTime DateToValue
        {
            get => dateToValue;
            set
            {
                dateToValue = value;
                RaisePropertyChanged(nameof(DateToValue));
            }
        }

        public bool ShowInstructionButtonEnabled
        {
            get => showInstructionButtonEnabled;
            set
            {
                showInstructionButtonEnabled = value;
                RaisePropertyChanged(nameof(ShowInstructionButtonEnabled));
            }
        }

        public double ShowInstructionButtonOpacity
        {
            get => showInstructionButtonOpacity;
            set
            {
                showInstructionButtonOpacity = value;
                RaisePropertyChanged(nameof(ShowInstructionButtonOpacity));
            }
        }

        public bool IsTopicListVisible
        {
            get => isTopicListVisible;
            set
            {
                isTopicListVisible = value;
                RaisePropertyChanged(nameof(IsTopicListVisible));
            }
        }

        public bool IsArbMedListVisible
        {
            get => isArbMedListVisible;
            set
            {
                isArbMedListVisible = value;
                RaisePropertyChanged(nameof(IsArbMedListVisible));
            }
        }

        /// <summary>
        /// Besides notifying, this setter drives the PDF button: the count alone decides whether
        /// generation is allowed.
        /// </summary>
        public int SelectedTopicCount
        {
            get => selectedTopicCount;
            set
            {
                selectedTopicCount = value;
                RaisePropertyChanged(nameof(SelectedTopicCount));
                // A count of 1 or more enables generation; 0 or a negative count disables it. The
                // chained setter then sets the opacity, for example 3 gives 1.0 and 0 gives 0.3.
                GeneratePdfButtonEnabled = selectedTopicCount > 0;
            }
        }

        /// <summary>
        /// SelectedStartDate and SelectedEndDate stay null until the entry-completed commands run,
        /// and they are kept apart from DateFromValue and DateToValue, which hold the bindable
        /// defaults.
        /// </summary>
        public DateTime? SelectedStartDate { get; set; }

        public DateTime? SelectedEndDate { get; set; }

        public double GeneratePdfButtonOpacity
        {
            get => generatePdfButtonOpacity;
            set
            {
                generatePdfButtonOpacity = value;
                RaisePropertyChanged(nameof(GeneratePdfButtonOpacity));
            }
        }

        public bool GeneratePdfButtonEnabled
        {
            get => generatePdfButtonEnabled;
            set
            {
                generatePdfButtonEnabled = value;
                RaisePropertyChanged(nameof(GeneratePdfButtonEnabled));
                // Enabling restores full opacity and disabling dims it to 0.3, so callers only
                // need to set the flag.
                GeneratePdfButtonOpacity = value ? 1.0 : 0.3;
            }
        }

        public bool IsSelectAllButtonEnabled
        {
            get => isSelectAllButtonEnabled;
            set
            {
                isSelectAllButtonEnabled = value;
                RaisePropertyChanged(nameof(IsSelectAllButtonEnabled));
                // Keeps the select-all opacity tied to its flag in the same 1.0 or 0.3 way as the
                // PDF button.
                SelectAllButtonOpacity = value ? 1.0 : 0.3;
            }
        }

        public double SelectAllButtonOpacity
        {
            get => selectAllButtonOpacity;
            set
            {
                selectAllButtonOpacity = value;
                RaisePropertyChanged(nameof(SelectAllButtonOpacity));
            }
        }

        /// <summary>
        /// The command is created on first read and reused afterwards. Its parameter must be an
        /// EntryContentView; anything else, including null, is ignored. The view's Entry is cast to
        /// DateTime and stored as the start date. If an end date was already recorded, the
        /// instruction button becomes enabled and opaque.
        /// </summary>
        public ICommand EntryDateFromCompleted
        {
            get => entryDateFromCompleted ??
                   (entryDateFromCompleted = new Command((o) =>
                   {
                       var parameter = o as EntryContentView;
                       if (parameter != null)
                       {
                           SelectedStartDate = (DateTime)parameter.Entry;
                           if (SelectedEndDate.HasValue)
                           {
                               ShowInstructionButtonEnabled = true;
                               ShowInstructionButtonOpacity = 1.0;
                           }
                       }
                   }));
        }

        /// <summary>
        /// This mirrors EntryDateFromCompleted for the end date. Whichever date is completed second
        /// enables the instruction button, and nothing in this class disables it again.
        /// </summary>
        public ICommand EntryDateToCompleted
        {
            get => entryDateToCompleted ??
                   (entryDateToCompleted = new Command((o) =>
                   {
                       var parameter = o as EntryContentView;
                       if (parameter != null)
                       {
                           SelectedEndDate = (DateTime)parameter.Entry;
                           if (SelectedStartDate.HasValue)
                           {
                               ShowInstructionButtonEnabled = true;
                               ShowInstructionButtonOpacity = 1.0;
                           }
                       }
                   }));
        }
    }
}
