/*
 * Three Realm object types are defined here: one holds ten text fields of training details, one
 * holds dashboard display settings as flags and counts, and one holds a single queue switch, each
 * keyed by a string objectId. Every property checks IsManaged on each call. If false, it uses its
 * private field; if true, it uses Realm's GetValue and SetValue. Realm reaches each class's nested
 * RealmHelper through the Woven attribute, to create empty instances, copy field values into a
 * managed object and read the key. The three helpers follow one pattern and differ only in which
 * fields they copy and how "default" is judged.
 */
using Realms;
using Realms.Schema;

namespace quaveTix.Models
{
    /// <summary>
    /// Preserve on all members keeps the linker from stripping the accessors, constructor and
    /// helper, which Realm reaches only by reflection.
    /// </summary>
    [Realms.Preserve(AllMembers = true)]
    [Woven(typeof(RDashboardDetailsTraining.RealmHelper))]
    public class RDashboardDetailsTraining : RealmObject
    {
        /// <summary>
        /// Holds the key only while the object is unmanaged. Once managed, the getter reads the
        /// database and never looks at this field again.
        /// </summary>
        private string _objectId;
        /// <summary>
        /// These ten string fields back the ten properties below one to one. Each starts null, and
        /// CopyToRealm treats null as "not set" when skipDefaults is true.
        /// </summary>
        private string _utId;
        private string _utHeadline;
        private string _utStart;
        private string _utEnd;
        private string _utType;
        private string _utPages;
        private string _utCanStart;
        private string _utStatus;
        private string _ptaEffective;
        private string _utSpecialStatus;

        /// <summary>
        /// The PrimaryKey attribute makes objectId the identity Realm uses to match an added object
        /// against one already stored with the same key.
        /// </summary>
        [Realms.PrimaryKey, Preserve, Realms.WovenProperty]
        public string objectId
        {
            // The string passed to GetValue and SetValue must match the property name exactly.
            // Renaming one without the other breaks access to the stored value.
            get { return IsManaged ? (string)GetValue("objectId") : _objectId; }
            set
            {
                // Until the object is added to a realm, values live in the backing fields and the
                // change event is raised here. Once it is managed, reads and writes go to the
                // database and the fields stay at their last unmanaged values.
                if (!IsManaged)
                {
                    _objectId = value;
                    RaisePropertyChanged("objectId");
                }
                else
                {
                    // The key goes through SetValueUnique rather than SetValue, so it stays under
                    // the uniqueness rule of the primary key.
                    SetValueUnique("objectId", value);
                }
            }
        }

        /// <summary>
        /// No parsing or validation happens in any of these string properties, so empty strings and
        /// any text are stored exactly as given.
        /// </summary>
        [Preserve, Realms.WovenProperty]
        public string utId
        {
            // The cast from GetValue's object result to string accepts a stored null and yields
            // null without throwing.
            get { return IsManaged ? (string)GetValue("utId") : _utId; }
            set
            {
                // The unmanaged branch does not compare old and new values, so assigning the same
                // value still raises the change event.
                if (!IsManaged)
                {
                    _utId = value;
                    RaisePropertyChanged("utId");
                }
                else
                {
                    // Writing a managed object through SetValue has to happen inside a Realm write
                    // transaction; outside one, Realm rejects the write.
                    SetValue("utId", value);
                }
            }
        }

        [Preserve, Realms.WovenProperty]
        public string utHeadline
        {
            get { return IsManaged ? (string)GetValue("utHeadline") : _utHeadline; }
            set
            {
                if (!IsManaged)
                {
                    _utHeadline = value;
                    RaisePropertyChanged("utHeadline");
                }
                else
                {
                    SetValue("utHeadline", value);
                }
            }
        }

