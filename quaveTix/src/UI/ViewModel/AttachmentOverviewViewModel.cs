/*
 * Builds and maintains the list of attachment entries shown on an attachments overview page, and
 * carries out rename and delete actions on them. AddItemFromFolder reads the matching RAttachment
 * from the Realm database and inserts one AttachmentItem per call. Depending on the file and
 * record it becomes an image with a thumbnail, a document with an icon, a link, a not-found entry
 * or a placeholder. After each insert the list is re-sorted by file name. RenameAttachment and
 * DeleteAttachment write to Realm and call AttachmentManager for items that carry a server id, and
 * they also update or remove the matching RQueueItem. The nested AttachmentItem raises its own
 * change notifications, so selection state, colours and labels refresh in the bound view.
 */
namespace quaveTix.UI.ViewModel
{
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using LocalizationPortableLib;
    using Realms;
    using quaveTix.Core;
    using quaveTix.Helper;
    using quaveTix.Interfaces;
    using quaveTix.Manager.Api.Response;
    using quaveTix.UI.Helper;
    using quaveTix.UI.Views.Attachments.AttachmentsOverviewList;
    using Xamarin.Forms;

    /// <summary>
    /// Attachment overview view model.
    /// </summary>
    public class AttachmentOverviewViewModel : BaseViewModel
    {
        private const string TAG = nameof(AttachmentOverviewViewModel);
        private bool isPhotoModeEnabled;
        /// <summary>
        /// Starts as true, so the add-file action is offered until a caller sets this to false.
        /// </summary>
        private bool hasUserRightAddFile = true;
        private bool areAttachmentsAvailable;
        private ObservableCollection<AttachmentItem> attachmentListItems;

        /// <summary>
        /// Initializes a new instance of the <see cref="AttachmentOverviewViewModel"/> class.
        /// </summary>
        public AttachmentOverviewViewModel()
        {
            // Goes through the property setter, so AreAttachmentsAvailable is recomputed (false
            // for the empty list) and bindings are notified from the start.
            this.AttachmentListItems = new ObservableCollection<AttachmentItem>();
        }

        public string RelatedObjectId { get; set; }

        /// <summary>
        /// Replacing the whole collection, not editing it, is what raises the change notification.
        /// AddItemFromFolder depends on this when it swaps in a re-sorted copy. Code holding the
        /// previous instance will not see later additions.
        /// </summary>
        public ObservableCollection<AttachmentItem> AttachmentListItems
        {
            get
            {
                return attachmentListItems;
            }

            set
            {
                attachmentListItems = value;
                RaisePropertyChanged("AttachmentListItems");
                // Keeps the availability flag in step with every assignment: a null or empty
                // collection gives false, any element gives true.
                AreAttachmentsAvailable = attachmentListItems != null && attachmentListItems.Any();
            }
        }

        /// <summary>
        /// Also set directly by AddItemFromFolder. Clearing the collection in place does not touch
        /// it, so it can stay true after DeleteUnusedPhotos until the collection is next assigned.
        /// </summary>
        public bool AreAttachmentsAvailable
        {
            get
            {
                return areAttachmentsAvailable;
            }

            set
            {
                areAttachmentsAvailable = value;
                RaisePropertyChanged("AreAttachmentsAvailable");
            }
        }

        public bool HasUserRightAddFile
        {
            get
            {
                return hasUserRightAddFile;
            }

            set
            {
                hasUserRightAddFile = value;
                RaisePropertyChanged("HasUserRightAddFile");
            }
        }

        public bool IsPhotoModeEnabled
        {
            get
            {
                return isPhotoModeEnabled;
            }

            set
            {
                isPhotoModeEnabled = value;
                RaisePropertyChanged("IsPhotoModeEnabled");
                // LabelNoAttachmentsInList is computed from this flag, so it must be re-announced
                // here or the empty-list text would not change when photo mode is toggled.
                RaisePropertyChanged("LabelNoAttachmentsInList");
            }
        }

        /// <summary>
        /// In photo mode the empty list means no image has been picked yet; otherwise it means the
        /// object has no attachments.
        /// </summary>
        public string LabelNoAttachmentsInList => IsPhotoModeEnabled ? LabelNoImageSelected : LabelNoAttachmentsAvailable;

        public string LabelNoAttachmentsAvailable => Localize.GetString("inspection_attachment_not_available");

        public string LabelNoImageSelected => Localize.GetString("common_label_no_image_selected");

