/*
 * Realm-persisted training instruction record whose string fields, filled from JSON, feed
 * display-only properties for list cells. The stored utSpecialStatus, utCanStart, utPages and
 * tType values are matched against the status and type constants to produce colors, localized
 * labels, icons and start flags. The status-driven getters return a neutral value when IsValid is
 * false, meaning the object was deleted or its realm closed. Ignored properties are computed on
 * each read or kept in plain fields and are not stored, and several setters raise PropertyChanged
 * so bound views refresh. Selecting a row runs SelectInstructionCommand, which broadcasts the
 * chosen instruction through MessagingCenter.
 */
using LocalizationPortableLib;
using Newtonsoft.Json;
using Realms;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Interfaces;
using System;
using System.Text;
using System.Windows.Input;
using Xamarin.Forms;

namespace quaveTix.Models.Training
{
    [Preserve(AllMembers = true)]
    public class RInstruction : RealmObject
    {
        public const string CLASS_NAME = "RInstruction";
        /// <summary>
        /// Message key for the MessagingCenter broadcast; a subscriber must use this exact string
        /// with sender and argument types RInstruction to receive the selection.
        /// </summary>
        public const string MSG_INSTRUCTION_SELECTED = "instruction_selected";
        /// <summary>
        /// Values that utSpecialStatus is compared against with exact, case-sensitive string
        /// matches; a value matching none of them gets the default black color and an empty label.
        /// </summary>
        public const string STATUS_OPEN = "open";
        public const string STATUS_STARTED = "started";
        public const string STATUS_ABORT = "abort";
        public const string STATUS_DONE = "done";
        public const string STATUS_SOON = "soon";
        public const string STATUS_CLOSED = "closed";
        public const string STATUS_NO_CHANCE = "nochance";
        public const string STATUS_LAST_CHANCE = "lastchance";
        public const string STATUS_REQUIRE = "require";
        public const string STATUS_CANTSTART = "cantstart";
        public const string STATUS_LOCKED = "lockedTopic";
        public const string STATUS_SOON_CONTINUES_AFTER_END = "soonContinuesAfterEnd";
        /// <summary>
        /// Values compared against tType: a standard instruction needs a non-"0" page count to be
        /// startable, while a document does not.
        /// </summary>
        public const string TYPE_STANDARD = "standard";
        public const string TYPE_DOCUMENT = "document";
        public const string TYPE_EXTERNAL = "external";

        /// <summary>
        /// A fresh GUID is generated for every constructed instance, so each new object gets a
        /// distinct primary key unless the deserializer or caller overwrites it before it is added
        /// to the realm.
        /// </summary>
        [PrimaryKey]
        [Preserve]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        [Preserve]
        public string idHash { get; set; }

        [Preserve]
        public string utId { get; set; }


        [Preserve]
        public string utTid { get; set; }


        [Preserve]
        public string utHeadline { get; set; }


        /// <summary>
        /// Kept as text and only turned into a DateTime when displayed, through LocalizeDate.
        /// </summary>
        [Preserve]
        public string utStart { get; set; }


        [Preserve]
        public string utEnd { get; set; }


        [Preserve]
        public string utRevisiondate { get; set; }


        [Preserve]
        public string tType { get; set; }

        [Preserve]
        public string utPages { get; set; }


        /// <summary>
        /// Compared as the string "1"; any other value, including null or blank, leaves the
        /// instruction not startable.
        /// </summary>
        [Preserve]
        public string utCanStart { get; set; }


        [Preserve]
        public string utStatus { get; set; }


        /// <summary>
        /// Drives color, label, validity row, icon and start flags; matched against the STATUS_
        /// constants.
        /// </summary>
        [Preserve]
        public string utSpecialStatus { get; set; }

        [Preserve]
        public string ptaEffective { get; set; }

        [Preserve]
        public int utLastPage { get; set; }