        [Preserve, Realms.WovenProperty]
        public string utStart
        {
            // utStart and utEnd are kept as plain strings, so no date conversion or ordering check
            // happens when they are set or read.
            get { return IsManaged ? (string)GetValue("utStart") : _utStart; }
            set
            {
                if (!IsManaged)
                {
                    _utStart = value;
                    RaisePropertyChanged("utStart");
                }
                else
                {
                    SetValue("utStart", value);
                }

            }
        }
        [Preserve, Realms.WovenProperty]
        public string utEnd
        {
            get { return IsManaged ? (string)GetValue("utEnd") : _utEnd; }
            set
            {
                if (!IsManaged)
                {
                    _utEnd = value;
                    RaisePropertyChanged("utEnd");
                }
                else
                {
                    SetValue("utEnd", value);
                }

            }
        }
        [Preserve, Realms.WovenProperty]
        public string utType
        {
            get { return IsManaged ? (string)GetValue("utType") : _utType; }
            set
            {
                if (!IsManaged)
                {
                    _utType = value;
                    RaisePropertyChanged("utType");
                }
                else
                {
                    SetValue("utType", value);
                }

            }
        }
        [Preserve, Realms.WovenProperty]
        public string utPages
        {
            // utPages is a string like the rest, so any numeric meaning has to be parsed by
            // whoever reads it.
            get { return IsManaged ? (string)GetValue("utPages") : _utPages; }
            set
            {
                if (!IsManaged)
                {
                    _utPages = value;
                    RaisePropertyChanged("utPages");
                }
                else
                {
                    SetValue("utPages", value);
                }
            }
        }
        [Preserve, Realms.WovenProperty]
        public string utCanStart
        {
            // utCanStart is a string, not a bool, so any text value is accepted and stored
            // unchanged.
            get { return IsManaged ? (string)GetValue("utCanStart") : _utCanStart; }
            set
            {
                if (!IsManaged)
                {
                    _utCanStart = value;
                    RaisePropertyChanged("utCanStart");
                }
                else
                {
                    SetValue("utCanStart", value);
                }
            }
        }
        [Preserve, Realms.WovenProperty]
        public string utStatus
        {
            get { return IsManaged ? (string)GetValue("utStatus") : _utStatus; }
            set
            {
                if (!IsManaged)
                {
                    _utStatus = value;
                    RaisePropertyChanged("utStatus");
                }
                else
                {
                    SetValue("utStatus", value);
                }
            }
        }
        [Preserve, Realms.WovenProperty]
        public string ptaEffective
        {
            get { return IsManaged ? (string)GetValue("ptaEffective") : _ptaEffective; }
            set
            {
                if (!IsManaged)
                {
                    _ptaEffective = value;
                    RaisePropertyChanged("ptaEffective");
                }
                else
                {
                    SetValue("ptaEffective", value);
                }
            }
        }
        [Preserve, Realms.WovenProperty]
        public string utSpecialStatus
        {
            get { return IsManaged ? (string)GetValue("utSpecialStatus") : _utSpecialStatus; }
            set
            {
                if (!IsManaged)
                {
                    _utSpecialStatus = value;
                    RaisePropertyChanged("utSpecialStatus");
                }
                else
                {
                    SetValue("utSpecialStatus", value);
                }
            }
        }

        /// <summary>
        /// The parameterless constructor leaves every field null. CreateInstance relies on it to
        /// build blank instances.
        /// </summary>
        [Preserve]
        public RDashboardDetailsTraining()
        {
        }

        [Preserve]
        private class RealmHelper : Realms.Weaving.IRealmObjectHelper
        {
            /// <summary>
            /// Returns a new unmanaged object with all fields null. Realm fills it afterwards.
            /// </summary>
            public RealmObjectBase CreateInstance() => new RDashboardDetailsTraining();

