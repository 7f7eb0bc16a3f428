/*
 * Defines an inspection category that is stored in a Realm database, filled from JSON through the
 * JsonProperty names, and bound into Xamarin.Forms views. Each stored property reads and writes a
 * private backing field while the object is unmanaged, then switches to the Realm accessors
 * GetValue and SetValue once IsManaged is true. The nested RealmHelper creates instances, copies
 * the backing-field values into the Realm when an object is added, and reports ObjectId as the
 * primary key. The members marked Ignored derive labels, icon visibility and text colour from the
 * stored values and are not persisted.
 */
using System;
using System.Windows.Input;
using LocalizationPortableLib;
using Newtonsoft.Json;
using Realms;
using Realms.Weaving;
using quaveTix.UI.ViewModel.Inspection;
using Xamarin.Forms;

namespace quaveTix.Core
{
    [Preserve (AllMembers = true)]
    [Woven (typeof (RInspectionCategory.RealmHelper))]
    public class RInspectionCategory: RealmObject
    {
        /// <summary>
        /// These fields hold values only while the object is unmanaged; once it is managed, the
        /// setters write through SetValue and leave these fields untouched.
        /// </summary>
        private string _idHash;
        private int _id;
        private string _name;
        private int _parentId;
        private string _ptaEffective;
        private string _fullCategoryPath;
        private string _hasChild;
        private bool _isSelected;
        private int _numSelectedChildren;
        private int _categorySelectionCount;
        private DateTimeOffset _lastSelectionDate;

        [PrimaryKey]
        [Preserve]
        [WovenProperty]
        public string ObjectId
        {
            // Unlike the other properties, the managed setter below uses SetValueUnique, the Realm
            // setter for the primary-key property.
            get => IsManaged
                ? (string)GetValue ("ObjectId")
                : _objectId;
            set
            {
                // Unmanaged writes update the field and raise PropertyChanged here, so bound views
                // refresh even before the object is stored.
                if ( !IsManaged )
                {
                    _objectId = value;
                    RaisePropertyChanged ("ObjectId");
                }
                else
                    SetValueUnique ("ObjectId", value);
            }
        }


        [JsonProperty ("idHash")]
        [Preserve]
        [WovenProperty]
        public string IdHash
        {
            get => IsManaged
                ? (string)GetValue ("IdHash")
                : _idHash;
            set
            {
                if ( !IsManaged )
                {
                    _idHash = value;
                    RaisePropertyChanged ("IdHash");
                }
                else
                    SetValue ("IdHash", value);
            }
        }


        [JsonProperty ("cId")]
        [Preserve]
        [WovenProperty]
        public int Id
        {
            get => IsManaged
                ? (int)GetValue ("Id")
                : _id;
            set
            {
                if ( !IsManaged )
                {
                    _id = value;
                    RaisePropertyChanged ("Id");
                }
                else
                    SetValue ("Id", value);
            }
        }


        [JsonProperty ("cName")]
        [Preserve]
        [WovenProperty]
        public string Name
        {
            get => IsManaged
                ? (string)GetValue ("Name")
                : _name;
            set
            {
                if ( !IsManaged )
                {
                    _name = value;
                    RaisePropertyChanged ("Name");
                }
                else
                    SetValue ("Name", value);
            }
        }


        [JsonProperty ("cParentId")]
        [Preserve]
        [WovenProperty]
        public int ParentId
        {
            get => IsManaged
                ? (int)GetValue ("ParentId")
                : _parentId;
            set
            {
                if ( !IsManaged )
                {
                    _parentId = value;
                    RaisePropertyChanged ("ParentId");
                }
                else
                    SetValue ("ParentId", value);
            }
        }

        /// <summary>
        /// The string passed to GetValue and SetValue must equal the property name, including its
        /// lowercase first letter, so renaming the property means changing these literals too.
        /// </summary>
        [JsonProperty ("PtaEffective")]
        [Preserve]
        [WovenProperty]
        public string ptaEffective
        {
            get => IsManaged
                ? (string)GetValue ("ptaEffective")
                : _ptaEffective;
            set
            {
                if ( !IsManaged )
                {
                    _ptaEffective = value;
                    RaisePropertyChanged ("ptaEffective");
                }
                else
                    SetValue ("ptaEffective", value);
            }
        }