        /// <summary>
        /// Maps the JSON key tAllowAsGrpUw onto a clearer property name and defaults to false when
        /// the key is absent.
        /// </summary>
        [Preserve]
        [JsonProperty("tAllowAsGrpUw")]
        public bool IsGroupExecutionAble { get; set; } = false;

        /// <summary>
        /// Getter-only, so Realm does not store it. It requires a live object, the group flag, a
        /// non-document type and the user right, in that order; because &amp;&amp; short-circuits,
        /// the right check runs only when the first three pass.
        /// </summary>
        public bool CanPerformGroupInstruction
        {
            get
            {
                bool result = IsValid && IsGroupExecutionAble && tType != TYPE_DOCUMENT && UserRightManager.HasRight("urUsrGrpUw", false);
                return result;
            }
        }



        [Preserve]
        public RInstruction()
        {
            // The command's parameter, not necessarily this object, is the payload that
            // InstructionSelected broadcasts.
            SelectInstructionCommand = new Command<RInstruction>(InstructionSelected);
        }

        private void InstructionSelected(RInstruction instruction)
        {
            // Sends this object as the sender and the command parameter as the argument under
            // MSG_INSTRUCTION_SELECTED.
            MessagingCenter.Send<RInstruction, RInstruction>(this, MSG_INSTRUCTION_SELECTED, instruction);
        }
        /// <summary>
        /// Backing field for StatusColor; the getter recomputes it on every read, so a value stored
        /// through the setter is overwritten on the next get.
        /// </summary>
        Color statusColor;
        [Ignored]
        public Color StatusColor
        {
            get
            {
                // Starts from black so that an invalid object or an unmatched status, such as
                // soonContinuesAfterEnd, shows black.
                statusColor = Color.Black;
                if (!IsValid)
                    return statusColor;
                switch (utSpecialStatus)
                {

                    case STATUS_OPEN:
                        statusColor = Colors.InstructionOpen;
                        break;

                    case STATUS_STARTED:
                        statusColor = Colors.InstructionStarted;
                        break;

                    case STATUS_CANTSTART:
                        statusColor = Colors.InstructionCantStart;
                        break;

                    case STATUS_ABORT:
                        statusColor = Colors.InstructionAbort;
                        break;

                    case STATUS_DONE:
                        statusColor = Colors.InstructionDone;
                        break;

                    case STATUS_SOON:
                        statusColor = Colors.InstructionSoon;
                        break;

                    case STATUS_CLOSED:
                        statusColor = Colors.InstructionClosed;
                        break;

                    case STATUS_NO_CHANCE:
                        statusColor = Colors.InstructionNoChance;
                        break;
                    case STATUS_LAST_CHANCE:
                        // Goes through the property setter, which writes the same backing field,
                        // so the value returned below is still the last-chance color.
                        StatusColor = Colors.InstructionLastChance;
                        break;

                    case STATUS_REQUIRE:
                        statusColor = Colors.InstructionRequire;
                        break;

                    // A locked topic reuses the closed color instead of having one of its own.
                    case STATUS_LOCKED:
                        statusColor = Colors.InstructionClosed;
                        break;
                }
                return statusColor;
            }
            set { statusColor = value; }
        }

