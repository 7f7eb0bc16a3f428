/*
 * Defines a place record stored with Realm. Places form a tree in which pParentId points at a
 * parent's id. Properties marked Ignored are computed for display only and are never persisted:
 * the path without the place's own name, a colour that follows IsSelected, and whether to show the
 * sub-places icon, which depends on a static flag in the place selection view model.
 * InitializeSelectionStates resizes two persisted lists so that each has one slot per
 * PlaceManager.PlaceModule value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LocalizationPortableLib;
using Realms;
using quaveTix.UI.Helper;
using quaveTix.UI.ViewModel.Places;
using Xamarin.Forms;

namespace quaveTix.Core
{
    public class RPlace : RealmObject
    {
        public static readonly string CLASS_NAME            = typeof(RPlace).Name;
        public static readonly string MSG_LOAD_SUB_PLACE    = "load_sub_place";
        public static readonly string MSG_SELECT_PLACE = "select_place";
        public static readonly string MSG_SELECT_PLACE_FOR_RELATION = "select_place_for_relation";

        /// <summary>
        /// Every new instance gets a fresh GUID string as its primary key, so two objects built for
        /// the same pId are still distinct records.
        /// </summary>
        [PrimaryKey]
        [Preserve]
        public string objectId { get; set; } = Guid.NewGuid().ToString();

        [Preserve]
        public string pId { get; set; }

        [Preserve]
        public string pName { get; set; }

        [Preserve]
        public string pParentId { get; set; }

        [Preserve]
        public string pLatitude { get; set; }

        [Preserve]
        public string pLongitude { get; set; }

        [Preserve]
        public string ptaEffective { get; set; }

        [Preserve]
        public string idHash { get; set; }

        [Preserve]
        public bool HasChild { get; set; }

        [Preserve]
        public string FullPath { get; set; }

        [Preserve]
        public bool IsSelected { get; set; }

        [Preserve]
        public int NumSelectedChildren { get; set; }

        /// <summary>
        /// Realm owns these two collections, so they have no setter. They are sized together in
        /// InitializeSelectionStates.
        /// </summary>
        [Preserve]
        public IList<bool> IsSelectedStates { get; }

        [Preserve]
        public IList<int> NumsSelectedChildren { get; }

        /// <summary>
        /// When the static selected-only flag is on, the icon appears only if at least one child is
        /// selected. Otherwise it follows HasChild.
        /// </summary>
        [Ignored]
        public bool IsSubPlacesIconVisible =>
            PlaceSelectionOverlayViewModel.IsCurrentlyShowSelectedPlacesOnlyEnabled
            ? NumSelectedChildren > 0
            : HasChild;

        /// <summary>
        /// Check if place is root.
        /// </summary>
        [Ignored]
        public bool IsInRootPath
        {
            // Only a parent id exactly equal to the string "1" counts. A null or any other value
            // gives false.
            get { return pParentId == "1"; }
        }

        /// <summary>
        /// This property provides the full path of a place without name of itself
        /// </summary>
        [Ignored]
        public string Path
        {
            get
            {
                //Path = Root/LevelOne/LevelTwo/LevelThree
                string path = FullPath;
                try
                {
                    // The cut is made at the last occurrence of the name. For example, FullPath
                    // "Root/A/B" with pName "B" gives "Root/A/". A null FullPath or pName throws,
                    // and the exception is logged. The result is then FullPath unchanged, or null
                    // if FullPath was null.
                    if (path.Contains(pName))
                    {
                        int startIndex = path.LastIndexOf(pName);
                        if (startIndex > -1)
                            path = path.Substring(0, startIndex);
                    }

                }
                catch (Exception ex)
                {
                    Logger.WriteLine(ex.Message);
                }

                //Path = Root/LevelOne/LevelTwo/LevelThree/

                return path;
            }
        }

        [Ignored]
        public string Distance { get; set; }

        [Ignored]
        public Color Color
        {
            get
            {
                // Selected places are drawn black and all others light slate gray.
                if (IsSelected)
                    return Color.Black;
                else
                    return Color.LightSlateGray;
            }
        }

        [Preserve]
        public int PlaceSelectionCount { get; set; } = 0;

        [Preserve]
        public DateTimeOffset LastSelectionDate { get; set; }

        [Ignored]
        public string QueueItemTitle => pName;

        [Ignored]
        public string IdStringWithLabel => $"{Localize.GetString("common_label_id")}: {pId}";

        public override string ToString()
        {
            return pName;
        }

        /// <summary>
        /// Ensures record count in Selection dynamic list etc.
        /// Call only once to avoid records doubling up
        /// </summary>
        public void InitializeSelectionStates()
        {
            Array selectionOptions = Enum.GetValues(typeof(PlaceManager.PlaceModule));
            // Only the length of IsSelectedStates is checked. On a mismatch, both lists are
            // cleared and refilled with false and 0, which discards any existing selection data.
            // With three enum values and empty lists, each list ends up with three entries. On a
            // managed object, this must run inside a Realm write transaction.
            if (IsSelectedStates.Count() != selectionOptions.Length)
            {
                IsSelectedStates.Clear();
                NumsSelectedChildren.Clear();

                for (int i = 0; i < selectionOptions.Length; i++)
                {
                    IsSelectedStates.Add(false);
                    NumsSelectedChildren.Add(0);
                }
            }
        }
    }
}