        /// <summary>
        /// Add new AttachmentItem to AttachmentList from given folder.
        /// </summary>
        /// <param name="path">filepath to photo.</param>
        /// <param name="title">title of photo.</param>
        /// <param name="id">id of photo from database.</param>
        /// <param name="objectId">objectId</param>
        /// <param name="isSelected">Add new entry as selected or deselected.</param>
        public void AddItemFromFolder(string path, string title, int id, string objectId, bool isSelected = false)
        {
            // Without a collection there is nowhere to insert, so nothing is looked up or changed.
            if (AttachmentListItems == null)
            {
                return;
            }

            // The first record whose ObjectId matches supplies the comment, dates, deleted flag
            // and link data for the new entry. When no record matches, only file-based entries can
            // appear.
            RAttachment attachment = DBManager.GetInstance().All<RAttachment>().FirstOrDefault(a => a.ObjectId == objectId);
            // A blank path with a known record means the file location comes from
            // AttachmentManager instead of the caller.
            if (attachment != null && string.IsNullOrWhiteSpace(path))
            {
                path = AttachmentManager.Instance.GetAttachmentFilePath(attachment);
                // A resolved path is kept only if a file exists there. Otherwise it becomes null,
                // and the flow moves to the link or not-found handling in the outer else branch.
                path = File.Exists(path) ? path : null;
            }

            // check if path is null or empty
            if (!string.IsNullOrWhiteSpace(path))
            {
                // android absolute path vs ios relative path
                var filePath = string.Empty;

                if (Device.RuntimePlatform == Device.Android)
                {
                    filePath = path;
                }
                else
                {
                    filePath = Path.Combine(FilePathManager.GetiOSDocumentsPath(), path);
                }

                // check if file still exist
                if (File.Exists(filePath))
                {
                    // Get mime type of photoItem
                    string mimeType = MimeTypeHelper.GetMimeType(Path.GetExtension(path));

                    // remove all photos from directory
                    if (this.IsPhotoModeEnabled)
                    {
                        // In photo mode the list holds one chosen photo at a time. Every file and
                        // Realm record of the entries already listed is deleted and the list is
                        // emptied before the new photo is inserted.
                        DeleteUnusedPhotos();
                    }

                    Logger.WriteLine("AddPhotoItemFromFolder: " + path + " mime: " + mimeType);

                    // check if mime type is valid
                    if (!string.IsNullOrWhiteSpace(mimeType))
                    {
                        // check if it is an image
                        if (mimeType.StartsWith("image", StringComparison.Ordinal))
                        {
                            // Check the dimension of the image
                            Size size = CameraHelper.GetImageSize(path);

                            // create ImageSource from path
                            ImageSource photoSource = this.GetImageSource(path, size);

                            // A null source means resizing failed or produced no bytes; such an
                            // image gets no entry at all.
                            if (photoSource != null)
                            {
                                // add new PhotoItem to the list
                                AttachmentListItems.Insert(0, new AttachmentItem
                                {
                                    ObjectId = objectId,
                                    Id = id,
                                    IsSelected = isSelected && AttachmentOverviewListPage.IsSelectionModeEnabled,
                                    IsSelectionModeActive = AttachmentOverviewListPage.IsSelectionModeEnabled,
                                    MimeType = mimeType,
                                    Path = path,
                                    FileNameLabel = title,
                                    FileCreationDate = path,
                                    ShowImageSize = true,
                                    ImgSizeInPx = size.Width + " x " + size.Height,
                                    PhotoSource = photoSource,
                                    Comment = attachment?.Comment,
                                    Date = attachment?.Date,
                                    ValidFromDate = attachment?.ValidFromDate,
                                    ValidTillDate = attachment?.ValidTillDate
                                });
                            }
                        }
                        else
                        {
                            // A file with a known non-image MIME type gets no thumbnail. The
                            // MimeType setter assigns the type's icon as PhotoSource instead, and
                            // ShowImageSize stays false.
                            AttachmentListItems.Insert(0, new AttachmentItem
                            {
                                ObjectId = objectId,
                                Id = id,
                                IsSelected = isSelected && AttachmentOverviewListPage.IsSelectionModeEnabled,
                                IsSelectionModeActive = AttachmentOverviewListPage.IsSelectionModeEnabled,
                                MimeType = mimeType,
                                Path = path,
                                FileNameLabel = title,
                                FileCreationDate = path,
                                ShowImageSize = false,
                                ImgSizeInPx = "",
                                Comment = attachment?.Comment,
                                Date = attachment?.Date,
                                ValidFromDate = attachment?.ValidFromDate,
                                ValidTillDate = attachment?.ValidTillDate
                            });
                        }
                    }
                    else
                    {
                        // A file whose extension maps to no MIME type still appears, so the user
                        // sees that it exists. It is a placeholder with no ids, no record data and
                        // a fixed message as both path and name.
                        AttachmentListItems.Insert(0, new AttachmentItem
                        {
                            IsSelected = false,
                            MimeType = null,
                            Path = "Found no mime type for file!",
                            FileNameLabel = "Found no mime type for file!",
                            FileCreationDate = "",
                            ImgSizeInPx = "",
                            PhotoSource = null
                        });
                    }
                }
                else
                {
                    // A path that no longer points to a file is listed as not found only while a
                    // record exists and is not flagged deleted; otherwise nothing is added.
                    bool isVisible = false;
                    if (attachment != null)
                    {
                        isVisible = !attachment.IsDeleted;
                    }

                    // The null-conditional access in this initializer is not strictly needed,
                    // because isVisible can only be true when attachment is not null.
                    if (isVisible)
                    {
                        AttachmentListItems.Insert(0, new AttachmentItem
                        {
                            ObjectId = objectId,
                            Id = id,
                            NotFound = true,
                            FileNameLabel = title,
                            Path = path,
                            FileCreationDate = path,
                            Comment = attachment.Comment,
                            Date = attachment.Date,
                            ValidFromDate = attachment?.ValidFromDate,
                            ValidTillDate = attachment?.ValidTillDate
                        });
                    }
                }
            }
            else
            {
                // With no usable path, an entry can come only from the database record. A record
                // marked IsDeleted, for example after a delete that was queued, is hidden.
                bool isVisible = false;
                var fileLink = (string)null;
                var effectivePto = (string)null;
                if (attachment != null)
                {
                    isVisible = !attachment.IsDeleted;
                    if (attachment.IsLink)
                    {
                        fileLink = attachment.LinkType + "://" + attachment.FileLinkName;
                        effectivePto = attachment.PtaEffective;
                    }
                }

                if (isVisible)
                {
                    // IsLink is assigned before FileCreationDate in the initializer below.
                    // Initializers run in order, so the setter already treats the value as a date
                    // string (PtaEffective) and not as a file path.
                    if (!string.IsNullOrWhiteSpace(fileLink))
                    {
                        // add new item as link
                        AttachmentListItems.Insert(0, new AttachmentItem
                        {
                            ObjectId = objectId,
                            Id = id,
                            IsSelected = false,
                            MimeType = "link",
                            Path = fileLink,
                            FileNameLabel = title,
                            ShowImageSize = false,
                            ImgSizeInPx = "",
                            IsLink = true,
                            Comment = attachment.Comment,
                            Date = attachment.Date,
                            ValidFromDate = attachment.ValidFromDate,
                            ValidTillDate = attachment.ValidTillDate,
                            FileCreationDate = effectivePto
                        });
                    }
                    else
                    {
                        // A visible record that is neither a file nor a link is shown as not
                        // found, with its comment and dates.
                        AttachmentListItems.Insert(0, new AttachmentItem
                        {
                            ObjectId = objectId,
                            Id = id,
                            NotFound = true,
                            FileNameLabel = title,
                            Path = path,
                            Comment = attachment.Comment,
                            FileCreationDate = path,
                            Date = attachment.Date,
                            ValidFromDate = attachment.ValidFromDate,
                            ValidTillDate = attachment.ValidTillDate
                        });
                    }
                }
            }

            // Reflects the list right after the insert; the reassignment below computes the same
            // value again through the setter.
            AreAttachmentsAvailable = AttachmentListItems != null && AttachmentListItems.Any();

            // Each new entry is inserted at index 0, but the list is then re-sorted by
            // FileNameLabel. Display order therefore follows names: "b.pdf" and "a.jpg" end up as
            // "a.jpg", "b.pdf".
            var tmp = AttachmentListItems.OrderBy(i => i.FileNameLabel);
            AttachmentListItems = new ObservableCollection<AttachmentItem>(tmp);
        }