            [Preserve]
            public void CopyToRealm(RealmObjectBase instance, bool update, bool skipDefaults)
            {
                // Each assignment below reaches the database only if the instance is already
                // managed. Unmanaged, it just writes the field back to itself. objectId is not
                // copied here; the key comes from TryGetPrimaryKeyValue.
                var obj = (RDashboardDetailsTraining)instance;
                // With skipDefaults true, a null field is skipped, so a stored string is never
                // overwritten with null. With it false, every field is written, nulls included.
                if (!skipDefaults || obj._utId != null)
                {
                    // Each copy reads the private field directly, not the property, so it picks up
                    // the value set before the object became managed, not the database value.
                    obj.utId = obj._utId;
                }
                if (!skipDefaults || obj._utHeadline != null)
                {
                    obj.utHeadline = obj._utHeadline;
                }
                if (!skipDefaults || obj._utStart != null)
                {
                    obj.utStart = obj._utStart;
                }
                if (!skipDefaults || obj._utEnd != null)
                {
                    obj.utEnd = obj._utEnd;
                }
                if (!skipDefaults || obj._utType != null)
                {
                    obj.utType = obj._utType;
                }
                if (!skipDefaults || obj._utPages != null)
                {
                    obj.utPages = obj._utPages;
                }
                if (!skipDefaults || obj._utCanStart != null)
                {
                    obj.utCanStart = obj._utCanStart;
                }
                if (!skipDefaults || obj._utStatus != null)
                {
                    obj.utStatus = obj._utStatus;
                }
                if (!skipDefaults || obj._ptaEffective != null)
                {
                    obj.ptaEffective = obj._ptaEffective;
                }
                if (!skipDefaults || obj._utSpecialStatus != null)
                {
                    // utSpecialStatus is the last field copied. A new string property needs its
                    // own block here, or its unmanaged value is lost when the object is added.
                    obj.utSpecialStatus = obj._utSpecialStatus;
                }
            }

            [Preserve]
            public bool TryGetPrimaryKeyValue(RealmObject instance, out object value)
            {
                // The cast throws InvalidCastException if Realm passes an object of another type.
                // That cannot happen while the helper is bound to this class by the Woven
                // attribute.
                var obj = (RDashboardDetailsTraining)instance;
                // This always reports a key, even when objectId is null. Read before the object is
                // managed, the property returns the backing field.
                value = obj.objectId;
                return true;
            }

            [Preserve]
            public RealmHelper()
            {
            }
        }
    }

    [Realms.Preserve(AllMembers = true)]
    [Woven(typeof(RDashboardSettings.RealmHelper))]
    public class RDashboardSettings : RealmObject
    {
        /// <summary>
        /// As in the training class, this holds the key only until the object is managed.
        /// </summary>
        private string _objectId;
        /// <summary>
        /// Until set, bools are false and ints are 0, and CopyToRealm treats those values as "not
        /// set".
        /// </summary>
        private bool _LongDashboardDescriptionText;
        /// <summary>
        /// No range check is made, so any int, negative values included, can be stored as the
        /// default view.
        /// </summary>
        private int _DefaultDashboardView;
        private bool _CustomDashboardModeOn;
        /// <summary>
        /// Like the other int, this accepts any value. A count of zero is indistinguishable from
        /// "not set" in CopyToRealm.
        /// </summary>
        private int _DashboardItemCount;
        private bool _DashboardDateSortDescending;

        /// <summary>
        /// The settings object is looked up by this string key the same way the training details
        /// are.
        /// </summary>
        [Realms.PrimaryKey, Preserve, Realms.WovenProperty]
        public string objectId
        {
            get { return IsManaged ? (string)GetValue("objectId") : _objectId; }
            set
            {
                if (!IsManaged)
                {
                    _objectId = value;
                    RaisePropertyChanged("objectId");
                }
                else
                {
                    SetValueUnique("objectId", value);
                }
            }
        }