        [Preserve]
        [WovenProperty]
        public string FullCategoryPath
        {
            get => IsManaged
                ? (string)GetValue ("FullCategoryPath")
                : _fullCategoryPath;
            set
            {
                if ( !IsManaged )
                {
                    _fullCategoryPath = value;
                    RaisePropertyChanged ("FullCategoryPath");
                }
                else
                    SetValue ("FullCategoryPath", value);
            }
        }


        /// <summary>
        /// The flag is kept as text; HasChildren and IsSubCategoriesIconVisible treat only the
        /// exact value "1" as true, so "0", null or "true" all count as no children.
        /// </summary>
        [JsonProperty ("hasChild")]
        [Preserve]
        [WovenProperty]
        public string HasChild
        {
            get => IsManaged
                ? (string)GetValue ("HasChild")
                : _hasChild;
            set
            {
                if ( !IsManaged )
                {
                    _hasChild = value;
                    RaisePropertyChanged ("HasChild");
                }
                else
                    SetValue ("HasChild", value);
            }
        }


        [Preserve]
        [WovenProperty]
        public bool IsSelected
        {
            get => IsManaged
                ? (bool)GetValue ("IsSelected")
                : _isSelected;
            set
            {
                if ( !IsManaged )
                {
                    _isSelected = value;
                    RaisePropertyChanged ("IsSelected");
                }
                else
                    SetValue ("IsSelected", value);
            }
        }


        [Preserve]
        [WovenProperty]
        public int NumSelectedChildren
        {
            get => IsManaged
                ? (int)GetValue ("NumSelectedChildren")
                : _numSelectedChildren;
            set
            {
                if ( !IsManaged )
                {
                    _numSelectedChildren = value;
                    RaisePropertyChanged ("NumSelectedChildren");
                }
                else
                    SetValue ("NumSelectedChildren", value);
            }
        }


        [Preserve]
        [WovenProperty]
        public int CategorySelectionCount
        {
            get => IsManaged
                ? (int)GetValue ("CategorySelectionCount")
                : _categorySelectionCount;
            set
            {
                if ( !IsManaged )
                {
                    _categorySelectionCount = value;
                    RaisePropertyChanged ("CategorySelectionCount");
                }
                else
                    SetValue ("CategorySelectionCount", value);
            }
        }


        [Preserve]
        [WovenProperty]
        public DateTimeOffset LastSelectionDate
        {
            get => IsManaged
                ? (DateTimeOffset)GetValue ("LastSelectionDate")
                : _lastSelectionDate;
            set
            {
                if ( !IsManaged )
                {
                    _lastSelectionDate = value;
                    RaisePropertyChanged ("LastSelectionDate");
                }
                else
                    SetValue ("LastSelectionDate", value);
            }
        }

        /// <summary>
        /// The initializer gives every new instance its own GUID, so unmanaged objects already have
        /// a distinct primary key before they are added to a Realm.
        /// </summary>
        private string _objectId = Guid.NewGuid ().ToString ();

        [Preserve]
        public RInspectionCategory ()
        {
            OnSubCategoriesTapped = new Command ( () =>
            {
            });
        }


        /// <summary>
        /// Not persisted because of Ignored; the constructor assigns a command, and the setter lets
        /// callers replace it.
        /// </summary>
        [Ignored]
        public ICommand OnSubCategoriesTapped { get; set; }

        [Ignored]
        public bool HasChildren => HasChild == "1";

        /// <summary>
        /// For Id 42 this yields the localized label followed by ": 42"; IdStringWithLabel below
        /// builds the same text.
        /// </summary>
        [Ignored]
        public string LabelId => $"{Localize.GetString ( "common_label_id" )}: {Id}";

        [Ignored]
        public string QueueItemTitle => Name;

