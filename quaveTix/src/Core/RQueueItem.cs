using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Realms;
using static Realms.RealmObject;

namespace quaveTix.Core
{
	/// <summary>
	/// Stops the linker from stripping reflected members. Unlike RQRCode, nothing here assigns
	/// ObjectId, so a key must be set before adding; Realm rejects a second item with the same key,
	/// null included. HasFailedAttachments, FailedAttachmentCount and FailedAttachments are stored
	/// separately, and nothing here keeps them in step.
	/// </summary>
	[Realms.Preserve(AllMembers = true)]
	public class RQueueItem : RealmObject
	{
		public const string CLASS_NAME = "RQueueItem";

		#region Realm Properties

		/// <summary>
		/// The unique primary key.
		/// </summary>
		/// <value>The object identifier.</value>
		[PrimaryKey]
		public string ObjectId { get; set; }

		/// <summary>
		/// Gets or sets the type fo the realm object.
		/// </summary>
		/// <value>The type fo the realm object.</value>
		public string RealmObjectType { get; set; }

		/// <summary>
		/// Gets or sets the realm object foreign key.
		/// </summary>
		/// <value>The realm object foreign key.</value>
		public string RealmObjectObjectId { get; set; }

		/// <summary>
		/// A getter-only list is the form Realm needs for a stored list. Change its contents rather
		/// than replacing it. Nothing here ties it to RealmObjectObjectId.
		/// </summary>
		public IList<string> RealmObjectObjectIds { get; }

		/// <summary>
		/// Gets or sets the action.
		/// </summary>
		/// <value>The action.</value>
		public string Action { get; set; }

		/// <summary>
		/// Gets or sets the API identifier.
		/// </summary>
		/// <value>The API identifier.</value>
		public string ApiIdentifier { get; set; }

		/// <summary>
		/// Gets or sets the created.
		/// </summary>
		/// <value>The created.</value>
		public DateTimeOffset Created { get; set; }

		/// <summary>
		/// Gets or sets the last error message.
		/// </summary>
		/// <value>The last error message.</value>
		public string LastErrorMessage { get; set; }

		/// <summary>
		/// Gets or sets the type of the queue item.
		/// </summary>
		/// <value>The type of the queue item.</value>
		public string QueueItemType { get; set; }

		/// <summary>
		/// Gets or sets the display name of the list.
		/// </summary>
		/// <value>The display name of the list.</value>
		public string ListDisplayName { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="T:quaveTix.Core.RQueueItem"/> upload finished with succcess.
		/// </summary>
		/// <value>
		/// <c>true</c> if upload finished with success; otherwise, <c>false</c>.
		/// </value>
		public bool UploadFinishedWithSuccess { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="T:quaveTix.Core.RQueueItem"/> has failed attachments.
		/// </summary>
		/// <value>
		/// <c>true</c> if has failed attachments; otherwise, <c>false</c>.
		/// </value>
		public bool HasFailedAttachments { get; set; }

		/// <summary>
		/// Gets or sets the failed attachment count.
		/// </summary>
		/// <value>The failed attachment count.</value>
		public int FailedAttachmentCount { get; set; }

		/// <summary>
		/// Gets the failed attachments.
		/// </summary>
		/// <value>The failed attachments.</value>
		public IList<string> FailedAttachments { get; }

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="T:quaveTix.Core.RQueueItem"/> is a GBU attachment.
		/// </summary>
		/// <value><c>true</c> if is a GBU attachment; otherwise, <c>false</c>.</value>
		public bool IsGbuAttachment { get; set; }
		#endregion

		#region Helper Properties

		/// <summary>
		/// Not stored in Realm. The value lives only on this instance, so another query result for
		/// the same item, or the app after a restart, starts at false.
		/// </summary>
		bool isUploadInProgress;

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="T:quaveTix.Core.RQueueItem"/> is upload in progress.
		/// </summary>
		/// <value><c>true</c> if is upload in progress; otherwise, <c>false</c>.</value>
		[Ignored]
		public bool IsUploadInProgress
		{
			get => isUploadInProgress;
			// The notice is raised on every set, even when the value is unchanged, so list
			// bindings refresh each time.
			set
			{
				isUploadInProgress = value;
				RaisePropertyChanged(nameof(IsUploadInProgress));
			}
		}

		/// <summary>
		/// Kept apart from the stored UploadFinishedWithSuccess; nothing here copies one into the
		/// other.
		/// </summary>
		bool isUploadSuccess;

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="T:quaveTix.Core.RQueueItem"/> is upload success.
		/// </summary>
		/// <value><c>true</c> if is upload success; otherwise, <c>false</c>.</value>
		[Ignored]
		public bool IsUploadSuccess
		{
			get => isUploadSuccess;
			set
			{
				isUploadSuccess = value;
				RaisePropertyChanged(nameof(IsUploadSuccess));
			}
		}

		/// <summary>
		/// Same in-memory rule as above. Only the change notice lets the view react.
		/// </summary>
		bool successImageIsTransparent;

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="T:quaveTix.Core.RQueueItem"/> success image is transparent.
		/// </summary>
		/// <value><c>true</c> if success image is transparent; otherwise, <c>false</c>.</value>
		[Ignored]
		public bool SuccessImageIsTransparent
		{
			get => successImageIsTransparent;
			set
			{
				successImageIsTransparent = value;
				RaisePropertyChanged(nameof(SuccessImageIsTransparent));
			}
		}

		#endregion
	}
}
