using Realms;
using System;
using Newtonsoft.Json;

namespace quaveTix.Models.Training.Config
{
	/// <inheritdoc />
	/// <summary>
	/// A class which holds the editor configuration for topics and images within instructions
	/// </summary>
	public class RInstructionConfigEditor : RealmObject
	{
		/// <summary>
		/// The database identification string which is the primary key for each object within the database
		/// </summary>
		[PrimaryKey]
		public string ObjectId { get; set; }

		/// <summary>
		/// Gets and sets the topic specific data information 
		/// </summary>
		[JsonProperty("topic")]
		public RInstructionConfigTopic Topic { get; set; }

		/// <summary>
		/// Gets and sets the image specific data information
		/// </summary>
		[JsonProperty("image")]
		public RInstructionConfigImage Image { get; set; }

		/// <summary>
		/// The constructor for an config element which takes no arguments and sets a generated GUID as the primary key for the object
		/// </summary>
		public RInstructionConfigEditor() => ObjectId = Guid.NewGuid().ToString();
	}
}
