/*
 * Holds the app's palette as static Color values, several with a matching hex string, plus a
 * brightness helper that picks black or white text for a given background. Many entries reuse
 * others by reference, so one change reaches every alias. Static readonly fields are set in
 * textual order, so an alias must stay below the field it copies, or it reads the default Color.
 */
using Xamarin.Forms;

namespace quaveTix.Helper
{
    public static class Colors
    {
        /// <summary>
        /// Scales the 0–1 channels to 0–255 and takes the weighted root. The weights sum to 1, so
        /// the result runs from 0 for black to 255 for white. Pure red gives 255·√0.299 ≈ 139.4,
        /// and pure blue gives 255·√0.114 ≈ 86.1.
        /// </summary>
        public static double GetBrightness(Xamarin.Forms.Color color)
        {
            double red = color.R * 255;
            double green = color.G * 255;
            double blue = color.B * 255;

            // HSP equation
            return System.Math.Sqrt(
                red * red * .299 +
                green * green * .587 +
                blue * blue * .114);
        }

        /// <summary>
        /// The threshold is half of 255, so a red background gets black text (139.4) and a blue one
        /// gets white (86.1). Alpha is not read, so a translucent color is judged as if it were
        /// opaque.
        /// </summary>
        public static Color GetReadableTextColor(Color backgroundColor)
        {
            return GetBrightness(backgroundColor) < 127.5 ? Color.White : Color.Black;
        }

        // Common Colors
        public static readonly string SAM_CDC_HEX = "#61b23a";
        /// <summary>
        /// Parsed from SAM_CDC_HEX, so the string and the Color always agree.
        /// </summary>
        public static readonly Color SAM_CDC = Color.FromHex(SAM_CDC_HEX);
        public static readonly Color SAM_LIGHT_GREEN = Color.FromHex("#82f04d");
        public static readonly string SAM_COMPLEMENT_HEX = "#384f63";
        /// <summary>
        /// Parses its own literal rather than SAM_COMPLEMENT_HEX, so the two must be edited
        /// together.
        /// </summary>
        public static readonly Color SAM_COMPLEMENT = Color.FromHex("#384f63");
        public static readonly Color LightGrayListViewBG = Color.FromHex("#f6f7fa");
         

        // checklist done
        public static readonly string HexDone = "#5fb437";
        /// <summary>
        /// Each status hex string feeds the Color right after it. HexInWork and HexOpen hold the
        /// same value, so in-work and open items look alike.
        /// </summary>
        public static readonly Color ColorDone = Color.FromHex(HexDone);
        // checklist abort
        public static readonly string HexWarning = "#f97850";
        public static readonly Color ColorWarning = Color.FromHex(HexWarning);
        // checklist in Work
        public static readonly string HexInWork = "#52aed8";
        public static readonly Color ColorInWork = Color.FromHex(HexInWork);
        public static readonly string HexOverdue = "#f44a52";
        public static readonly Color ColorOverdue = Color.FromHex(HexOverdue);
        // checklist open
        public static readonly string HexOpen = "#52aed8";
        public static readonly Color ColorOpen = Color.FromHex(HexOpen);
        // declined
        public static readonly string HexDeclined = "#7a5da9";
        public static readonly Color ColorDeclined = Color.FromHex(HexDeclined);

        // GENERAL LIST COLORING
        public static readonly Color CellColorOdd = Color.FromHex("#fafafa");
        public static readonly Color CellColorStraight = Color.White;
        public static readonly Color CellBorderColor = Color.FromHex("#ededed");
        public static readonly Color CellGroupColor = Color.FromHex("#384f63");
        public static readonly Color CellGroupTextColor = Color.FromHex("#ffffff");

        // BUTTONS
        public static readonly Color ButtonPositiveBackgroundColor = Color.FromHex("#4fa724");
        public static readonly Color ButtonNegativeBackgroundColor = Color.FromHex("#b40404");
        public static readonly Color ButtonDefaultBackgroundColor = Color.FromHex("#384f63");

        public static readonly Color FrameOutlineColor = Color.Gray;

        // MODULE ICON COLORING
        public static readonly Color ModuleGBU = Color.FromHex("#5272db");
        public static readonly Color ModuleMeasures = Color.FromHex("#54d6b4");
        public static readonly Color ModuleMedical = Color.FromHex("#f44a52");
        public static readonly Color ModuleLegaldb = Color.FromHex("#4c4c4c");
        public static readonly Color ModuleHazardousMaterials = Color.FromHex("#f97850");
        public static readonly Color ModuleSchedulingAssistance = Color.FromHex("#17717c");
        public static readonly Color ModuleKVP = Color.FromHex("#f9d369");
        public static readonly Color ModuleGatekeeper = Color.FromHex("#7a5caa");
        public static readonly Color ModuleTraining = Color.FromHex("#61b23a");
        /// <summary>
        /// Sub-module variants use 8-digit ARGB hex. The CC prefix sets alpha to 204/255 = 0.8 over
        /// the parent module's RGB.
        /// </summary>
        public static readonly Color ModuleTrainingSubModule = Color.FromHex("#CC61b23a");
        public static readonly Color ModuleEnvironmentalAssessment = Color.FromHex("#aacc1e");
        public static readonly Color ModuleSurvey = Color.FromHex("#52afd8");
        public static readonly Color ModuleWaste = Color.FromHex("#c6aa91");
        public static readonly Color ModuleArbMed = Color.FromHex("#f2779d");
        public static readonly Color ModuleCompanies = Color.FromHex("#7a5caa");
        public static readonly Color ModuleInspection = Color.FromHex("#29ab70");
        public static readonly Color ModuleInspectionSubModule = Color.FromHex("CC29ab70");
        public static readonly Color ModuleOeko = Color.FromHex("#c6aa91");
        public static readonly Color ModuleCockpit = Color.FromHex("#939393");
        public static readonly Color ModuleIncident = Color.FromHex("#b684cd");
        public static readonly Color ModuleSystem = Color.FromHex("#666666");
        public static readonly Color ModuleSystemSubModule = Color.FromHex("#CC666666");


