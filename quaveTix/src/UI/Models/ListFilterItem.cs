/*
 * Models one list filter or sort criterion. Only Property, Type and Value are serialized by
 * Newtonsoft.Json, under the names property, type and value. Every other member is UI state for
 * the editor row and is marked JsonIgnore. The static factories preset the variants: plain, sort
 * order, free entry, pick list, place and action. Editing goes through EntryValue, whose setter
 * translates the shown entry into Value and then calls OnEntryChanged so the owner can react.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

using Newtonsoft.Json;

using static quaveTix.Core.PlaceManager;
using quaveTix.UI.Helper;
using quaveTix.UI.Views.CustomViews;

namespace quaveTix.UI.Models
{
	public class ListFilterItem : INotifyPropertyChanged
	{
        /// <summary>
        /// Allowed values for Type, followed by two sort direction strings.
        /// </summary>
        public const string TYPE_LIST = "list";
        public const string TYPE_ROLE = "role";
        public const string TYPE_ORDER = "order";
        public const string TYPE_STRING = "string";
        public const string TYPE_PLACE = "place";
        public const string SORT_TYPE_DESC = "DESC";
        public const string SORT_TYPE_ASC = "ASC";

        #region PropertyChanged stuff

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Exceptions thrown by a handler are logged and swallowed, so the EntryValue setter still
        /// goes on to call OnEntryChanged.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                try { PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName)); }
                catch (Exception ex) { Logger.WriteLine(ex.Message); }
            }
        }
        #endregion

        /// <summary>
        /// Sets Value directly, so no EntryValue translation or callback runs.
        /// </summary>
        public static ListFilterItem CreateFilterItem(string property, string type, string defaultValue = "")
        {
            return new ListFilterItem
            {
                Property = property,
                Type = type,
                Value = defaultValue,
            };
        }

        /// <summary>
        /// Sort criterion with an empty Value and no icons; EntryValue stays null.
        /// </summary>
        public static ListFilterItem CreateOrderItemWithEntry(string orderProperty, string entryLabel)
        {
            return new ListFilterItem
            {
                Property = orderProperty,
                Type = TYPE_ORDER,
                Value = string.Empty,
                IsNumeric = false,
                EntryLabel = entryLabel,
                EntryLabelIcon = string.Empty,
                EntryIcon = string.Empty
            };
        }

        public static ListFilterItem CreateFilterItemWithEntry(string property, string type,
            bool isNumeric, string entryLabel, string entryLabelIcon, string defaultValue = "", string defaultEntryValue = "")
        {
            // Object initializers assign in the written order. EntryValue runs first while
            // LabelsAndValues is still null, so its setter copies defaultEntryValue into Value,
            // and the next line overwrites that with defaultValue. The item therefore starts with
            // Value equal to defaultValue and EntryValue equal to defaultEntryValue.
            // OnEntryChanged is not yet set, so nothing is notified.
            return new ListFilterItem()
            {
                Property = property,
                Type = type,
                EntryValue = defaultEntryValue,
                Value = defaultValue,
                IsNumeric = isNumeric,
                EntryLabel = entryLabel,
                EntryLabelIcon = entryLabelIcon,
                EntryIcon = "ic_edit_black_24dp"
            };
        }

        public static ListFilterItem CreateFilterItemWithListEntry(string property, string type,
            bool isNumeric, string entryLabel, string entryLabelIcon, IDictionary<string, string> labelsAndValues, string defaultValue = "", string defaultEntryValue = "")
        {
            // labelsAndValues must not be null, since its Keys are read here; the keys, which are
            // the shown labels, become the pick list. As above, Value ends as defaultValue because
            // LabelsAndValues is assigned after EntryValue.
            return new ListFilterItem()
            {
                Property = property,
                Type = type,
                EntryValue = defaultEntryValue,
                Value = defaultValue,
                IsNumeric = isNumeric,
                EntryLabel = entryLabel,
                EntryItemSource = labelsAndValues.Keys.ToList(),
                EntryLabelIcon = entryLabelIcon,
                EntryIcon = "ic_navigate_next_black",
                LabelsAndValues = labelsAndValues
            };
        }

        public static ListFilterItem CreateFilterPlaceItem(PlaceModule placeModule, ListFilterItem placeIdItem,
            string property, string entryLabel, string entryLabelIcon = "ic_ort_grau", string defaultValue = "", string defaultEntryValue = "")
        {
            // Type is fixed to TYPE_PLACE; placeIdItem is only stored as a reference to another
            // filter item.
            return new ListFilterItem()
            {
                PlaceModule = placeModule,
                PlaceIdItem = placeIdItem,
                Property = property,
                Type = TYPE_PLACE,
                EntryValue = defaultEntryValue,
                Value = defaultValue,
                EntryLabel = entryLabel,
                EntryLabelIcon = entryLabelIcon,
                EntryIcon = "ic_navigate_next_black"
            };
        }

        public static ListFilterItem CreateFilterItemWithAction(string property,
            string entryLabel, string entryLabelIcon, Action action, string defaultValue = "", string defaultEntryValue = "")
        {
            // Type is left null, and the supplied action is stored in OnClicked.
            return new ListFilterItem()
            {
                Property = property,
                EntryValue = defaultEntryValue,
                Value = defaultValue,
                EntryLabel = entryLabel,
                EntryLabelIcon = entryLabelIcon,
                EntryIcon = "ic_edit_black_24dp",
                OnClicked = action
            };
        }

        #region JsonProperties

        [JsonProperty(PropertyName = "property")]
		public string Property { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }
        #endregion

        [JsonIgnore]
        public Action<ListFilterItem> OnEntryChanged { get; set; }

        [JsonIgnore]
        public bool IsNumeric { get; set; }

        [JsonIgnore]
        public bool IsRequired { get; set; }

        [JsonIgnore]
        public IDictionary<string, string> LabelsAndValues { get; set; }

        [JsonIgnore]
        public bool UseOnlyOffline { get; set; }

        [JsonIgnore]
        public string IgnoreBadgeCheckmarkLabel { get; set; }

        [JsonIgnore]
        public bool IgnoreBadgeCheckmark { get; set; }

        [JsonIgnore]
        public object EntryItemSource { get; set; }

        [JsonIgnore]
        public string EntryLabel { get; set; }

        [JsonIgnore]
        public string EntryLabelIcon { get; set; }

        [JsonIgnore]
        public string EntryIcon { get; set; }

        [JsonIgnore]
        public EntryContentView EntryContentView { get; set; }

        [JsonIgnore]
        public PlaceModule PlaceModule { get; set; }

        [JsonIgnore]
        public ListFilterItem PlaceIdItem { get; set; }

        [JsonIgnore]
        object entryValue;
        [JsonIgnore]
        public object EntryValue
        {
            get => entryValue;
            set
            {
                entryValue = value;
                // Translates the shown entry into Value. With a LabelsAndValues map, the entry
                // text is a label key and Value becomes the mapped value, for example "Open"
                // becomes "OPEN". A label that is not in the map leaves Value unchanged. Without a
                // map, Value is the entry's text, and null clears Value to empty.
                if (value != null)
                {
                    if (LabelsAndValues != null)
                    {
                        string key = value.ToString();
                        if (LabelsAndValues.ContainsKey(key))
                        {
                            Value = LabelsAndValues[key];
                        }
                    }
                    else
                    {
                        Value = value.ToString();
                    }
                }
                else
                {
                    Value = string.Empty;
                }

                // Notification comes after Value is updated, so OnEntryChanged sees the new Value.
                RaisePropertyChanged(nameof(EntryValue));
                OnEntryChanged?.Invoke(this);
            }
        }

        [JsonIgnore]
        public Action OnClicked { get; set; }

        [JsonIgnore]
        public PropertyChangedEventHandler OnChanged { get; set; }

        /// <summary>
        /// Returns EntryLabel, so any text rendering of the item, such as in a picker, shows the
        /// label.
        /// </summary>
        public override string ToString()
        {
            return EntryLabel;
        }
	}
}
