using Realms;
using System;
using Newtonsoft.Json;

namespace quaveTix.Models.Training.Config
{
	/// <inheritdoc />
	/// <summary>
	/// A class which holds the required info for editing user documents within a training instruction
	/// </summary>
	public class RInstructionConfigGroup : RealmObject
	{
		/// <summary>
		///  The database identification string which is the primary key for each object within the database
		/// </summary>
		[PrimaryKey]
		public string ObjectId { get; set; }

		/// <summary>
		/// Gets and sets the default response on whether to load in the last year
		/// </summary>
		[JsonProperty("lastYear")]
		public bool LastYear { get; set; }

		/// <summary>
		/// Gets and sets the default response on whether to use the validity date
		/// </summary>
		[JsonProperty("useValidity")]
		public bool UseValidity { get; set; }

		/// <summary>
		/// The constructor for a group element which takes no arguments and sets a generated GUID
		/// as the primary key, so each new object has a distinct key before Realm stores it.
		/// </summary>
		public RInstructionConfigGroup() => ObjectId = Guid.NewGuid().ToString();
	}
}