        /// <summary>
        /// Reads a static flag on the view model, so the result depends on global state: in
        /// selected-only mode the icon shows only when NumSelectedChildren is above 0, otherwise
        /// only when HasChild is "1".
        /// </summary>
        [Ignored]
        public bool IsSubCategoriesIconVisible =>
            InspectionCategorySelectionViewModel.IsCurrentlyShowSelectedCategoriesOnlyEnabled
                ? NumSelectedChildren > 0
                : HasChild == "1";


        /// <summary>
        /// Only ParentId 1 counts as the root; a new unmanaged object has ParentId 0, so it reports
        /// false until a parent is set.
        /// </summary>
        [Ignored]
        public bool IsInRootPath => ParentId == 1;

        /// <summary>
        /// Selected categories render black and the others light slate gray, and the colour tracks
        /// IsSelected on each read.
        /// </summary>
        [Ignored]
        public Color Color => IsSelected ? Color.Black : Color.LightSlateGray;

        [Ignored]
        public string IdStringWithLabel => $"{Localize.GetString ( "common_label_id" )}: {Id}";

        /// <summary>
        /// Formats Id with ToString, so Id 42 gives "42" and an unset Id gives "0".
        /// </summary>
        public string GetId () => Id.ToString ();

        /// <summary>
        /// Returns Name, which is null until a name is assigned.
        /// </summary>
        public override string ToString () => Name;

        /// <summary>
        /// Referenced by the Woven attribute on the class; Realm uses it to construct objects, copy
        /// values and read the primary key.
        /// </summary>
        class RealmHelper: IRealmObjectHelper
        {
            [Preserve]
            public RealmHelper ()
            {
            }

            /// <summary>
            /// Returns a fresh unmanaged instance, whose field initializer assigns it a new GUID.
            /// </summary>
            public RealmObjectBase CreateInstance () => new RInspectionCategory ();

            [Preserve]
            public void CopyToRealm (RealmObjectBase instance, bool update, bool skipDefaults)
            {
                RInspectionCategory typedInstance = (RInspectionCategory)instance;

                if ( !skipDefaults || typedInstance._idHash != null )
                    typedInstance.IdHash = typedInstance._idHash;

                if ( !skipDefaults || typedInstance._id != 0 )
                    typedInstance.Id = typedInstance._id;

                if ( !skipDefaults || typedInstance._name != null )
                    typedInstance.Name = typedInstance._name;

                if ( !skipDefaults || typedInstance._parentId != 0 )
                    typedInstance.ParentId = typedInstance._parentId;

                if ( !skipDefaults || typedInstance._ptaEffective != null )
                    typedInstance.ptaEffective = typedInstance._ptaEffective;

                if ( !skipDefaults || typedInstance._fullCategoryPath != null )
                    typedInstance.FullCategoryPath = typedInstance._fullCategoryPath;

                if ( !skipDefaults || typedInstance._hasChild != null )
                    typedInstance.HasChild = typedInstance._hasChild;

                if ( !skipDefaults || typedInstance._isSelected != false )
                    typedInstance.IsSelected = typedInstance._isSelected;

                if ( !skipDefaults || typedInstance._numSelectedChildren != 0 )
                    typedInstance.NumSelectedChildren = typedInstance._numSelectedChildren;

                if ( !skipDefaults || typedInstance._categorySelectionCount != 0 )
                    typedInstance.CategorySelectionCount = typedInstance._categorySelectionCount;

                // Written unconditionally, so even an unset LastSelectionDate stores the default
                // DateTimeOffset, whatever skipDefaults says.
                typedInstance.LastSelectionDate = typedInstance._lastSelectionDate;
            }

            [Preserve]
            public bool TryGetPrimaryKeyValue (RealmObject instance, out object value)
            {
                // Reads the key through the ObjectId property, which gives the Realm value when
                // managed and the GUID field otherwise; the method returns true in every case.
                RInspectionCategory typedInstance = (RInspectionCategory)instance;
                value = typedInstance.ObjectId;
                return true;
            }
        }
    }
}
