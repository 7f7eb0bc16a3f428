/*
 * Supplies size values for UI elements according to the device idiom. Every size property returns
 * a larger number when Device.Idiom is Tablet and a smaller default for any other idiom, including
 * phone and desktop. Values are worked out on each read, not cached. The last two members give a
 * fixed queue-item opacity and a string form of it.
 */
using Xamarin.Forms;

namespace quaveTix.Helper
{
    public class Units
    {
        /// <summary>
        /// Doubles on tablets: 40 versus 20.
        /// </summary>
        public static double ActivityIndicator
        {
            get
            {
                switch (Device.Idiom)
                {
                    case TargetIdiom.Tablet:
                        return 40;
                    default:
                        return 20;
                }
            }
        }        

        public static double LoginEntry
        {
            get
            {
                // size for username, instance and password
                switch (Device.Idiom)
                {
                    case TargetIdiom.Tablet:
                        return 26;
                    default:
                        return 18;
                }
            }
        }

        /// <summary>
        /// The validation hint grows by half on tablets (24 versus 16), more than the entries and
        /// buttons do.
        /// </summary>
        public static double LoginUrlValidationHint
        {
            get
            {
                switch (Device.Idiom)
                {
                    case TargetIdiom.Tablet:
                        return 24;
                    default:
                        return 16;
                }
            }
        }
        
        /// <summary>
        /// Buttons grow less than entries (22 versus 26 on tablets), while both share 18 elsewhere.
        /// </summary>
        public static double LoginButtons
        {
            get
            {
                switch (Device.Idiom)
                {
                    case TargetIdiom.Tablet:
                        return 22;
                    default:
                        return 18;
                }
            }
        }
        /// <summary>
        /// Horizontal spacing grows by a third on tablets, while the vertical value below more than
        /// doubles (85 versus 40).
        /// </summary>
        public static double OverlayMenuListHorizontal
        {
            get
            {
                switch (Device.Idiom)
                {
                    case TargetIdiom.Tablet:
                        return 40;
                    default:
                        return 30;
                }
            }
        }

        public static double OverlayMenuListVertical
        {
            get
            {
                switch (Device.Idiom)
                {
                    case TargetIdiom.Tablet:
                        return 85;
                    default:
                        return 40;
                }
            }
        }

        public static double UserAndPlaceBar
        {
            get
            {
                switch (Device.Idiom)
                {
                    case TargetIdiom.Tablet:
                        return 16;
                    default:
                        return 12;
                }
            }
        }

        /// <summary>
        /// Headline and no-licences sizes use the same pair (22/18) but are separate properties, so
        /// changing one leaves the other alone.
        /// </summary>
        public static double ModulePageModuleHeadline
        {
            get
            {
                switch (Device.Idiom)
                {
                    case TargetIdiom.Tablet:
                        return 22;
                    default:
                        return 18;
                }
            }
        }

        /// <summary>
        /// Grows only from 16 to 18, the smallest step on the module page.
        /// </summary>
        public static double ModulePageSubModule
        {
            get
            {
                switch (Device.Idiom)
                {
                    case TargetIdiom.Tablet:
                        return 18;
                    default:
                        return 16;
                }
            }
        }

        public static double ModulePageNoLicences
        {
            get
            {
                switch (Device.Idiom)
                {
                    case TargetIdiom.Tablet:
                        return 22;
                    default:
                        return 18;
                }
            }
        }

        /// <summary>
        /// Header, label and description form a ladder: labels 12/16, headers 14/18, descriptions
        /// 16/20.
        /// </summary>
        public static double ChecklistHeader
        {
            get
            {
                switch (Device.Idiom)
                {
                    case TargetIdiom.Tablet:
                        return 18;
                    default:
                        return 14;
                }
            }
        }

        public static double ChecklistDescription
        {
            get
            {
                switch (Device.Idiom)
                {
                    case TargetIdiom.Tablet:
                        return 20;
                    default:
                        return 16;
                }
            }
        }

        public static double ChecklistLabel
        {
            get
            {
                switch (Device.Idiom)
                {
                    case TargetIdiom.Tablet:
                        return 16;
                    default:
                        return 12;
                }
            }
        }

        public static double ChecklistDetailHeadline
        {
            get
            {
                switch (Device.Idiom)
                {
                    case TargetIdiom.Tablet:
                        return 20;
                    default:
                        return 16;
                }
            }
        }

        /// <summary>
        /// Detail text grows only by 2 on tablets (16 versus 14), less than the 4-point steps of
        /// the detail headline above.
        /// </summary>
        public static double ChecklistDetail
        {
            get
            {
                switch (Device.Idiom)
                {
                    case TargetIdiom.Tablet:
                        return 16;
                    default:
                        return 14;
                }
            }
        }

        public static double ChecklistDetailsList
        {
            get
            {
                switch (Device.Idiom)
                {
                    case TargetIdiom.Tablet:
                        return 24;
                    default:
                        return 18;
                }
            }
        }

        /// <summary>
        /// A height rather than a text size; it more than doubles on tablets (150 versus 70).
        /// </summary>
        public static double InspectionDetailsTextEditorHeight
        {
            get
            {
                switch (Device.Idiom)
                {
                    case TargetIdiom.Tablet:
                        return 150;
                    default:
                        return 70;
                }
            }
        }
        public static double InspectionObjectsDetailsHeadline
        {
            get
            {
                switch (Device.Idiom)
                {
                    case TargetIdiom.Tablet:
                        return 26;
                    default:
                        return 20;
                }
            }
        }

        /// <summary>
        /// A left margin; 37 on other idioms scales to 50 on tablets.
        /// </summary>
        public static double ChecklistTaskValueInputLeftMargin
        {
            get
            {
                switch (Device.Idiom)
                {
                    case TargetIdiom.Tablet:
                        return 50;
                    default:
                        return 37;
                }
            }
        }

        public static double RelationListObjectorPlaceName
        {
            get
            {
                switch (Device.Idiom)
                {
                    case TargetIdiom.Tablet:
                        return 24;
                    default:
                        return 18;
                }
            }
        }

        /// <summary>
        /// The detail view's name (36/28) is larger than the same name in the relation list
        /// (24/18).
        /// </summary>
        public static double RelationObjectorPlaceName
        {
            get
            {
                switch (Device.Idiom)
                {
                    case TargetIdiom.Tablet:
                        return 36;
                    default:
                        return 28;
                }
            }
        }

        public static double RelationLinkStatusLabel
        {
            get
            {
                switch (Device.Idiom)
                {
                    case TargetIdiom.Tablet:
                        return 24;
                    default:
                        return 18;
                }
            }
        }

        public static double ListItemHeadline
        {
            get
            {
                switch (Device.Idiom)
                {
                    case TargetIdiom.Tablet:
                        return 24;
                    default:
                        return 20;
                }
            }
        }

        /// <summary>
        /// Has the largest relative jump among the text sizes: 18 on tablets versus 12 elsewhere.
        /// </summary>
        public static double ValidUntilLabel
        {
            get
            {
                switch (Device.Idiom)
                {
                    case TargetIdiom.Tablet:
                        return 18;
                    default:
                        return 12;
                }
            }
        }

        /// <summary>
        /// The same fixed opacity on every idiom.
        /// </summary>
        public static double QueueItemTransparency
        {
            get => 0.3;
        }

        public static string QueueItemTransparencyBoolConverterString
        {
            // Concatenating a double uses the current culture, so this yields "1;0.3" in en-US but
            // "1;0,3" in de-DE.
            get => "1;" + QueueItemTransparency;
        }
    }
}
