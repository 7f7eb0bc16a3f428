using System;
using System.Collections.Generic;
using LocalizationPortableLib;
using Newtonsoft.Json;
using Realms;
using quaveTix.Helper;

namespace quaveTix.Models
{
    /// <summary>
    /// One entry of the user directory downloaded from User_Users: an internal employee
    /// (TypeNumber 0) or an external one (2). Roles are stored as entries too (TypeNumber 1, Type
    /// "role"); RoleManager builds them from RRole. Ids are unique per type only.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RUsers : RealmObject
    {
        [PrimaryKey]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// The last name of a person, the title of a role.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        /// <summary>
        /// The name as the server formats it. Searches lower-case it, so it starts empty rather
        /// than null for entries built on the device.
        /// </summary>
        [JsonProperty("fullName")]
        public string FullName { get; set; } = string.Empty;

        /// <summary>
        /// "user", "external" or "role"; stored on a measure as the type of the chosen person.
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// 0 internal, 1 role, 2 external, matching UserManager.UserType.
        /// </summary>
        [JsonProperty("typeNumber")]
        public int TypeNumber { get; set; }

        /// <summary>
        /// The organisation id (ROrganisation.oId).
        /// </summary>
        [JsonProperty("oid")]
        public string Oid { get; set; }

        /// <summary>
        /// Searched as text, so it starts empty rather than null.
        /// </summary>
        [JsonProperty("orgName")]
        public string OrgName { get; set; } = string.Empty;

        /// <summary>
        /// The organisation ids from the root down to the entry's organisation, e.g. "/1/4/17/".
        /// Checked against the allowed nodes of RUserConfiguration, for every entry, so it starts
        /// empty rather than null.
        /// </summary>
        [JsonProperty("path")]
        public string Path { get; set; } = string.Empty;

        [JsonProperty("personalNumber")]
        public string PersonalNumber { get; set; }

        /// <summary>
        /// "yyyy-MM-dd".
        /// </summary>
        [JsonProperty("dateOfBirth")]
        public string DateOfBirth { get; set; }

        /// <summary>
        /// For roles: the RRole.Module values (as int) the role may be used in.
        /// </summary>
        [JsonProperty("roleModules")]
        public IList<int> RoleModules { get; }

        /// <summary>
        /// How often the entry was picked in the person search; ranks the most searched entries.
        /// </summary>
        public int SearchSelectionCount { get; set; }

        /// <summary>
        /// Selection in the user lists. Stored, so that a mark survives while the list is rebuilt.
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// Border colour (hex) of the list card, set together with IsSelected.
        /// </summary>
        public string FrameBorderColor { get; set; } = Colors.SAM_COMPLEMENT_HEX;

        /// <summary>
        /// "Doe, Jane" for a person with both names, else the name alone (roles, externals typed
        /// in), else FullName.
        /// </summary>
        [Ignored]
        public string FormattedFullName => FormatFullName(Name, FirstName, FullName);

        /// <summary>
        /// The rule of FormattedFullName, which the other user lists share.
        /// </summary>
        public static string FormatFullName(string name, string firstName, string fullName)
        {
            if (!string.IsNullOrWhiteSpace(name) && !string.IsNullOrWhiteSpace(firstName))
            {
                return $"{name}, {firstName}";
            }

            if (!string.IsNullOrWhiteSpace(name))
            {
                return name;
            }

            return fullName ?? string.Empty;
        }

        [Ignored]
        public string LabelId => Localize.GetString("common_label_id") + ":";

        [Ignored]
        public string LabelUserId => $"{Localize.GetString("common_label_id")}: {Id}";

        public override string ToString() => FormattedFullName;
    }
}
