/*
 * Stores one beacon as a Realm object whose string fields carry the JSON keys named in their
 * JsonProperty attributes, plus display properties for list and relation pages. The Ignored
 * properties are not stored by Realm and are computed from stored fields or localized strings.
 * ToJsonObject writes the twelve JSON-mapped fields back out as a JSON string. IsLinked and
 * RelationType decide which texts LinkedLabel and QueueItemTitle show.
 */
using LocalizationPortableLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Realms;
using System;
using System.Collections.Generic;
using System.Text;
using Xamarin.Forms;

namespace quaveTix.Core
{
    [Preserve(AllMembers = true)]
    public class RBeacon : RealmObject
    {
		[PrimaryKey]
		[Preserve]
		public string ObjectId { get; set; }

        public RBeacon()
        {
			// A fresh GUID per instance gives every row a unique local primary key, apart from the
			// beacon's own Id, so two objects holding the same Id are still distinct rows.
			ObjectId = Guid.NewGuid().ToString();
        }

		/// <summary>
		/// LinkedLabel compares RelationType with these constants by exact, case-sensitive Equals,
		/// so "place" falls through to the generic linked label.
		/// </summary>
		public const string RELATION_TYPE_PLACE = "Place";
		public const string RELATION_TYPE_INVENTORY = "Inventory";

		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("minor")]
		public string Minor { get; set; }

		[JsonProperty("major")]
		public string Major { get; set; }

		[JsonProperty("uuid")]
		public string Uuid { get; set; }

		[JsonProperty("ptaCreated")]
		public string PtaCreated { get; set; }

		[JsonProperty("ptaEffective")]
		public string PtaEffective { get; set; }

		[JsonProperty("ptaEnd")]
		public string PtaEnd { get; set; }

		[JsonProperty("hasActiveRelation")]
		public string HasActiveRelation { get; set; }

		[JsonProperty("relationType")]
		public string RelationType { get; set; }

		[JsonProperty("relationId")]
		public string RelationId { get; set; }

		[JsonProperty("relationObjectTitle")]
		public string RelationObjectTitle { get; set; }

		[JsonProperty("relationTypeString")]
		public string RelationTypeString { get; set; }

		/// <summary>
		/// Stored by Realm, not Ignored, and it selects the wording in both QueueItemTitle and
		/// LinkedLabel.
		/// </summary>
		[Preserve]
		public bool IsLinked { get; set; }

		string linkedLabel;

		/// <summary>
		/// Backing field of the Ignored color property, so it starts as SeaGreen on every new
		/// instance and is never stored.
		/// </summary>
		Color linkedIconColor = Color.SeaGreen;

		[Ignored]
		public Color LinkedIconColor
		{
			get => linkedIconColor;
			set
			{
				linkedIconColor = value;
				RaisePropertyChanged("LinkedIconColor");
			}
		}

		[Ignored]
		public string QueueItemTitle { get => IsLinked ? "beacon linked with: " + this.RelationObjectTitle : "beacon with id: " + this.Id; }

		[Ignored]
		public string QueueItemType { get => Localize.GetString("queue_list_item_beacon"); }

		/// <summary>
		/// Keys mirror the JsonProperty names, so the output can be read back into these same
		/// properties; errors are logged and rethrown.
		/// </summary>
		public string ToJsonObject()
		{
			try
			{
				var jsonObject = new Dictionary<string, string>();
				jsonObject.Add("id", this.Id);
				jsonObject.Add("minor", this.Minor);
				jsonObject.Add("major", this.Major);
				jsonObject.Add("uuid", this.Uuid);
				jsonObject.Add("ptaCreated", this.PtaCreated);
				jsonObject.Add("ptaEffective", this.PtaEffective);
				jsonObject.Add("ptaEnd", this.PtaEnd);
				jsonObject.Add("hasActiveRelation", this.HasActiveRelation);
				jsonObject.Add("relationType", this.RelationType);
				jsonObject.Add("relationId", this.RelationId);
				jsonObject.Add("relationObjectTitle", this.RelationObjectTitle);
				jsonObject.Add("relationTypeString", this.RelationTypeString);
				return JObject.FromObject(jsonObject).ToString();
			}
			catch (Exception e)
			{
				quaveTix.UI.Helper.Logger.WriteLine("RBeacon -> ParseToJson " + e);
				throw e;
			}
		}

		[Ignored]
		public string LinkedLabel
		{
			get
			{
				// The getter rebuilds the text from IsLinked and RelationType on every read,
				// replacing whatever the setter stored; the setter's visible effect is the change
				// notification.
				if (IsLinked)
				{
					// Equals is called on RelationType, so a linked beacon needs a non-null
					// RelationType here.
					if (RelationType.Equals(RELATION_TYPE_PLACE))
					{
						linkedLabel = Localize.GetString("relations_page_linked_with_place");
					}
					else if (RelationType.Equals(RELATION_TYPE_INVENTORY))
					{
						linkedLabel = Localize.GetString("relations_page_linked_with_inventory");
					}
					else
					{
						linkedLabel = Localize.GetString("relations_page_linked");
					}
				}
				else
				{
					linkedLabel = Localize.GetString("relations_page_not_linked");
				}
				return linkedLabel;
			}
			set
			{
				linkedLabel = value;
				RaisePropertyChanged("LinkedLabel");
			}
		}

		[Ignored]
		public string RelationTypeLabel { get => Localize.GetString("relations_page_qr_type_name"); }

		[Ignored]
		public string RelationObjectLabel { get => Localize.GetString("relations_page_qr_object_name"); }

		[Preserve]
		public string RelationTypeStringChecked { get; set; }

		[Preserve]
		public string RelationObjectTitleChecked { get; set; }

		string IdChecked
		{
			get
            {
				// Null or whitespace-only Ids become empty, so an Id of "  " gives IdLabel "Id: ".
				if (string.IsNullOrWhiteSpace(this.Id))
				{
					return string.Empty;
				}
				return this.Id;
			}
		}

		[Ignored]
		public string IdLabel { get => "Id: " + IdChecked; }

		/// <summary>
		/// Stored independently of the string Minor and Major; nothing in this class converts
		/// between the two forms.
		/// </summary>
		[Preserve]
		public int MinorAsInt { get; set; }

		[Preserve]
		public int MajorAsInt { get; set; }
	}
}
