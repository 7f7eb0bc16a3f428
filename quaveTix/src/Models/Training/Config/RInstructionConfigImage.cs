using Realms;
using System;
using Newtonsoft.Json;

namespace quaveTix.Models.Training.Config
{
	/// <inheritdoc />
	/// <summary>
	/// A class that holds the required info for image capture within a training instruction
	/// </summary>
	public class RInstructionConfigImage : RealmObject
	{
		/// <summary>
		/// The database identification string which is the primary key for each object within the database
		/// </summary>
		[PrimaryKey]
		public string ObjectId { get; set; }

		/// <summary>
		/// Gets and sets the default response on whether to return the image as a base64 string
		/// </summary>
		[JsonProperty("returnBase64")]
		public bool ReturnBase64 { get; set; }
		
		/// <summary>
		/// Gets and sets the default response on whether to use base64 string
		/// </summary>
		[JsonProperty("useBase")]
		public bool UseBase { get; set; }

		/// <summary>
		/// The constructor for an image element which takes no arguments and sets a generated GUID as the primary key for the object
		/// </summary>
		public RInstructionConfigImage() => ObjectId = Guid.NewGuid().ToString();
	}
}