        /// <summary>
        /// return image source based on given path.
        /// </summary>
        /// <param name="path">path of photo.</param>
        /// <param name="size">new size in pixels.</param>
        /// <returns>image source based on given path.</returns>
        private ImageSource GetImageSource(string path, Size size)
        {
            // On iOS the size is turned to landscape before scaling, and the stored relative path
            // is resolved against the documents folder. Size is a struct, so the swap does not
            // change the caller's value used for ImgSizeInPx.
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (size.Height > size.Width)
                {
                    var h = size.Height;
                    size.Height = size.Width;
                    size.Width = h;
                }

                // Callers pass the same relative path they store in the item; only this local copy
                // is made absolute.
                path = Path.Combine(FilePathManager.GetiOSDocumentsPath(), path);
            }

            ImageSource imageSource = null;

            try
            {
                // The thumbnail is requested at a quarter of each side. On iOS a 3000 x 4000 photo
                // is swapped to 4000 x 3000 and resized to 1000 x 750; on Android it is resized to
                // 750 x 1000.
                byte[] imageData = DependencyService.Get<IImageFileHelper>().ResizeImage(path, (float)(size.Width / 4), (float)(size.Height / 4));

                if (imageData != null && imageData.Length > 0)
                {
                    // The factory lambda makes a new stream over the same bytes each time it is
                    // called, so the image can be loaded more than once.
                    imageSource = ImageSource.FromStream(() => new MemoryStream(imageData));
                }
            }
            catch (Exception)
            {
                // Any failure of the platform resizer leads to no thumbnail. AddItemFromFolder
                // then skips the image entry.
                return null;
            }