        /// <summary>
        /// Builds an ARGB hex string with alpha first: for R=1, G=0.5, B=0, A=1 the channels become
        /// 255, 127 (the cast truncates 127.5), 0 and 255, giving "#FF7F0000". Realm ignores it
        /// because it has no setter.
        /// </summary>
        public string StatusColorHex
        {
            get
            {
                var r = (int)(StatusColor.R * 255);
                var g = (int)(StatusColor.G * 255);
                var b = (int)(StatusColor.B * 255);
                var a = (int)(StatusColor.A * 255);

                return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", a, r, g, b);
            }
        }
        /// <summary>
        /// As with statusColor, the getter resets this to empty and recomputes it on every read.
        /// </summary>
        string statusLabel;
        [Ignored]
        public string StatusLabel
        {
            get
            {
                statusLabel = string.Empty;
                if (!IsValid)
                    return statusLabel;
                switch (utSpecialStatus)
                {

                    case STATUS_OPEN:
                        statusLabel = Localize.GetString("instruction_status_open");
                        break;

                    case STATUS_STARTED:
                        statusLabel = Localize.GetString("instruction_status_started");
                        break;

                    case STATUS_CANTSTART:
                        statusLabel = Localize.GetString("instruction_status_cantstart");
                        break;

                    case STATUS_ABORT:
                        statusLabel = Localize.GetString("instruction_status_abort");
                        break;

                    case STATUS_DONE:
                        statusLabel = Localize.GetString("instruction_status_done");
                        break;

                    case STATUS_SOON:
                        statusLabel = Localize.GetString("instruction_status_soon");
                        break;

                    case STATUS_CLOSED:
                        statusLabel = Localize.GetString("instruction_status_closed");
                        break;

                    case STATUS_NO_CHANCE: //="nochance">
                        statusLabel = Localize.GetString("instruction_status_nochance");
                        break;
                    case STATUS_LAST_CHANCE://="lastchance">
                        statusLabel = Localize.GetString("instruction_status_last_chance");
                        break;
                    case STATUS_REQUIRE://="require">
                        statusLabel = Localize.GetString("instruction_status_require");
                        break;
                    case STATUS_LOCKED:// status_locked
                        statusLabel = Localize.GetString("instruction_status_locked");
                        break;

                }
                return statusLabel;
            }
            set { statusLabel = value; }
        }
        [Ignored]
        public string EndDateLabel
        {
            get
            {

                return Localize.GetString("instrution_overview_page_item_lbl_end");

            }

        }
        [Ignored]
        public string StartDateLabel
        {
            get
            {
                return Localize.GetString("instrution_overview_page_item_lbl_start");

            }

        }
        [Ignored]
        public string PagesCountLabel
        {

            get
            {

                return Localize.GetString("instruction_overview_page_pages_count_label");

            }

        }
        [Ignored]
        public string TypeLabel
        {

            get
            {

                return Localize.GetString("instruction_overview_page_type_label");

            }

        }
        [Ignored]
        public string LocalizedStartDate
        {
            get
            {
                if (!IsValid)
                    return string.Empty;
                // An empty or unparsable utStart yields an empty string, not an exception; see
                // LocalizeDate.
                return LocalizeDate(utStart);
            }
        }
        [Ignored]
        public string LocalizedEndDate
        {
            get
            {
                if (!IsValid)
                    return string.Empty;
                return LocalizeDate(utEnd);
            }
        }


        bool isValidRowVisible;
        /// <summary>
        /// Not set from outside in the shown code; ValidToOrFromLabel and ValidToOrFromValue flip
        /// it as a side effect of being read. The setter raises PropertyChanged only when the value
        /// actually changes, so repeated reads do not flood bindings.
        /// </summary>
        public bool IsValidRowVisible
        {
            get { return isValidRowVisible; }
            set
            {
                if (isValidRowVisible != value)
                {
                    isValidRowVisible = value;
                    RaisePropertyChanged(nameof(IsValidRowVisible));
                }

            }
        }

