/*
 * Holds a set of string values as one Realm-stored record with a string primary key, and maps each
 * property to JSON through Json.NET. A new instance gets a random GUID key from its constructor.
 * When Json.NET deserializes a payload, it calls that constructor first and then sets the
 * properties, so an objectId in the JSON replaces the generated one.
 */
using Newtonsoft.Json;
using System;
using Realms;


namespace quaveTix.Models.Labels
{
	/// <summary>
	/// With opt-in serialization, Json.NET reads and writes only members marked JsonProperty, so a
	/// property added without that attribute never reaches or leaves JSON.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class RIncidentLabels : RealmObject
	{
		/// <summary>
		/// Realm treats this as the primary key, so each stored RIncidentLabels needs a distinct
		/// objectId.
		/// </summary>
		[PrimaryKey]
		[Preserve]
		[JsonProperty]
		public string objectId { get; set; }
		[Preserve]
		[JsonProperty]
		public string accAccidentPersonTitle { get; set; }
		[Preserve]
		[JsonProperty]
		public string accWorkLight { get; set; }
		[Preserve]
		[JsonProperty]
		public string lblMajorIncident { get; set; }
		[Preserve]
		[JsonProperty]
		public string accAccidentClassCategory { get; set; }
		[Preserve]
		[JsonProperty]
		public string accAccidentCausePanelTitle { get; set; }
		[Preserve]
		[JsonProperty]
		public string accAccidentTypeCategory { get; set; }
		[Preserve]
		[JsonProperty]
		public string lblDescAnalysisaccident { get; set; }
		[Preserve]
		[JsonProperty]
		public string lblDescAnalysisnearmiss { get; set; }
		[Preserve]
		[JsonProperty]
		public string lblDescAnalysiswayaccident { get; set; }
		[Preserve]
		[JsonProperty]
		public string lblDescAnalysisofficialchannel { get; set; }
		[Preserve]
		[JsonProperty]
		public string lblModuleAccident { get; set; }
		[Preserve]
		[JsonProperty]
		public string accFastEntryWindowTitle { get; set; }
		[Preserve]
		[JsonProperty]
		public string accAccidentSendIncidentNotAnonym { get; set; }
		[Preserve]
		[JsonProperty]
		public string accAccidentSendIncidentAnonym { get; set; }
		[Preserve]
		[JsonProperty]
		public string accAccidentDate { get; set; }
		[Preserve]
		[JsonProperty]
		public string accAccidentTime { get; set; }
		[Preserve]
		[JsonProperty]
		public string accAccidentPlace { get; set; }
		[Preserve]
		[JsonProperty]
		public string accAccidentPlaceDesc { get; set; }
		[Preserve]
		[JsonProperty]
		public string accAccidentDesc { get; set; }
		[Preserve]
		[JsonProperty]
		public string accMainIncidentTitle { get; set; }
		[Preserve]
		[JsonProperty]
		public string accAnalysisOptionAccident { get; set; }
		[Preserve]
		[JsonProperty]
		public string accAnalysisOptionNearmiss { get; set; }
		[Preserve]
		[JsonProperty]
		public string accAccidentPotential { get; set; }
		[Preserve]
		[JsonProperty]
		public string accAccidentPotential0 { get; set; }
		[Preserve]
		[JsonProperty]
		public string accAccidentPotential25 { get; set; }
		[Preserve]
		[JsonProperty]
		public string accAccidentPotential50 { get; set; }
		[Preserve]
		[JsonProperty]
		public string accAccidentPotential75 { get; set; }
		[Preserve]
		[JsonProperty]
		public string accAccidentPotential100 { get; set; }

		/// <summary>
		/// Realm and Json.NET both create instances through this parameterless constructor, and
		/// Preserve keeps the linker from stripping it.
		/// </summary>
		[Preserve]
		public RIncidentLabels()
		{
			// Guid.ToString uses the default "D" format, a 36-character hyphenated string, which
			// gives each new record its own key.
			objectId = Guid.NewGuid().ToString();
		}
	}
}
