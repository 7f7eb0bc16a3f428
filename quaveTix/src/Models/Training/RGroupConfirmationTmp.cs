/*
 * Defines a Realm-persisted record with a generated string primary key, numeric, text, float and
 * boolean fields, and a list of user id strings. Each woven property reads and writes its private
 * backing field while the object is unmanaged, and goes through the Realm accessors
 * (GetValue/SetValue) once IsManaged is true. When an unmanaged instance is added to a Realm, the
 * nested RealmHelper's CopyToRealm replays the backing-field values through the property setters.
 * Because the object is managed by then, those writes reach the database. The list is handled
 * separately so that its unmanaged contents are copied into the managed collection. QueueItemType
 * is computed from a localized string and is not stored.
 */
using System;
using System.Collections.Generic;
using LocalizationPortableLib;
using Realms;

namespace quaveTix.Models.Training
{
    /// <summary>
    /// Woven links the class to the nested RealmHelper, which Realm uses to construct instances,
    /// copy values and read the primary key; Preserve keeps the members from being stripped by the
    /// linker.
    /// </summary>
    [Preserve(true, false)]
    [Woven(typeof(RealmHelper))]
    public class RGroupConfirmationTmp : RealmObject
    {
        #region Public and private methods

        /// <summary>
        /// Every new instance gets a fresh GUID string as its primary key, so two unmanaged objects
        /// never share a key unless one is reassigned; the assignment goes through the unmanaged
        /// setter and raises PropertyChanged.
        /// </summary>
        [Preserve]
        public RGroupConfirmationTmp()
        { ObjectId = Guid.NewGuid().ToString(); }

        #endregion

        #region Public and private properties

        /// <summary>
        /// Primary key: managed writes use SetValueUnique rather than SetValue, so the key is
        /// handled as a unique value by Realm.
        /// </summary>
        [PrimaryKey, Preserve, WovenProperty]
        public string ObjectId
        {
            // Unmanaged objects keep the value in _ObjectId; once managed, the value comes from
            // the Realm and the backing field is no longer consulted.
            get { return IsManaged ? (string)GetValue("ObjectId") : _ObjectId; }
            set
            {
                // Only unmanaged writes raise PropertyChanged here; managed writes go to
                // SetValueUnique.
                if (!IsManaged)
                {
                    _ObjectId = value;
                    RaisePropertyChanged("ObjectId");
                }
                else SetValueUnique("ObjectId", value);
            }
        }

        /// <summary>
        /// Same managed/unmanaged split as ObjectId, but written with plain SetValue; an unset
        /// value reads as 0.
        /// </summary>
        [Preserve, WovenProperty]
        public int UgId
        {
            get { return IsManaged ? (int)GetValue("UgId") : _UgId; }
            set
            {
                if (!IsManaged)
                {
                    _UgId = value;
                    RaisePropertyChanged("UgId");
                }
                else SetValue("UgId", value);
            }
        }
        [Preserve, WovenProperty]
        public string UtTid
        {
            get { return IsManaged ? (string)GetValue("UtTid") : _UtTid; }
            set
            {
                if (!IsManaged)
                {
                    _UtTid = value;
                    RaisePropertyChanged("UtTid");
                }
                else SetValue("UtTid", value);
            }
        }
        [Preserve, WovenProperty]
        public string UgLast
        {
            get { return IsManaged ? (string)GetValue("UgLast") : _UgLast; }
            set
            {
                if (!IsManaged)
                {
                    _UgLast = value;
                    RaisePropertyChanged("UgLast");
                }
                else SetValue("UgLast", value);
            }
        }

        [Preserve, WovenProperty]
        public string UgInstructor
        {
            get { return IsManaged ? (string)GetValue("UgInstructor") : _UgInstructor; }
            set
            {
                if (!IsManaged)
                {
                    _UgInstructor = value;
                    RaisePropertyChanged("UgInstructor");
                }
                else SetValue("UgInstructor", value);
            }
        }

