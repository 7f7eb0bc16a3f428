/*
 * Builds the search, role and sort items for a measure list screen and appends them to the filter
 * list the caller passes in, or to a new list when none is given. SetupFilter adds id, title,
 * place id and place name fields, prefilling the place fields from a stored place record when a
 * place object id was given. It moves any existing status item to the end and adds one role list
 * item, whose starting selection comes from four person flag items already in the list. Picking a
 * role later writes "true"/"false" back into those flag items through UpdatePersonFilter.
 * SetupOrderFilter then appends five sort items after all filter items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.UI.Models;
using LocalizationPortableLib;

namespace quaveTix.UI.ViewModel
{
    public class MeasureOverviewViewModel : BaseViewModel
    {
        /// <summary>
        /// Used only while SetupFilter runs; a null or whitespace value skips the place lookup.
        /// </summary>
        String placeObjectId;
        public int MeasureCount { get; set; }
        public List<ListFilterItem> Filter { get; set; }

        /// <summary>
        /// The list is stored by reference and then grown with AddRange, so the caller's own list
        /// gains every new item. SetupFilter runs first so all filter items come before the sort
        /// items.
        /// </summary>
        public MeasureOverviewViewModel(List<ListFilterItem> filter, string placeObjectId)
        {
            this.Filter = filter;
            this.placeObjectId = placeObjectId;
            
            SetupFilter();
            SetupOrderFilter();
        }

        void SetupFilter()
        {
            if (Filter == null)
            {
                Filter = new List<ListFilterItem>();
            }
            // Both place items are kept in locals so they can be prefilled after being added; the
            // place name item receives the place id item as an argument.
            var placeIdFilter = ListFilterItem.CreateFilterItemWithEntry("placeId", "string", true,
                LabelPlaceId, "ic_ort_grau", "", "");
            var placeFilter = ListFilterItem.CreateFilterPlaceItem(PlaceManager.PlaceModule.measures, placeIdFilter, "placeName",
                LabelPlace, "ic_ort_grau", "", "");
            Filter.AddRange(new List<ListFilterItem> {
                ListFilterItem.CreateFilterItemWithEntry("id", "string", true, LabelId, "ic_tag_grau", "", ""),
                ListFilterItem.CreateFilterItemWithEntry("title", "string", false, LabelTitle, "ic_titel_grau", "", ""),
                placeIdFilter,
                placeFilter,
            });

            if (!string.IsNullOrWhiteSpace(placeObjectId))
            {
                // If no record matches the id, both place fields keep their empty entry values and
                // no error is raised.
                var place = DBManager.GetInstance().Find<RPlace>(placeObjectId);
                if (place != null)
                {
                    placeIdFilter.EntryValue = place.pId;
                    placeFilter.EntryValue = place.pName;
                }
            }
            // Removing and re-adding the status item moves it behind the newly added search
            // fields. Only the first item with that property is moved.
            var status = Filter.FirstOrDefault(f => f.Property == "status");
            if (status != null)
            {
                Filter.Remove(status);
                Filter.Add(status);
                status.IsRequired = true;
            }

            // person filter
            bool initiator, responsiblePerson, executor, controller;
            // A flag counts as set only when its item exists and its Value is exactly the
            // lowercase string "true"; a missing item or any other text counts as false.
            var initiatorFilterItem = Filter.FirstOrDefault(f => f.Property == "initiator");
            {
                initiator = initiatorFilterItem != null && initiatorFilterItem.Value == "true";
            }
            var  responsiblePersonFilterItem = Filter.FirstOrDefault(f => f.Property == "responsible");
            {
                responsiblePerson = responsiblePersonFilterItem != null && responsiblePersonFilterItem.Value == "true";
            }
            var executorFilterItem = Filter.FirstOrDefault(f => f.Property == "execution");
            {
                executor = executorFilterItem != null && executorFilterItem.Value == "true";
            }
            var controllerFilterItem = Filter.FirstOrDefault(f => f.Property == "control");
            {
                controller = controllerFilterItem != null && controllerFilterItem.Value == "true";
            }

            // These are the role list's starting selection. With all four flags set it is LabelAll
            // and count is empty. With initiator and executor set it is LabelInitiator, because
            // the checks run in this order, and count stays "true". With no flag set the entry
            // value is empty.
            string count = "true";
            string entryValue = string.Empty;
            if (initiator && responsiblePerson && executor && controller)
            {
                entryValue = LabelAll;
                count = string.Empty;
            }
            else if (initiator)
            {
                entryValue = LabelInitiator;
            }
            else if (responsiblePerson)
            {
                entryValue = LabelResponsiblePerson;
            }
            else if (executor)
            {
                entryValue = LabelExecutor;
            }
            else if (controller)
            {
                entryValue = LabelController;
            }

            // Keys and values are the localized labels themselves, so the sort order depends on
            // the current language. The four labels must differ, because the Dictionary
            // constructor throws on a duplicate key.
            var listResponisblePersons = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(LabelInitiator, LabelInitiator),
                new KeyValuePair<string, string>(LabelResponsiblePerson, LabelResponsiblePerson),
                new KeyValuePair<string, string>(LabelExecutor, LabelExecutor),
                new KeyValuePair<string, string>(LabelController, LabelController)
            };
            listResponisblePersons = listResponisblePersons.OrderBy(kvp => kvp.Key).ToList();
            // "All" is inserted after sorting so it always stays first, with an empty value.
            listResponisblePersons.Insert(0, new KeyValuePair<string, string>(LabelAll, string.Empty));

            // The item has an empty property name; its effect on the list comes only through
            // OnEntryChanged, which sets the four flag items.
            var responisblePersonFilterItem = ListFilterItem.CreateFilterItemWithListEntry(string.Empty, "list", false, LabelRole,
                "user", new Dictionary<string, string>(listResponisblePersons), count, entryValue);
            responisblePersonFilterItem.UseOnlyOffline = true;
            responisblePersonFilterItem.IgnoreBadgeCheckmarkLabel = LabelAll;
            responisblePersonFilterItem.IsRequired = true;
            // The entry text is matched against the same localized labels used to build the list.
            // For example, choosing LabelExecutor yields false, false, true, false. A null value
            // or any unmatched text leaves the flags unchanged.
            responisblePersonFilterItem.OnEntryChanged = item =>
            {
                var index = item.EntryValue?.ToString();
                if (index == LabelAll)
                {
                    UpdatePersonFilter(true, true, true, true);
                }
                else if (index == LabelInitiator)
                {
                    UpdatePersonFilter(true, false, false, false);
                }
                else if (index == LabelResponsiblePerson)
                {
                    UpdatePersonFilter(false, true, false, false);
                }
                else if (index == LabelExecutor)
                {
                    UpdatePersonFilter(false, false, true, false);
                }
                else if (index == LabelController)
                {
                    UpdatePersonFilter(false, false, false, true);
                }
            };
            // Added last, so it follows the status item and precedes the sort items.
            Filter.Add(responisblePersonFilterItem);
        }

        /// <summary>
        /// Updates only the flag items present in the list and skips missing ones. bool.ToString
        /// gives "True"/"False", and lowering it matches the exact "true" test in SetupFilter, so
        /// rebuilding from the same list restores the chosen role.
        /// </summary>
        void UpdatePersonFilter(bool initiator, bool responsiblePerson, bool executor, bool controller)
        {
            var initiatorFilterItem = Filter.FirstOrDefault(f => f.Property == "initiator");
            if (initiatorFilterItem != null)
            {
                initiatorFilterItem.Value = initiator.ToString().ToLower();
            }
            var responisblePersonFilterItem = Filter.FirstOrDefault(f => f.Property == "responsible");
            if (responisblePersonFilterItem != null)
            {
                responisblePersonFilterItem.Value = responsiblePerson.ToString().ToLower();
            }
            var executorFilterItem = Filter.FirstOrDefault(f => f.Property == "execution");
            if (executorFilterItem != null)
            {
                executorFilterItem.Value = executor.ToString().ToLower();
            }
            var controllerFilterItem = Filter.FirstOrDefault(f => f.Property == "control");
            if (controllerFilterItem != null)
            {
                controllerFilterItem.Value = controller.ToString().ToLower();
            }
        }

        /// <summary>
        /// Runs after SetupFilter, so these five sort items come after every filter item. Their
        /// property names match the search fields, plus status and dateTarget.
        /// </summary>
        void SetupOrderFilter()
        {
            if (Filter == null)
            {
                Filter = new List<ListFilterItem>();
            }
            Filter.AddRange(
                new List<ListFilterItem> {
                    ListFilterItem.CreateOrderItemWithEntry("id", LabelId),
                    ListFilterItem.CreateOrderItemWithEntry("title", LabelTitle),
                    ListFilterItem.CreateOrderItemWithEntry("placeName", LabelPlace),
                    ListFilterItem.CreateOrderItemWithEntry("status", LabelStatus),
                    ListFilterItem.CreateOrderItemWithEntry("dateTarget", LabelTargetDate)
                });
        }

        #region labels

        /// <summary>
        /// Each label calls Localize.GetString on every read. The role list keys and the
        /// comparisons in OnEntryChanged both rely on these strings, so they only match while the
        /// same text is returned.
        /// </summary>
        public string LabelMeasureOverview { get { return Localize.GetString("measure_overview"); } }
        public string LabelTitle { get { return Localize.GetString("common_label_title"); } }

        public string LabelId { get { return Localize.GetString("common_label_id"); } }
        public string LabelPlaceId { get { return Localize.GetString("common_label_place_id"); } }

        public string LabelPlace { get { return Localize.GetString("common_label_place"); } }

        public string LabelStatus { get { return Localize.GetString("Status"); } }

        /// <summary>
        /// Besides its display use, this text is the role list's "all" key, the starting selection
        /// when all flags are set, and the IgnoreBadgeCheckmarkLabel of the role item.
        /// </summary>
        public string LabelAll { get { return Localize.GetString("survey_overview_filter_all"); } }

        public string LabelOpen { get { return Localize.GetString("common_label_open"); } }

        public string LabelWarning { get { return Localize.GetString("measures_progress_warning"); } }

        public string LabelOverdue { get { return Localize.GetString("common_label_overdue"); } }

        public string LabelDone { get { return Localize.GetString("measures_progress_done"); } }

        public string LabelDeclined { get { return Localize.GetString("measures_progress_declined"); } }

        public string LabelTargetDate { get { return Localize.GetString("measure_interval_target_date"); } }

        public string LabelRole { get { return Localize.GetString("common_label_role"); } }

        public string LabelInitiator { get { return Localize.GetString("measures_person_initiator"); } }

        public string LabelResponsiblePerson { get { return Localize.GetString("measures_person_responsible"); } }

        public string LabelExecutor { get { return Localize.GetString("measures_person_executive"); } }

        public string LabelController { get { return Localize.GetString("measures_person_controlling"); } }
        #endregion
    }
}
