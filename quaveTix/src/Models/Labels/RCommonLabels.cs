using System;
using Newtonsoft.Json;
using Realms;
using quaveTix.Helper;

namespace quaveTix.Models.Labels
{
	/// <summary>
	/// OptIn limits JSON to members marked [JsonProperty], so the members inherited from
	/// RealmObject never go into or come out of the payload. Preserve(AllMembers) keeps the Xamarin
	/// linker from stripping properties that only Json.NET and Realm reach through reflection.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	[Preserve(AllMembers = true)]
	public class RCommonLabels : RealmObject
	{
		/// <summary>
		/// Realm and Json.NET both need this parameterless constructor, so every instance they
		/// create gets a fresh key here. Json.NET runs it before applying the payload. An objectId
		/// in the JSON therefore overwrites the generated value, while a payload without one keeps
		/// it. Two imports of the same texts without objectId end up with two different keys.
		/// </summary>
		public RCommonLabels()
		{
			// The primary key is the Guid in its default "D" form: 32 hex digits plus 4 hyphens,
			// 36 characters in all. Generating it up front means an object built in code already
			// has a key before it is added to the database.
			this.objectId = Guid.NewGuid().ToString();
		}

		/// <summary>
		/// objectId
		/// </summary>
		[JsonProperty, PrimaryKey, Preserve] public string objectId { get; set; }

		/// <summary>
		/// loginname
		/// </summary>
		[JsonProperty, Preserve] public string loginname { get; set; }

		/// <summary>
		/// persno
		/// </summary>
		[JsonProperty, Preserve] public string persno { get; set; }

		/// <summary>
		/// lblPseudonymName
		/// </summary>
		[JsonProperty, Preserve] public string lblPseudonymName { get; set; }

		/// <summary>
		/// lblPseudonymFirstName
		/// </summary>
		[JsonProperty, Preserve] public string lblPseudonymFirstName { get; set; }

		/// <summary>
		/// UserLogout
		/// </summary>
		[JsonProperty, Preserve] public string UserLogout { get; set; }

		/// <summary>
		/// UserContent
		/// </summary>
		[JsonProperty, Preserve] public string UserContent { get; set; }

		/// <summary>
		/// UserArea
		/// </summary>
		[JsonProperty, Preserve] public string UserArea { get; set; }

		/// <summary>
		/// UserAdministration
		/// </summary>
		[JsonProperty, Preserve] public string UserAdministration { get; set; }

		/// <summary>
		/// UserAccident
		/// </summary>
		[JsonProperty, Preserve] public string UserAccident { get; set; }

		/// <summary>
		/// UserMedical
		/// </summary>
		[JsonProperty, Preserve] public string UserMedical { get; set; }

		/// <summary>
		/// UserWaste
		/// </summary>
		[JsonProperty, Preserve] public string UserWaste { get; set; }

		/// <summary>
		/// UserInspection
		/// </summary>
		[JsonProperty, Preserve] public string UserInspection { get; set; }

		/// <summary>
		/// UserGbu
		/// </summary>
		[JsonProperty, Preserve] public string UserGbu { get; set; }

		/// <summary>
		/// UserKvp
		/// </summary>
		[JsonProperty, Preserve] public string UserKvp { get; set; }

		/// <summary>
		/// UserGatekeeper
		/// </summary>
		[JsonProperty, Preserve] public string UserGatekeeper { get; set; }

		/// <summary>
		/// measureEditAlreadyCompleted
		/// </summary>
		[JsonProperty, Preserve] public string measureEditAlreadyCompleted { get; set; }

		/// <summary>
		/// msgCommentInfoMessage
		/// </summary>
		[JsonProperty, Preserve] public string msgCommentInfoMessage { get; set; }

		/// <summary>
		/// topicPassedConfirm
		/// </summary>
		[JsonProperty, Preserve] public string topicPassedConfirm { get; set; }

		/// <summary>
		/// UserTopicConfirmMsg
		/// </summary>
		[JsonProperty, Preserve] public string UserTopicConfirmMsg { get; set; }

		/// <summary>
		/// UserTopicConfirmGroupMsg
		/// </summary>
		[JsonProperty, Preserve] public string UserTopicConfirmGroupMsg { get; set; }

		/// <summary>
		/// UserTopicConfirmGroupMulti
		/// </summary>
		[JsonProperty, Preserve] public string UserTopicConfirmGroupMulti { get; set; }

		/// <summary>
		/// plcPlaceExtension
		/// </summary>
		[JsonProperty, Preserve] public string plcPlaceExtension { get; set; }

		/// <summary>
		/// grpSmartUsername
		/// </summary>
		[JsonProperty, Preserve] public string grpSmartUsername { get; set; }

		/// <summary>
		/// genUsernameExchange
		/// </summary>
		[JsonProperty, Preserve] public string genUsernameExchange { get; set; }

		/// <summary>
		/// genUsernameSystem
		/// </summary>
		[JsonProperty, Preserve] public string genUsernameSystem { get; set; }

		/// <summary>
		/// Common_Communication_Task_Group_Confirm
		/// </summary>
		[JsonProperty, Preserve] public string Common_Communication_Task_Group_Confirm { get; set; }

		/// <summary>
		/// Common_Communication_Task_Group_Warning
		/// </summary>
		[JsonProperty, Preserve] public string Common_Communication_Task_Group_Warning { get; set; }

		/// <summary>
		/// Common_Communication_Tasks_OfferedResponse_Step1_NewOffer
		/// </summary>
		[JsonProperty, Preserve] public string Common_Communication_Tasks_OfferedResponse_Step1_NewOffer { get; set; }

		/// <summary>
		/// Common_Communication_Tasks_OfferedResponse_Step1_Question
		/// </summary>
		[JsonProperty, Preserve] public string Common_Communication_Tasks_OfferedResponse_Step1_Question { get; set; }

		/// <summary>
		/// Common_Communication_Tasks_OfferedResponse_Step2_Hint
		/// </summary>
		[JsonProperty, Preserve] public string Common_Communication_Tasks_OfferedResponse_Step2_Hint { get; set; }

		/// <summary>
		/// Common_Communication_Tasks_OfferedResponse_Step2_Warning
		/// </summary>
		[JsonProperty, Preserve] public string Common_Communication_Tasks_OfferedResponse_Step2_Warning { get; set; }
	}
}