        [Preserve, WovenProperty]
        public string UgInstructorOptOrgName
        {
            get { return IsManaged ? (string)GetValue("UgInstructorOptOrgName") : _UgInstructorOptOrgName; }
            set
            {
                if (!IsManaged)
                {
                    _UgInstructorOptOrgName = value;
                    RaisePropertyChanged("UgInstructorOptOrgName");
                }
                else SetValue("UgInstructorOptOrgName", value);
            }
        }

        [Preserve, WovenProperty]
        public string UgOrganizer
        {
            get { return IsManaged ? (string)GetValue("UgOrganizer") : _UgOrganizer; }
            set
            {
                if (!IsManaged)
                {
                    _UgOrganizer = value;
                    RaisePropertyChanged("UgOrganizer");
                }
                else SetValue("UgOrganizer", value);
            }
        }

        /// <summary>
        /// Stored as a plain int next to the string UgTargetTimeUnit; nothing in this class
        /// combines or converts the two.
        /// </summary>
        [Preserve, WovenProperty]
        public int UgTargetTime
        {
            get { return IsManaged ? (int)GetValue("UgTargetTime") : _UgTargetTime; }
            set
            {
                if (!IsManaged)
                {
                    _UgTargetTime = value;
                    RaisePropertyChanged("UgTargetTime");
                }
                else SetValue("UgTargetTime", value);
            }
        }

        [Preserve, WovenProperty]
        public string UgTargetTimeUnit
        {
            get { return IsManaged ? (string)GetValue("UgTargetTimeUnit") : _UgTargetTimeUnit; }
            set
            {
                if (!IsManaged)
                {
                    _UgTargetTimeUnit = value;
                    RaisePropertyChanged("UgTargetTimeUnit");
                }
                else SetValue("UgTargetTimeUnit", value);
            }
        }

        /// <summary>
        /// Stored as a float; an unmanaged instance that was never assigned reads 0.0f.
        /// </summary>
        [Preserve, WovenProperty]
        public float UgCostFactor
        {
            get { return IsManaged ? (float)GetValue("UgCostFactor") : _UgCostFactor; }
            set
            {
                if (!IsManaged)
                {
                    _UgCostFactor = value;
                    RaisePropertyChanged("UgCostFactor");
                }
                else SetValue("UgCostFactor", value);
            }
        }

        [Preserve, WovenProperty]
        public string UgInfo1
        {
            get { return IsManaged ? (string)GetValue("UgInfo1") : _UgInfo1; }
            set
            {
                if (!IsManaged)
                {
                    _UgInfo1 = value;
                    RaisePropertyChanged("UgInfo1");
                }
                else SetValue("UgInfo1", value);
            }
        }

        /// <summary>
        /// Defaults to false until set, which also matters for CopyToRealm when skipDefaults is
        /// true.
        /// </summary>
        [Preserve, WovenProperty]
        public bool TgroupAffirm
        {
            get { return IsManaged ? (bool)GetValue("TgroupAffirm") : _TgroupAffirm; }
            set
            {
                if (!IsManaged)
                {
                    _TgroupAffirm = value;
                    RaisePropertyChanged("TgroupAffirm");
                }
                else SetValue("TgroupAffirm", value);
            }
        }

        /// <summary>
        /// Has no setter: the first read caches whatever GetListValue returns in _UserIds, and
        /// later reads reuse that cached list, so callers add or remove items rather than replacing
        /// the list.
        /// </summary>
        [Preserve, WovenProperty]
        public IList<string> UserIds
        { get { return _UserIds ?? (_UserIds = GetListValue<string>("UserIds")); } }

        [Preserve, WovenProperty]
        public string QueueItemTitle
        {
            get { return IsManaged ? (string)GetValue("QueueItemTitle") : this._QueueItemTitle; }
            set
            {
                if (!IsManaged)
                {
                    this._QueueItemTitle = value;
                    RaisePropertyChanged("QueueItemTitle");
                }
                else SetValue("QueueItemTitle", value);
            }
        }

        /// <summary>
        /// Marked Ignored, so it is not a stored column; each read returns the localized
        /// "common_label_group_training" text.
        /// </summary>
        [Ignored]
        public string QueueItemType
        { get { return Localize.GetString("common_label_group_training"); } }

        #endregion

        #region Backing Field