            return imageSource;
        }

        /// <summary>
        /// Renames the record behind an item and returns whether the rename was applied or queued.
        /// Items with a non-zero Id are matched by GaId and pushed to the server; items without one
        /// are matched by ObjectId and changed only locally and in the queue.
        /// </summary>
        public async Task<bool> RenameAttachment(Realm realm, string newTitle, AttachmentItem item)
        {
            this.IsBusy = true;

            // The 100 ms wait comes after IsBusy is set and before any database work.
            await Task.Delay(100);

            bool result = false;

            // A non-zero Id is the server-side GaId. Zero marks an attachment that exists only on
            // the device.
            if (item.Id != 0)
            {
                var app = realm.All<RAttachment>().FirstOrDefault(arg => arg.GaId == item.Id);

                if (app != null)
                {
                    realm.Write(() =>
                    {
                        app.Title = newTitle;
                    });

                    SamResponse res = await AttachmentManager.Instance.UpdateAttachmentMetaInfo(app, false);
                    result = res.Success;
                    // The server call can defer the update. A queued update is reported by a
                    // message equal to the localized "added_to_queue" text, and counts as success
                    // whatever Success says, once the queue entry's display name is renamed to
                    // match.
                    if (res.Message == Localize.GetString("added_to_queue"))
                    {
                        this.RenameQueueItem(realm, app.ObjectId, app.Title);
                        result = true;
                    }
                }
            }
            else
            {
                // Find looks up by primary key, so the ObjectId of a local-only item locates its
                // record directly.
                RAttachment tmpAppAttachment = realm.Find<RAttachment>(item.ObjectId);

                if (tmpAppAttachment != null)
                {
                    // Takes the first mapping key whose value equals the item's MIME type. The
                    // title gets that key appended, so a renamed local file keeps its extension.
                    // When no mapping matches, the default pair's key adds nothing.
                    var extension = MimeTypeHelper.Mappings.FirstOrDefault(mapping => mapping.Value == item.MimeType).Key;

                    realm.Write(() =>
                    {
                        // The user's text replaces the stored title while the extension is kept,
                        // for example "report" plus the key mapped to a PDF type.
                        tmpAppAttachment.Title = newTitle + extension;
                    });

                    this.RenameQueueItem(realm, tmpAppAttachment.ObjectId, tmpAppAttachment.Title);
                    result = true;
                }
            }

            this.IsBusy = false;

            return result;
        }

        /// <summary>
        /// Keeps the upload queue's display name in step with a renamed attachment. A blank object
        /// id or a missing queue entry leaves everything unchanged.
        /// </summary>
        private void RenameQueueItem(Realm realm, string objectId, string newTitle)
        {
            if (string.IsNullOrEmpty(objectId))
            {
                return;
            }

            // Matches the first queue entry that refers to this object id.
            var queueItem = realm.All<RQueueItem>().FirstOrDefault(i => i.RealmObjectObjectId == objectId);
            if (queueItem != null)
            {
                realm.Write(() =>
                {
                    queueItem.ListDisplayName = newTitle;
                });
            }
        }