        [Preserve, Realms.WovenProperty]
        public bool LongDashboardDescriptionText
        {
            // The getter unboxes GetValue's result straight to bool, so it depends on the stored
            // property being a non-null bool, matching the declared type.
            get { return IsManaged ? (bool)GetValue("LongDashboardDescriptionText") : _LongDashboardDescriptionText; }
            set
            {
                if (!IsManaged)
                {
                    _LongDashboardDescriptionText = value;
                    RaisePropertyChanged("LongDashboardDescriptionText");
                }
                else
                {
                    SetValue("LongDashboardDescriptionText", value);
                }
            }
        }

        [Preserve, Realms.WovenProperty]
        public int DefaultDashboardView
        {
            // The int properties unbox GetValue's result the same way the bool ones do, and rely
            // on the stored type matching.
            get { return IsManaged ? (int)GetValue("DefaultDashboardView") : _DefaultDashboardView; }
            set
            {
                if (!IsManaged)
                {
                    _DefaultDashboardView = value;
                    RaisePropertyChanged("DefaultDashboardView");
                }
                else
                {
                    SetValue("DefaultDashboardView", value);
                }
            }
        }

        [Preserve, Realms.WovenProperty]
        public bool CustomDashboardModeOn
        {
            get { return IsManaged ? (bool)GetValue("CustomDashboardModeOn") : _CustomDashboardModeOn; }
            set
            {
                if (!IsManaged)
                {
                    _CustomDashboardModeOn = value;
                    RaisePropertyChanged("CustomDashboardModeOn");
                }
                else
                {
                    SetValue("CustomDashboardModeOn", value);
                }

            }
        }
        [Preserve, Realms.WovenProperty]
        public int DashboardItemCount
        {
            get { return IsManaged ? (int)GetValue("DashboardItemCount") : _DashboardItemCount; }
            set
            {
                if (!IsManaged)
                {
                    _DashboardItemCount = value;
                    RaisePropertyChanged("DashboardItemCount");
                }
                else
                {
                    SetValue("DashboardItemCount", value);
                }

            }
        }
        [Preserve, Realms.WovenProperty]
        public bool DashboardDateSortDescending
        {
            get { return IsManaged ? (bool)GetValue("DashboardDateSortDescending") : _DashboardDateSortDescending; }
            set
            {
                if (!IsManaged)
                {
                    _DashboardDateSortDescending = value;
                    RaisePropertyChanged("DashboardDateSortDescending");
                }
                else
                {
                    SetValue("DashboardDateSortDescending", value);
                }
            }
        }

        /// <summary>
        /// A new settings object starts with every flag false and both ints at zero.
        /// </summary>
        [Preserve]
        public RDashboardSettings()
        {
        }

        [Preserve]
        private class RealmHelper : Realms.Weaving.IRealmObjectHelper
        {
            /// <summary>
            /// Produces a blank settings object whose values all count as defaults under
            /// skipDefaults.
            /// </summary>
            public RealmObjectBase CreateInstance() => new RDashboardSettings();

            [Preserve]
            public void CopyToRealm(RealmObjectBase instance, bool update, bool skipDefaults)
            {
                // Example: a new object with CustomDashboardModeOn true and DashboardItemCount 20,
                // copied with skipDefaults true, writes only those two properties. The other three
                // keep whatever the database already holds.
                var obj = (RDashboardSettings)instance;
                // With skipDefaults true, false and 0 are skipped. For example, if
                // DefaultDashboardView is stored as 3 and the copy holds 0, the 3 survives. In
                // that mode false or 0 cannot be written back through this path.
                if (!skipDefaults || obj._LongDashboardDescriptionText != default(bool))
                {
                    // Each block assigns through the property, so the value reaches the database
                    // only through the managed SetValue branch.
                    obj.LongDashboardDescriptionText = obj._LongDashboardDescriptionText;
                }
                if (!skipDefaults || obj._DefaultDashboardView != default(int))
                {
                    obj.DefaultDashboardView = obj._DefaultDashboardView;
                }
                if (!skipDefaults || obj._CustomDashboardModeOn != default(bool))
                {
                    obj.CustomDashboardModeOn = obj._CustomDashboardModeOn;
                }
                // A DashboardItemCount of 0 counts as a default and is skipped when skipDefaults
                // is true.
                if (!skipDefaults || obj._DashboardItemCount != default(int))
                {
                    obj.DashboardItemCount = obj._DashboardItemCount;
                }
                if (!skipDefaults || obj._DashboardDateSortDescending != default(bool))
                {
                    // The sort flag follows the same rule: only true is written under
                    // skipDefaults. A stored true cannot be switched to false by such a copy.
                    obj.DashboardDateSortDescending = obj._DashboardDateSortDescending;
                }
            }

