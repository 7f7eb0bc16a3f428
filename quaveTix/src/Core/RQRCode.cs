using System;
using Realms;
using Newtonsoft.Json;
using Xamarin.Forms;
using static Realms.RealmObject;
using LocalizationPortableLib;

namespace quaveTix.Core
{
	/// <summary>
	/// Stops the linker from stripping members that Realm and the JSON reader reach only through
	/// reflection.
	/// </summary>
	[Realms.Preserve(AllMembers = true)]
	public class RQRCode : RealmObject
	{
		public const string CLASS_NAME = "RQRCode";

		public RQRCode()
		{
			// Every construction, including one made by the JSON reader, gets a fresh key unless
			// the JSON carries an ObjectId. The server's "id" goes to Id, so storing the same
			// record twice gives two rows.
			ObjectId = Guid.NewGuid().ToString();
		}

		#region Properties

		/// <summary>
		/// The unique primary key, a new GUID for each object.
		/// </summary>
		/// <value>The object identifier.</value>
		[PrimaryKey]
		public string ObjectId { get; set; }

		[JsonProperty("id")]
		public int Id { get; set; }

		[JsonProperty("codeId")]
		public string CodeId { get; set; }

		[JsonProperty("relationId")]
		public string RelationId { get; set; }

		[JsonProperty("relationType")]
		public string RelationType { get; set; }

		[JsonProperty("relationTypeString")]
		public string RelationTypeString { get; set; }

		[JsonProperty("relationObjectTitle")]
		public string RelationObjectTitle { get; set; }

		/// <summary>
		/// Stored as text. Only the exact value "1" makes IsLinked true, so "true" or " 1" count as
		/// not linked.
		/// </summary>
		[JsonProperty("hasActiveRelation")]
		public string HasActiveRelation { get; set; }

		[JsonProperty("ptaCreated")]
		public string PtaCreated { get; set; }

		[JsonProperty("primaryId")]
		public string PrimaryId { get; set; }

		[JsonProperty("ptaEffective")]
		public string PtaEffective { get; set; }

		#endregion

		#region Property Helper (Ignored)

		/// <summary>
		/// Plain fields are not stored by Realm. They only back the display properties below.
		/// </summary>
		string linkedLabel;
		Color linkedIconColor;
		Color linkedLabelBackgroundColor;

		/// <summary>
		/// Gets a value indicating whether this <see cref="T:quaveTix.Core.RQRCode"/> is linked.
		/// </summary>
		/// <value><c>true</c> if is linked; otherwise, <c>false</c>.</value>
		[Ignored]
		public bool IsLinked
		{
			// The blank check runs first so that a null value returns false instead of calling
			// Equals on null.
			get => !string.IsNullOrWhiteSpace(HasActiveRelation) && HasActiveRelation.Equals("1");
		}

		/// <summary>
		/// Gets the color of the linked icon. (tomato if relation is not linked, green if relation is linked)
		/// </summary>
		/// <value>The color of the linked icon.</value>
		[Ignored]
		public Color LinkedIconColor
		{
			// Recomputed from IsLinked on every read, so a value given to the setter shows only
			// until the next get. The setter mainly raises the change notice.
			get
			{
				if (IsLinked)
					linkedIconColor = Color.SeaGreen;
				else
					linkedIconColor = Color.Tomato;

				return linkedIconColor;
			}
			set
			{
				linkedIconColor = value;
				RaisePropertyChanged(nameof(LinkedIconColor));
			}
		}

		/// <summary>
		/// Gets the linked label.
		/// </summary>
		/// <value>The linked label.</value>
		[Ignored]
		public string LinkedLabel
		{
			get
			{
				// The type match is exact and case-sensitive. Any other type, such as "place",
				// gets the generic linked text.
				if (IsLinked)
				{
					if (RelationType.Equals("Place"))
						linkedLabel = Localize.GetString("relations_page_linked_with_place");
					else if (RelationType.Equals("Inventory"))
						linkedLabel = Localize.GetString("relations_page_linked_with_inventory");
					else
						linkedLabel = Localize.GetString("relations_page_linked");
				}
				else
					linkedLabel = Localize.GetString("relations_page_not_linked");

				return linkedLabel;
			}
			set
			{
				linkedLabel = value;
				RaisePropertyChanged(nameof(LinkedLabel));
			}
		}

		[Ignored]
		public Color LinkedLabelBackgroundColor
		{
			// Same rule as LinkedIconColor: the field is overwritten on each read.
			get
			{
				linkedLabelBackgroundColor = (IsLinked) ? Helper.Colors.RelationLinked : Helper.Colors.RelationNotLinked;
				return linkedLabelBackgroundColor;
			}
			set
			{
				linkedLabelBackgroundColor = value;
				RaisePropertyChanged(nameof(LinkedLabelBackgroundColor));
			}
		}

		/// <summary>
		/// Relations the type label.
		/// </summary>
		/// <value>The relation type label.</value>
		[Ignored]
		public string RelationTypeLabel => Localize.GetString("relations_page_qr_type_name");

		/// <summary>
		/// Relations the object label.
		/// </summary>
		/// <value>The relation object label.</value>
		[Ignored]
		public string RelationObjectLabel => Localize.GetString("relations_page_qr_object_name");

		/// <summary>
		/// Gets the queue item title.
		/// </summary>
		/// <value>The queue item title.</value>
		[Ignored]
		public string QueueItemTitle => RelationObjectTitle;

		/// <summary>
		/// Gets the relation type string checked.
		/// </summary>
		/// <value>The relation type string checked.</value>
		[Ignored]
		public string RelationTypeStringChecked
		{
			get
			{
				// A blank value drops the tab, giving "<label>:" against "<label>:\tPlace".
				if (string.IsNullOrWhiteSpace(RelationTypeString))
					return $"{RelationTypeLabel}:{string.Empty}";
				else
					return $"{RelationTypeLabel}:\t{RelationTypeString}";
			}
		}

		/// <summary>
		/// Gets the relation object title checked.
		/// </summary>
		/// <value>The relation object title checked.</value>
		[Ignored]
		public string RelationObjectTitleChecked
		{
			get
			{
				if (string.IsNullOrWhiteSpace(RelationObjectTitle))
					return $"{RelationObjectLabel}:{string.Empty}";
				else
					return $"{RelationObjectLabel}:\t{RelationObjectTitle}";
			}
		}

		/// <summary>
		/// Gets the identifier label.
		/// </summary>
		/// <value>The identifier label.</value>
		[Ignored]
		public string IdLabel => $"Id: {Id}";

		/// <summary>
		/// Gets the code checked.
		/// </summary>
		/// <value>The code checked.</value>
		private string CodeChecked
		{
			// Null or whitespace becomes empty, so CodeLabel reads "Code: " with only the trailing
			// space.
			get
			{
				if (string.IsNullOrWhiteSpace(CodeId))
					return $"{string.Empty}";
				else
					return $"{CodeId}";
			}
		}

		[Ignored]
		public string CodeLabel => $"Code: {CodeChecked}";

		#endregion
	}
}