        /// <summary>
        /// Backing fields hold the values only while the object is unmanaged; CopyToRealm reads
        /// them to seed the managed object.
        /// </summary>
        string _ObjectId;
        int _UgId;
        string _UtTid;
        string _UgLast;
        string _UgInstructor;
        string _UgInstructorOptOrgName;
        string _UgOrganizer;
        int _UgTargetTime;
        string _UgTargetTimeUnit;
        float _UgCostFactor;
        string _UgInfo1;
        bool _TgroupAffirm;
        IList<string> _UserIds;
        string _QueueItemTitle;

        #endregion

        #region Realm Weaving helper

        /// <summary>
        /// Realm calls this helper through the Woven attribute rather than by reflection on the
        /// properties.
        /// </summary>
        private class RealmHelper : Realms.Weaving.IRealmObjectHelper
        {
            [Preserve]
            public RealmHelper()
            { }

            /// <summary>
            /// Uses the public constructor, so each created instance starts with a new GUID
            /// ObjectId.
            /// </summary>
            public RealmObjectBase CreateInstance()
            { return new RGroupConfirmationTmp(); }

            /// <summary>
            /// Runs after the instance has become managed, so each setter call below takes its
            /// SetValue branch and writes to the Realm. ObjectId is not copied here; its value is
            /// supplied through TryGetPrimaryKeyValue.
            /// </summary>
            [Preserve]
            public void CopyToRealm(RealmObjectBase instance, bool update, bool skipDefaults)
            {
                var target = (RGroupConfirmationTmp)instance;
                // With skipDefaults false every field is written; with it true a field equal to
                // its type default is skipped, e.g. _UgId 0 is not written but 5 is, and a null
                // string is skipped.
                if (!skipDefaults || target._UgId != default(int))
                    target.UgId = target._UgId;
                if (!skipDefaults || target._UtTid != default(string))
                    target.UtTid = target._UtTid;
                if (!skipDefaults || target._UgLast != default(string))
                    target.UgLast = target._UgLast;
                if (!skipDefaults || target._UgInstructor != default(string))
                    target.UgInstructor = target._UgInstructor;
                if (!skipDefaults || target._UgInstructorOptOrgName != default(string))
                    target.UgInstructorOptOrgName = target._UgInstructorOptOrgName;
                if (!skipDefaults || target._UgOrganizer != default(string))
                    target.UgOrganizer = target._UgOrganizer;
                if (!skipDefaults || target._UgTargetTime != default(int))
                    target.UgTargetTime = target._UgTargetTime;
                if (!skipDefaults || target._UgTargetTimeUnit != default(string))
                    target.UgTargetTimeUnit = target._UgTargetTimeUnit;
                // A cost factor of exactly 0.0f counts as the default and is skipped when
                // skipDefaults is true.
                if (!skipDefaults || target._UgCostFactor != default(float))
                    target.UgCostFactor = target._UgCostFactor;
                if (!skipDefaults || target._UgInfo1 != default(string))
                    target.UgInfo1 = target._UgInfo1;
                // When skipDefaults is true, only true is written; false is left as whatever the
                // Realm already holds.
                if (!skipDefaults || target._TgroupAffirm != default(bool))
                    target.TgroupAffirm = target._TgroupAffirm;
                if (!skipDefaults || target._QueueItemTitle != default(string))
                    target.QueueItemTitle = target._QueueItemTitle;

                // Keeps the unmanaged list aside, then clears the cache so the next UserIds read
                // calls GetListValue again on the now-managed object.
                var backingUserIds = target._UserIds;
                target._UserIds = null;
                // Copies the saved items into the managed list, passing update and skipDefaults
                // through; without the null reset above, UserIds would return the old unmanaged
                // list and the items would never reach the Realm.
                Realms.CollectionExtensions.PopulateCollection<string>(backingUserIds, target.UserIds, update, skipDefaults);
            }

            /// <summary>
            /// Always reports success and returns the current ObjectId as the key.
            /// </summary>
            [Preserve]
            public bool TryGetPrimaryKeyValue(RealmObject instance, out object value)
            {
                var target = (RGroupConfirmationTmp)instance;
                value = target.ObjectId;
                return true;
            }
        }
        #endregion
    }
}
