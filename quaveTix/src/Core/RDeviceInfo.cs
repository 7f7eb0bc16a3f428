/*
 * Holds device details (build, API, model, screen size, a flag, language) as a Realm-stored
 * object, plus certificate keys and boolean values kept as two separate lists. Clone builds a new
 * standalone instance, copies the scalar fields in its initializer, then appends both lists
 * element by element, because those list properties have only getters.
 */
using System.Collections.Generic;
using Realms;

namespace quaveTix.Core
{
    
    public class RDeviceInfo: RealmObject
    {
        public static string CLASS_NAME = typeof(RDeviceInfo).Name;
        
        /// <summary>
        /// Realm allows only one stored object for each objectId value.
        /// </summary>
        [PrimaryKey]
        [Realms.Preserve]
        public string objectId { get; set; }
        
        [Realms.Preserve]
        public string samBuildNo { get; set; }

        /// <summary>
        /// Realm supplies this list, so callers add to it rather than assign it.
        /// </summary>
        [Realms.Preserve]
        public IList<string> customSSLCertificateTrustedKeys { get; }
        
        [Realms.Preserve]
        public IList<bool> customSSLCertificateTrustedValues { get; }

        [Realms.Preserve]
        public string api { get; set; }

        [Realms.Preserve]
        public string apiName { get; set; }

        [Realms.Preserve]
        public string manufacturer { get; set; }

        [Realms.Preserve]
        public string modelName { get; set; }

        [Realms.Preserve]
        public string fullModelName { get; set; }

        [Realms.Preserve]
        public string modelCode { get; set; }

        [Realms.Preserve]
        public int pxWidth { get; set; }

        [Realms.Preserve]
        public int pxHeight { get; set; }

        [Realms.Preserve]
        public bool azureEnabled { get; set; }
        
        [Realms.Preserve]
        public string CurrentLng { get; set; }

        /// <summary>
        /// Realm creates instances through this parameterless constructor, and Preserve keeps the
        /// linker from stripping it.
        /// </summary>
        [Realms.Preserve]
        public RDeviceInfo()
        {
        }

        public RDeviceInfo Clone()
        {
            var clone = new RDeviceInfo()
            {
                objectId = objectId,
                samBuildNo = samBuildNo,
                api = api,
                apiName = apiName,

                manufacturer = manufacturer,
                modelName = modelName,
                fullModelName = fullModelName,
                modelCode = modelCode,
                pxWidth = pxWidth,
                pxHeight = pxHeight,
                azureEnabled = azureEnabled,
                CurrentLng = CurrentLng
            };

            // Elements are appended in order, so index i in the keys still lines up with index i
            // in the values.
            foreach (var key in customSSLCertificateTrustedKeys)
            {
                clone.customSSLCertificateTrustedKeys.Add(key);
            }
            
            foreach (var value in customSSLCertificateTrustedValues)
            {
                clone.customSSLCertificateTrustedValues.Add(value);
            }
                
            return clone;
        }
    }
}
