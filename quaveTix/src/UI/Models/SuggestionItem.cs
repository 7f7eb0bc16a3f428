/*
 * One suggestion entry for display, numbered by creation order. A static counter shared by all
 * instances gives each new item the next number. SuggestionGroup resets that counter to zero when
 * a group is created, so numbering depends on the order of construction.
 */
using System;

using Xamarin.Forms;

using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.UI.Helper;

namespace quaveTix.UI.Models
{
    public class SuggestionItem : BaseViewModel
    {
        private static readonly String TAG = typeof(SuggestionItem).FullName;

        private String objectId;
        private String description;
        private String date;
        private String category;
        private String place;
        private Int32 listNumber;
        private static Int32 counter = 0;

        public SuggestionItem() : base()
        {
            // Pre-increment: the first item after a reset gets 1, the next gets 2.
            listNumber = ++counter;
        }

        public String ObjectId
        {
            get => this.objectId;
            set {
                this.objectId = value;
                this.RaisePropertyChanged("ObjectId");
            }
        }
        public String Date
        {
            get => date;
            set {
                date = value;
                RaisePropertyChanged("Date");
            }
        }
        public String Description
        {
            // The number is added on every read and is not stored; for example, item 3 with
            // description "Leak" reads "3. Leak". Writing a read value back stores the prefix
            // inside the text.
            get => (listNumber.ToString() + ". " + description);
            set {
                this.description = value;
                RaisePropertyChanged("Description");
            }
        }
        public String Category
        {
            get => this.category;
            set {
                this.category = value;
                this.RaisePropertyChanged("Category");
            }
        }
        public String Place
        {
            get => place;
            set {
                place = value;
                RaisePropertyChanged("Place");
            }
        }

        public Color BorderColor => Colors.CellBorderColor;

        public static void ResetCounter()
        {
            counter = 0;
        }
        /// <summary>
        /// Localized caption followed by a colon.
        /// </summary>
        public String PlaceLabel => LocalizationPortableLib.Localize.GetString("common_label_place") + ":";
        public String CategoryLabel => LocalizationPortableLib.Localize.GetString("common_label_category") + ":";
        public String DateLabel => LocalizationPortableLib.Localize.GetString("common_label_date") + ":";
    }
}