        /// <summary>
        /// Delete the attachment on the server or add to queue.
        /// </summary>
        /// <param name="item">Attachment to be deleted.</param>
        /// <returns>(true) if delete operation was successful or added to queue</returns>
        public async Task<bool> DeleteAttachment(AttachmentItem item)
        {
            // Uses the shared database instance; the lookups and writes below all go through it.
            var realm = DBManager.GetInstance();

            this.IsBusy = true;

            var deletionResult = false;

            // Same lookup rule as renaming: a non-zero item Id is matched against GaId, otherwise
            // the item's ObjectId is found by primary key. If no record is found, nothing happens
            // and false is returned.
            RAttachment app = item.Id != 0 ? realm.All<RAttachment>().FirstOrDefault(arg => arg.GaId == item.Id) : realm.Find<RAttachment>(item.ObjectId);

            if (app != null)
            {
                // The branch is chosen by the record's GaId. A record known to the server must be
                // deleted there; one that never reached the server is removed locally.
                if (app.GaId != 0)
                {
                    SamResponse res = await AttachmentManager.Instance.DeleteAttachment(app, false);
                    deletionResult = res.Success;

                    // A deletion queued for later keeps the record but flags it deleted, so
                    // AddItemFromFolder hides it while the queue is still pending.
                    if (res.Message == Localize.GetString("added_to_queue"))
                    {
                        realm.Write(() =>
                        {
                            app.IsDeleted = true;
                        });
                    }
                    else
                    {
                        // The record is removed locally only after the server confirms the
                        // deletion. A failed call keeps it and returns false.
                        if (deletionResult)
                        {
                            DeleteFromRealm(realm, app);
                        }
                    }
                }
                else
                {
                    // A local-only attachment can only be waiting in the upload queue. Both the
                    // queue entry and the record are removed, and the operation always counts as
                    // successful.
                    deletionResult = true;
                    DeleteFromQueue(realm, item);
                    DeleteFromRealm(realm, app);
                }
            }

            this.IsBusy = false;

            return deletionResult;
        }

        /// <summary>
        /// The explicit transaction is committed after the remove. If Remove throws, disposing the
        /// uncommitted transaction rolls it back, so the record stays.
        /// </summary>
        private void DeleteFromRealm(Realm realm, RealmObject obj)
        {
            using (Transaction realmTransaction = realm.BeginWrite())
            {
                realm.Remove(obj);
                realmTransaction.Commit();
            }
        }

        /// <summary>
        /// Removes the first queue entry tied to the item's ObjectId, if one exists.
        /// </summary>
        private void DeleteFromQueue(Realm realm, AttachmentItem attachmentItem)
        {
            RQueueItem queueItem = realm.All<RQueueItem>().FirstOrDefault(i => i.RealmObjectObjectId == attachmentItem.ObjectId);

            if (queueItem != null)
            {
                realm.Write(() =>
                {
                    realm.Remove(queueItem);
                });
            }
        }

        /// <summary>
        /// Removes all photos from path.
        /// </summary>
        public void DeleteUnusedPhotos()
        {
            // Deletes the files and Realm records of every listed item, then empties the list. A
            // null list is left alone.
            if (this.AttachmentListItems == null)
            {
                return;
            }

            foreach (AttachmentItem item in this.AttachmentListItems)
            {
                // remove file if exist
                if (!string.IsNullOrWhiteSpace(item.Path))
                {
                    // check platform
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        // On iOS the stored relative path is overwritten with the absolute path
                        // before the file is checked and deleted. The item is removed from the
                        // list afterwards.
                        item.Path = Path.Combine(FilePathManager.GetiOSDocumentsPath(), item.Path);
                    }

                    if (File.Exists(item.Path))
                    {
                        try
                        {
                            File.Delete(item.Path);
                            Logger.WriteLine($"File deleted: {item.Path}");
                        }
                        catch (Exception ex)
                        {
                            Logger.WriteLine(ex.Message);
                        }
                    }
                }

                // remove entry from realm
                Realm realm = DBManager.GetInstance();
                // The record is removed even when no file was found or the file delete failed, so
                // the list, the files and the database end up cleared together.
                var attachment = realm.Find<RAttachment>(item.ObjectId);
                if (attachment != null)
                {
                    realm.Write(() =>
                    {
                        realm.Remove(attachment);
                        Logger.WriteLine($"DB deleted: {item.Path}");
                    });
                }
            }