            [Preserve]
            public bool TryGetPrimaryKeyValue(RealmObject instance, out object value)
            {
                var obj = (RDashboardSettings)instance;
                // Reads the key through the property. Before management it returns the private
                // field, which is null if objectId was never assigned.
                value = obj.objectId;
                return true;
            }

            [Preserve]
            public RealmHelper()
            {
            }
        }
    }

    [Realms.Preserve(AllMembers = true)]
    [Woven(typeof(RQueueSettings.RealmHelper))]
    public class RQueueSettings : RealmObject
    {
        /// <summary>
        /// This follows the type name, so it stays correct if the class is renamed.
        /// </summary>
        public static readonly string CLASS_NAME = typeof(RQueueSettings).Name;

        private string _objectId;
        /// <summary>
        /// Starts false, which is also the value CopyToRealm skips when skipDefaults is true.
        /// </summary>
        private bool _ForcedOfflineModeOn;

        [Realms.PrimaryKey, Preserve, Realms.WovenProperty]
        public string objectId
        {
            get { return IsManaged ? (string)GetValue("objectId") : _objectId; }
            set
            {
                if (!IsManaged)
                {
                    _objectId = value;
                    RaisePropertyChanged("objectId");
                }
                else
                {
                    SetValueUnique("objectId", value);
                }
            }
        }

        [Preserve, Realms.WovenProperty]
        public bool ForcedOfflineModeOn
        {
            // Like the dashboard flags, this getter unboxes the stored value directly to bool.
            get { return IsManaged ? (bool)GetValue("ForcedOfflineModeOn") : _ForcedOfflineModeOn; }
            set
            {
                if (!IsManaged)
                {
                    _ForcedOfflineModeOn = value;
                    RaisePropertyChanged("ForcedOfflineModeOn");
                }
                else
                {
                    SetValue("ForcedOfflineModeOn", value);
                }
            }
        }

        [Preserve]
        public RQueueSettings()
        {
        }

        [Preserve]
        private class RealmHelper : Realms.Weaving.IRealmObjectHelper
        {
            /// <summary>
            /// Creates a queue settings object with a null key and the switch off.
            /// </summary>
            public RealmObjectBase CreateInstance() => new RQueueSettings();

            [Preserve]
            public void CopyToRealm(RealmObjectBase instance, bool update, bool skipDefaults)
            {
                var obj = (RQueueSettings)instance;
                // Under skipDefaults, the switch is written only when it is true. Turning it off
                // through such a copy leaves a stored true in place.
                if (!skipDefaults || obj._ForcedOfflineModeOn != default(bool))
                {
                    // This is the helper's only copied property. The key is left to
                    // TryGetPrimaryKeyValue, as in the other two helpers.
                    obj.ForcedOfflineModeOn = obj._ForcedOfflineModeOn;
                }
            }

            [Preserve]
            public bool TryGetPrimaryKeyValue(RealmObject instance, out object value)
            {
                var obj = (RQueueSettings)instance;
                // The key is read through the property. It can be null if objectId was never set,
                // and true is still returned.
                value = obj.objectId;
                return true;
            }

            [Preserve]
            public RealmHelper()
            {
            }
        }
    }



}