        /// <summary>
        /// REQUIRE and CANTSTART describe an instruction not open yet, so they show a "valid from"
        /// caption; any other non-blank status shows "valid until". A blank status hides the row.
        /// </summary>
        [Ignored]
        public string ValidToOrFromLabel
        {
            get
            {
                if (!IsValid)
                    return string.Empty;
                if (!string.IsNullOrWhiteSpace(utSpecialStatus))
                {
                    if (utSpecialStatus.Equals(STATUS_REQUIRE) || utSpecialStatus.Equals(STATUS_CANTSTART))
                    {
                        IsValidRowVisible = true;

                        return Localize.GetString("instruction_overvie_page_valid_from");

                    }
                    else
                    {
                        IsValidRowVisible = true;
                        return Localize.GetString("instruction_overvie_page_valid_until");
                    }
                }
                else
                {
                    IsValidRowVisible = false;
                    return string.Empty;
                }
            }

        }
        /// <summary>
        /// Uses the same branching as ValidToOrFromLabel, pairing the start date with "valid from"
        /// and the end date with "valid until", so whichever of the two a view reads first sets the
        /// same row visibility.
        /// </summary>
        [Ignored]
        public string ValidToOrFromValue
        {
            get
            {
                if (!IsValid)
                    return string.Empty;
                if (!string.IsNullOrWhiteSpace(utSpecialStatus))
                {
                    if (utSpecialStatus.Equals(STATUS_REQUIRE) || utSpecialStatus.Equals(STATUS_CANTSTART))
                    {
                        IsValidRowVisible = true;
                        return LocalizedStartDate;
                    }
                    else
                    {
                        IsValidRowVisible = true;
                        return LocalizedEndDate;
                    }
                }
                else
                {
                    IsValidRowVisible = false;
                    return string.Empty;
                }
            }

        }
        /// <summary>
        /// Returns "" for null or whitespace input. DateTime.Parse uses the current culture, and an
        /// unparsable string lands in the catch, which logs it to the console and also returns "",
        /// so callers never see a parse exception.
        /// </summary>
        private string LocalizeDate(string date)
        {
            var result = "";
            try
            {
                if (!string.IsNullOrWhiteSpace(date))
                {
                    var theDate = DateTime.Parse(date);
                    result = DateFormatter.Format(theDate);

                }

            }
            catch (Exception e)
            {
                Console.WriteLine("RInstruction LocalizedDate:  " + e);
                return result;
            }
            return result;
        }
        bool isExpanded;
        [Ignored]
        public bool IsExpanded
        {
            get { return isExpanded; }
            // Swaps the arrow icon to match the new state; setting ExpandImage raises its own
            // change notification before IsExpanded's is raised.
            set
            {
                isExpanded = value;
                if (IsExpanded)
                {
                    ExpandImage = "ic_expand_less.png";

                }
                else {

                    ExpandImage = "ic_expand_more.png";
                }


                RaisePropertyChanged(nameof(IsExpanded));
            }
        }
        /// <summary>
        /// Starts with the collapsed arrow, matching isExpanded's default of false.
        /// </summary>
        string expandImage = "ic_expand_more.png";
        [Ignored]
        public string ExpandImage
        {

            get { return expandImage; }
            set
            {
                expandImage = value;
                RaisePropertyChanged(nameof(ExpandImage));
            }

        }

