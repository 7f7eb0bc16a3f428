using System;
using LocalizationPortableLib;
using Newtonsoft.Json;
using Realms;
using quaveTix.Helper;

namespace quaveTix.Models.Users
{
    /// <summary>
    /// A user whose safety pass the signed-in account may create
    /// (Dashboard_SecurityPassportController getAccessibleUsers). Shown with UserSelectionTemplate
    /// like RUsers.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RSafetyPassAccessibleUsers : RealmObject
    {
        [PrimaryKey]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// The user id, as RUsers.Id of an internal user.
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// The last name.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        /// <summary>
        /// Searched as text, so it starts empty rather than null.
        /// </summary>
        [JsonProperty("fullName")]
        public string FullName { get; set; } = string.Empty;

        /// <summary>
        /// Searched as text, so it starts empty rather than null.
        /// </summary>
        [JsonProperty("orgName")]
        public string OrgName { get; set; } = string.Empty;

        /// <summary>
        /// Selection in the user list; stored together with the border colour.
        /// </summary>
        public bool IsSelected { get; set; }

        public string FrameBorderColor { get; set; } = Colors.SAM_COMPLEMENT_HEX;

        /// <summary>
        /// "Doe, Jane" with both names, else the last name, else FullName.
        /// </summary>
        [Ignored]
        public string FormattedFullName => RUsers.FormatFullName(Name, FirstName, FullName);

        [Ignored]
        public string LabelUserId => $"{Localize.GetString("common_label_id")}: {Id}";

        public override string ToString() => FormattedFullName;
    }
}
