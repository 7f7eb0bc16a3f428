using System;
using Realms;

namespace quaveTix.Models
{
    /// <summary>
    /// One person-selection setting of the signed-in account, made on the device from
    /// RUserConfiguration. type is the ordinal of UserManager.UserSetting; a missing row counts as
    /// enabled.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RUserConfigurationFilter : RealmObject
    {
        [PrimaryKey]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        public int type { get; set; }

        public bool enabled { get; set; }

        public RUserConfigurationFilter()
        {
        }

        public RUserConfigurationFilter(int type, bool enabled)
        {
            this.type = type;
            this.enabled = enabled;
        }
    }
}