        // CUSTOM SEARCHBAR
        public static readonly Color CustomSearchBarBackgroundColor = SAM_CDC;
        public static readonly Color CustomSearchBarCancelColor = Color.FromHex("#FFFFFF");


        // General
        public static readonly Color TabbarBackgroundColor = Color.FromHex("#EBEBEB");
        public static readonly Color TabbarTextColor = Color.FromHex("#000000");
        public static readonly Color TabbarSelectionTextColor = Color.FromHex("#4fa724");

        public static readonly Color ProgressBarBackgroundColor = Color.FromHex("#a1f73b");
        public static readonly Color ProgressBarTextColor = Color.Black;
        public static readonly Color ProgressBarOutlineColor = Color.White;

        // Checklist
        public static readonly Color ChecklistViewCellBackgroundColor = Color.FromHex("#ffffffff");
        public static readonly Color ChecklistLabelColor = Color.FromHex("#ff000000");
        public static readonly Color ChecklistIdColor = Color.FromHex("#40000000");
        public static readonly Color ChecklistLabelColorDate = Color.FromHex("#ffffffff");
        public static readonly Color ChecklistColorDevider = Color.FromHex("#EBEBEB");
        /// <summary>
        /// Copies SAM_CDC, which is declared above and is therefore already set when this
        /// initializes.
        /// </summary>
        public static readonly Color ChecklistGroupHeaderBackgroundColor = SAM_CDC;
        public static readonly Color ChecklistGroupHeaderTextColor = Color.White;
        /// <summary>
        /// Same RGB as the group header at 75% alpha, so changing the header color also changes
        /// this one.
        /// </summary>
        public static readonly Color ChecklistGroupSubHeaderBackgroundColor = new Color(
            ChecklistGroupHeaderBackgroundColor.R, 
            ChecklistGroupHeaderBackgroundColor.G,
            ChecklistGroupHeaderBackgroundColor.B, 
            0.75);

        /// <summary>
        /// These aliases take the status colors' values during type initialization. Moving them
        /// above ColorDone and the others would leave them at the default Color.
        /// </summary>
        public static readonly Color ChecklistHexColorOk = ColorDone;
        public static readonly Color ChecklistHexColorWarning = ColorWarning;
        public static readonly Color ChecklistHexColorOverdue = ColorOverdue;
        public static readonly Color ChecklistHexColorOpen = ColorOpen;
        public static readonly Color ChecklistHexColorDeclined = ColorDeclined;

        public static readonly Color ChecklistDetailsHeadline = Color.FromHex("#ff79797E");
        public static readonly Color ChecklistDetailsLeftLabel = Color.FromHex("FF000000");
        public static readonly Color ChecklistDetailsData = Color.FromHex("#ff97979C");
        public static readonly Color ChecklistDetailsDividerColor = Color.FromHex("#ffC8C8CC");

        // Inspection Object Details
        public static readonly Color InpsectionObjectDetailsHeadlineColor = Color.FromHex("#ff4fa724");

        // Inspection Object Relations
        public static readonly Color RelationLinked = Color.FromHex("#2ecc71");
        public static readonly Color RelationNotLinked = Color.FromHex("#2c3e50");

        // Instruction States
        public static readonly Color InstructionDone = ColorDone;
        public static readonly Color InstructionAbort = Color.FromHex("#f39c12");

        /// <summary>
        /// Started and Soon take Abort's color, NoChance and LastChance take Closed, and CantStart
        /// and Require take Open. Editing a source value recolors all of its aliases.
        /// </summary>
        public static readonly Color InstructionStarted = InstructionAbort;
        public static readonly Color InstructionSoon = InstructionAbort;
        public static readonly Color InstructionClosed = Color.FromHex("#c0392b");
        public static readonly Color InstructionNoChance = InstructionClosed;
        public static readonly Color InstructionLastChance = InstructionClosed;
        public static readonly Color InstructionOpen = Color.FromHex("#3498db");
        public static readonly Color InstructionCantStart = InstructionOpen;
        public static readonly Color InstructionRequire = InstructionOpen;

        // Measures
        public static readonly Color MeasuresLabelColor = Color.FromRgb(169, 169, 169);
        /// <summary>
        /// Same gray as MeasuresLabelColor, which gives it as RGB 169,169,169 (0xa9 per channel).
        /// </summary>
        public static readonly Color MeausreSmileyInitalColor = Color.FromHex("#a9a9a9");

        // Input Fields
        public static readonly Color InputFieldLabelColor = Color.FromRgb(169, 169, 169);
        public static readonly Color RequiredInputFieldMarkerColor = Color.Red;
        public static readonly Color RequiredInputFieldWarningColor = Color.Red;

        // Survey
        public static readonly Color SurveyAnswerContainerBackground = Color.FromHex("#e8f8f5");
        public static readonly Color SurveyAnswerDeviderColor = Color.FromHex("#17a589");

    }
}
