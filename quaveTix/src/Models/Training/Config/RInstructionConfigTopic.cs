using Realms;
using System;
using Newtonsoft.Json;

namespace quaveTix.Models.Training.Config
{
	/// <inheritdoc />
	/// <summary>
	/// A class which holds the required info for an instruction media topic
	/// </summary>
	public class RInstructionConfigTopic : RealmObject
	{
		/// <summary>
		/// The database identification string which is the primary key for each object within the database
		/// </summary>
		[PrimaryKey]
		public string ObjectId { get; set; }

		/// <summary>
		/// Gets and sets the the default response on whether to autoplay audio
		/// </summary>
		[JsonProperty("defaultAutoPlayAudio")]
		public bool DefaultAutoPlayAudio { get; set; }

		/// <summary>
		/// Gets and sets the default response on whether to use the release process for topic documents
		/// </summary>
		[JsonProperty("useReleaseProcess")]
		public bool UseReleaseProcess { get; set; }

		/// <summary>
		/// Gets and sets the default response on whether the topic review instruction is locked until all media elements have been progressed through
		/// </summary>
		[JsonProperty("lockTopic")]
		public bool LockTopic { get; set; }

		/// <summary>
		/// Gets and sets the default response for the number of attempts user has to answer a question
		/// </summary>
		[JsonProperty("defaultTrials")]
		public int DefaultTrials { get; set; }
		
		/// <summary>
		/// Gets and sets the default response on whether to display advice on the test element
		/// </summary>
		[JsonProperty("defaultUseAdvice")]
		public bool DefaultUseAdvice { get; set; }

		/// <summary>
		/// Gets and sets the default response on whether to indicate the topic assignment in the navigation list
		/// </summary>
		[JsonProperty("indicateAssign")]
		public bool IndicateAssign { get; set; }

		/// <summary>
		/// Gets and sets the default response on whether to display a duty, followed by the author name, as the topic author within instructions
		/// </summary>
		[JsonProperty("respAuthorDuty")]
		public bool RespAuthorDuty { get; set; }

		/// <summary>
		/// Gets and sets the default response on whether the instruction is grouped as an assessment
		/// </summary>
		[JsonProperty("assessmentGroup")]
		public bool AssessmentGroup { get; set; }

		/// <summary>
		/// Gets and sets the default response on whether the topic is grouped based on users permissions for organization topics within the navigation menu
		/// </summary>
		[JsonProperty("orgTopicPermissionsEnabled")]
		public bool OrgTopicPermissionsEnabled { get; set; }

		/// <summary>
		/// Gets and sets the default response on whether the topic is grouped based on users permissions for optional topics within the navigation menu
		/// </summary>
		[JsonProperty("optionalTopicPermissionsEnabled")]
		public bool OptionalTopicPermissionsEnabled { get; set; }

		/// <summary>
		/// Gets and sets the default response on whether to display optional topics regardless of whether they are assigned to the user
		/// </summary>
		[JsonProperty("optionalTopicIgnoreAssignment")]
		public bool OptionalTopicIgnoreAssignment { get; set; }

		/// <summary>
		/// Gets and sets the default response for the root release process id for topic documents
		/// </summary>
		[JsonProperty("rootReleaseProcessId")]
		public int RootReleaseProcessId { get; set; }

		/// <summary>
		/// The constructor for a topic element which takes no arguments and sets a generated GUID as the primary key for the object
		/// </summary>
		public RInstructionConfigTopic() => ObjectId = Guid.NewGuid().ToString();
	}
}