        double height;
        [Ignored]
        public double Height
        {
            get { return height; }
            set
            {
                height = value;
                RaisePropertyChanged(nameof(Height));
            }

        }
        /// <summary>
        /// The getter recomputes this field on each read, while the setter ignores its value and
        /// picks the icon from utCanStart and utPages alone.
        /// </summary>
        string startImage;
        [Ignored]
        public string StartImage
        {
            get
            {
                if (!IsValid)
                    return string.Empty;
                if (!string.IsNullOrWhiteSpace(utSpecialStatus))
                {
                    if (utSpecialStatus.Equals(STATUS_DONE))
                    {

                        //#hotFIX if android 4.4.4 show no history icon because it will miss the webview result
                        bool hasProblemWidWebViewResult = false;
                        // Only Android can trigger the exclusion; the API level comes back as a
                        // string, and a non-numeric value leaves the history icon shown.
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            if (int.TryParse(DependencyService.Get<IDeviceInformation>().GetApiLevel(), out var apiLevel))
                                hasProblemWidWebViewResult = (apiLevel == 19);
                        }
                        if (hasProblemWidWebViewResult)
                        {
                            return string.Empty;
                        }
                        else
                            return "outline_pageview_black_24.png";
                    }
                    else if (utSpecialStatus.Equals(STATUS_NO_CHANCE))
                    {
                        //no settings history for a repeated instruction
                        return string.Empty;
                    }

                }
                // Blocked icon is the default; it is replaced only when the same start condition
                // that CanStart checks holds.
                startImage = "ic_block_black";
                if (!string.IsNullOrWhiteSpace(utCanStart))
                {
                    // Example: utCanStart "1", utPages "3" and type standard gives the play icon;
                    // utCanStart "1" with type document gives it regardless of pages; utPages "0"
                    // on a standard instruction keeps it blocked.
                    if ((utCanStart.Equals("1") && !utPages.Equals("0") && tType.Equals(TYPE_STANDARD)) || (utCanStart.Equals("1") && tType.Equals(TYPE_DOCUMENT)))
                    {
                        startImage = "ic_play_circle_outline_black.png";
                    }
                }
                return startImage;
            }
            set
            {
                startImage = value;
                if (utCanStart.Equals("1") && !utPages.Equals("0"))
                {
                    startImage = "ic_play_circle_outline_black.png";

                }
                else { startImage = "ic_block_black.png"; }
                RaisePropertyChanged(nameof(StartImage));
            }
        }
        int displayWidth;
        [Ignored]
        public int DisplayWidth
        {
            get
            {
                // Asks the platform service again on every read, so the value follows rotation or
                // resizing, and the field only caches the last reading.
                displayWidth = DependencyService.Get<IScreenSizeHelper>().GetDisplayWidthDp();
                return displayWidth;
            }
        }
        [Ignored]
        public bool IsNoDocument
        {
            get
            {
                // A deleted or detached object is treated as not a document.
                if (!IsValid)
                    return true;
                return (!tType.Equals(TYPE_DOCUMENT));
            }
        }
        [Ignored]
        public ICommand SelectInstructionCommand { get; set; }

        [Ignored]
        public string QueueItemTitle
        {
            get
            {
                if (!IsValid)
                    return string.Empty;
                return utHeadline;

            }
        }
        /// <summary>
        /// Mirrors StartImage's play condition, but DONE and NOCHANCE return false first, so
        /// finished or repeated instructions can never be started.
        /// </summary>
        [Ignored]
        public bool CanStart
        {
            get
            {
                if (!IsValid)
                    return false;
                if (!string.IsNullOrWhiteSpace(utSpecialStatus))
                {
                    if (utSpecialStatus.Equals(STATUS_DONE))
                    {
                        return false;
                    }
                    else if (utSpecialStatus.Equals(STATUS_NO_CHANCE)) {
                        return false;
                    }

                }
                if (!string.IsNullOrWhiteSpace(utCanStart))
                {
                    if ((utCanStart.Equals("1") && !utPages.Equals("0") && tType.Equals(TYPE_STANDARD)) || (utCanStart.Equals("1") && tType.Equals(TYPE_DOCUMENT)))
                    {
                        return true;
                    }
                }

                return false;
            }
        }
        /// <summary>
        /// Not the exact negation of CanStart: for status "open" with utCanStart "0", both CanStart
        /// and CantStart are false. Here a blank status counts as unable to start.
        /// </summary>
        [Ignored]
        public bool CantStart
        {
            get
            {
                if (!IsValid)
                    return true;
                return string.IsNullOrWhiteSpace(utSpecialStatus)
                || utSpecialStatus == STATUS_CLOSED
                || utSpecialStatus == STATUS_LOCKED
                || utSpecialStatus == STATUS_REQUIRE
                || utSpecialStatus == STATUS_CANTSTART
                || utSpecialStatus == STATUS_NO_CHANCE;
            }
        }
        bool isSelected;
        [Ignored]
        public bool IsSelected
        {
            get { return isSelected; }
            // Raises a change for BackgroundColor instead of IsSelected, because the cell binds
            // the derived color.
            set
            {
                isSelected = value;
                RaisePropertyChanged(nameof(BackgroundColor));
            }
        }
        [Ignored]
        public Color BackgroundColor
        {
            get
            {
                // Selected rows get the highlight color and all other rows stay transparent so the
                // list background shows through.
                if (IsSelected)
                {
                    return Helper.Colors.SAM_CDC;
                }
                return Color.Transparent;
            }
        }
    }
}