            // The clear happens in place, so no collection change goes through the
            // AttachmentListItems setter.
            this.AttachmentListItems.Clear();
        }

        /// <summary>
        /// One row of the overview list. Selection, icon, colour, comment and the visibility flags
        /// notify the view when they change. Name, creation date and MIME type are normalised in
        /// their setters.
        /// </summary>
        public class AttachmentItem : System.ComponentModel.INotifyPropertyChanged
        {
            /// <summary>
            /// Starting with an empty handler means the event always has a subscriber, so raising
            /// it cannot hit a null delegate.
            /// </summary>
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged = (a, b) => { };

            /// <summary>
            /// Matches the unselected icon used by the IsSelected setter, so a new item looks
            /// unselected before that setter ever runs.
            /// </summary>
            private string selectionStatusIcon = "ic_check_box_outline_blank_black_24dp.png";
            private bool isSelectionModeActive;
            private bool isSelected;
            private string fileNameLabel;
            private string fileCreationDate;
            private bool showImageSize;
            private string bgColor = "#FFFFFF";
            private string comment = "";
            private string mimeType;

            public string ObjectId { get; set; }

            public int Id { get; set; }
            public string Path { get; set; }
            public bool NotFound { get; set; }
            public bool IsLink { get; set; }
            public string Date { get; set; }
            public string ValidFromDate { get; set; }
            public string ValidTillDate { get; set; }

            /// <summary>
            /// A date counts as present only if it is not blank and not "0000-00-00". That all-zero
            /// value is treated as no date.
            /// </summary>
            [Ignored]
            public bool IsDateVisible => !string.IsNullOrWhiteSpace(Date) && Date != "0000-00-00";

            [Ignored]
            public bool IsValidFromDateVisible => !string.IsNullOrWhiteSpace(ValidFromDate) && ValidFromDate != "0000-00-00";

            [Ignored]
            public bool IsValidTillDateVisible => !string.IsNullOrWhiteSpace(ValidTillDate) && ValidTillDate != "0000-00-00";

            [Ignored]
            public bool IsCommentVisible => !string.IsNullOrWhiteSpace(Comment);

            [Ignored]
            public string LabelDate => Localize.GetString("attachments_date") + ":";
            [Ignored]
            public string LabelValidFrom => Localize.GetString("instruction_overvie_page_valid_from") ?? "";

            [Ignored]
            public string LabelValidTill => Localize.GetString("instruction_overvie_page_valid_until") ?? "";

            [Ignored]
            public string LocalizedValidFromDate => LocalizeDate(ValidFromDate);

            [Ignored]
            public string LocalizedValidTillDate => LocalizeDate(ValidTillDate);

            [Ignored]
            public string LocalizedDate => LocalizeDate(Date);
            
            [Ignored]
            public string LabelNotAvailable => Localize.GetString("attachments_overview_page_file_not_found");

            public bool IsSelectionModeActive
            {
                get
                {
                    return isSelectionModeActive;
                }

                set
                {
                    isSelectionModeActive = value;
                    OnPropertyChanged("IsSelectionModeActive");
                }
            }

            public bool IsSelected
            {
                get
                {
                    return isSelected;
                }

                set
                {
                    isSelected = value;
                    OnPropertyChanged("IsSelected");
                    // Selecting swaps the checkbox icon and the row background together;
                    // deselecting restores the defaults that the fields start with.
                    if (IsSelected)
                    {
                        SelectionStatusIcon = "ic_check_box_black_24dp.png";
                        BgColor = "#0DFF4E";
                    }
                    else
                    {
                        SelectionStatusIcon = "ic_check_box_outline_blank_black_24dp.png";
                        BgColor = "#FFFFFF";
                    }
                }
            }

            public string SelectionStatusIcon
            {
                get
                {
                    return selectionStatusIcon;
                }

                set
                {
                    selectionStatusIcon = value;
                    OnPropertyChanged("SelectionStatusIcon");
                }
            }

            public ImageSource PhotoSource { get; set; }

            public Color LabelColor => Colors.MeasuresLabelColor;

            public string FileNameTitleLabel => Localize.GetString("common_label_title");

            /// <summary>
            /// This property does not raise PropertyChanged, so it is set in the initializer before
            /// the view reads it.
            /// </summary>
            public string FileNameLabel
            {
                get
                {
                    return fileNameLabel;
                }

                set
                {
                    // Keeps only the last path segment, so "docs/report.pdf" is shown as
                    // "report.pdf". A blank value becomes an empty string.
                    var name = string.Empty;

                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        // ny this we know that the file name only consitst of the file name and no path or other stuff
                        name = System.IO.Path.GetFileName(value);
                    }

                    fileNameLabel = name;
                }
            }

            public string FileCreationDateLabel => Localize.GetString("attachment_overview_file_creation_date_label");

            /// <summary>
            /// The incoming value is read as a date for links and as a file path otherwise, so
            /// IsLink must be set before this property. Any parse or file error turns the value
            /// into "-".
            /// </summary>
            public string FileCreationDate
            {
                get
                {
                    return fileCreationDate;
                }

                set
                {
                    try
                    {
                        // For links the value is a date in yyyy-MM-dd form, which is parsed and
                        // then shown in the app's full date format.
                        if (IsLink)
                        {
                            var date = DateFormatter.ParseStringToDateTime(value, "yyyy-MM-dd");
                            fileCreationDate = DateFormatter.FormatFull(date, true);
                        }
                        else
                        {
                            // For files the value is the stored path. Android paths are used as
                            // is, and iOS relative paths are combined with the documents folder
                            // before the creation time is read.
                            var tmpDate = string.Empty;
                            if (!string.IsNullOrWhiteSpace(value))
                            {
                                if (Device.RuntimePlatform == Device.Android)
                                {
                                    tmpDate = DateFormatter.FormatFull(File.GetCreationTime(value), true);
                                }
                                else
                                {
                                    tmpDate = DateFormatter.FormatFull(File.GetCreationTime(System.IO.Path.Combine(FilePathManager.GetiOSDocumentsPath(), value)), true);
                                }
                            }

                            fileCreationDate = tmpDate;
                        }
                    }
                    catch (Exception)
                    {
                        // A parse or file-system failure in either branch leaves "-" as the
                        // displayed date.
                        fileCreationDate = "-";
                    }
                }
            }

            public bool ShowImageSize
            {
                get
                {
                    return showImageSize;
                }

                set
                {
                    showImageSize = value;
                    OnPropertyChanged("ShowImageSize");
                }
            }

            public string ImageSizeLabel => Localize.GetString("attachment_overview_image_size_label");

            public string ImgSizeInPx { get; set; }

            public string BgColor
            {
                get
                {
                    return bgColor;
                }

                set
                {
                    bgColor = value;
                    OnPropertyChanged("BgColor");
                }
            }

            public string LabelComment => Localize.GetString("common_label_comment") + ":";

            public string Comment
            {
                get
                {
                    return comment;
                }
                set
                {
                    comment = value;
                    OnPropertyChanged("Comment");
                }
            }

            public string MimeType
            {
                get
                {
                    // A link always reports "link", whatever type was stored.
                    return IsLink ? "link" : mimeType;
                }

                set
                {
                    mimeType = value;

                    // Any non-blank type that does not start with "image/" replaces PhotoSource
                    // with the type's icon. Images keep the thumbnail assigned separately. Because
                    // the initializers assign MimeType before PhotoSource, the thumbnail is not
                    // overwritten.
                    if (!string.IsNullOrWhiteSpace(mimeType) && !mimeType.StartsWith("image/", StringComparison.Ordinal))
                    {
                        PhotoSource = MimeTypeHelper.GetFileIconForMimeType(mimeType);
                    }
                }
            }

            /// <summary>
            /// Called when a property is changed.
            /// </summary>
            /// <param name="propName">Property name.</param>
            public void OnPropertyChanged(string propName)
            {
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }

            /// <summary>
            /// Turns a yyyy-MM-dd string into the short date form of the current culture. A blank
            /// or unparseable value gives an empty string; parse errors are only logged.
            /// </summary>
            private string LocalizeDate(string date)
            {
                if(!string.IsNullOrWhiteSpace(date))
                {
                    try
                    {
                        var dateAsDateTime = DateFormatter.ParseStringToDateTime(date, "yyyy-MM-dd");
                        return dateAsDateTime.ToShortDateString();
                    }
                    catch (Exception e)
                    {
                        Logger.WriteLine(e.Message);
                    }
                }

                // An empty result leaves the localized label blank. The matching Is…Visible flag
                // decides whether the date row appears at all.
                return string.Empty;
            }
        }
    }
}
