/*
 * Defines a Realm-persisted holder that links one RInstructionConfig (JSON "system") and one
 * RInstructionConfigEditor (JSON "editor") under a generated GUID key. While unmanaged, the two
 * objects sit in backing fields. When the holder is added, its RealmHelper first adds each
 * non-null related object to the same Realm, then stores the links.
 */
using System;
using Newtonsoft.Json;
using Realms;
using quaveTix.Models.Training.Config;

namespace quaveTix.Models.Training
{
    [Preserve(true, false)]
    [Woven(typeof(RealmHelper))]
    public class RInstructionConfigSystem : RealmObject
    {
        #region Public and private methods

        [Preserve]
        public RInstructionConfigSystem()
        { objectId = Guid.NewGuid().ToString(); }

        #endregion

        #region Public and private properties

        [PrimaryKey, Preserve, WovenProperty]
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
                else SetValueUnique("objectId", value);
            }
        }

        /// <summary>
        /// JSON key "system" maps to the Config property; as a Realm property this is a link to a
        /// separate RInstructionConfig object.
        /// </summary>
        [JsonProperty("system"), Preserve, WovenProperty]
        public RInstructionConfig Config
        {
            get { return IsManaged ? (RInstructionConfig)GetValue("Config") : _Config; }
            set
            {
                if (!IsManaged)
                {
                    _Config = value;
                    RaisePropertyChanged("Config");
                }
                else SetValue("Config", value);
            }
        }

        [JsonProperty("editor"), Preserve, WovenProperty]
        public RInstructionConfigEditor Editor
        {
            get { return IsManaged ? (RInstructionConfigEditor)GetValue("Editor") : _Editor; }
            set
            {
                if (!IsManaged)
                {
                    _Editor = value;
                    RaisePropertyChanged("Editor");
                }
                else SetValue("Editor", value);
            }
        }

        #endregion

        #region Backing Field

        string _objectId;
        RInstructionConfig _Config;
        RInstructionConfigEditor _Editor;

        #endregion

        #region Realm Weaving helper

        private class RealmHelper : Realms.Weaving.IRealmObjectHelper
        {
            [Preserve]
            public RealmHelper()
            { }

            public RealmObjectBase CreateInstance()
            { return new RInstructionConfigSystem(); }

            /// <summary>
            /// Unlike scalar fields, skipDefaults is ignored here: both links are always assigned,
            /// and null links are stored as null.
            /// </summary>
            [Preserve]
            public void CopyToRealm(RealmObjectBase instance, bool update, bool skipDefaults)
            {
                var target = (RInstructionConfigSystem)instance;
                // Adds the related object to the holder's own Realm before linking, passing update
                // so an existing object with the same key can be updated per Realm's Add rules;
                // null is skipped because there is nothing to add.
                if (!object.ReferenceEquals(target._Config, null))
                    target.Realm.Add<RInstructionConfig>(target._Config, update);
                // Assigning through the setter stores the link now that the holder is managed.
                target.Config = target._Config;

                if (!object.ReferenceEquals(target._Editor, null))
                    target.Realm.Add<RInstructionConfigEditor>(target._Editor, update);
                target.Editor = target._Editor;
            }

            /// <summary>
            /// Always returns the lower-case objectId GUID as the key.
            /// </summary>
            [Preserve]
            public bool TryGetPrimaryKeyValue(RealmObject instance, out object value)
            {
                var target = (RInstructionConfigSystem)instance;
                value = target.objectId;
                return true;
            }
        }
        #endregion
    }
}
