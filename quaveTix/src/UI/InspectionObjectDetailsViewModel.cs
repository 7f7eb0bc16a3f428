/*
 * Shows and edits one inspection object: its details, attachments, counts of its inspections and
 * maintenance log entries, and its photo. Two ids are involved. ObjectId comes from the caller and
 * is used for manager lookups and, parsed as a number, as the inventory id in the counts.
 * ObjectObjectId is the database key that LoadObject sets, so LoadObject must run before Upload.
 * The counts prefer a server total and otherwise count stored records. CheckForPhoto decides which
 * photo to show, and DownloadImage and UploadImage refresh the display through ShowPhoto.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Manager.Api.Response;
using quaveTix.Manager.data;
using quaveTix.Models.Inspection;
using quaveTix.Models.Labels;
using Xamarin.Forms;

namespace quaveTix.UI
{
    /// <summary>
    /// View model of one inspection object: details, photo and counts of inspections and log entries.
    /// </summary>
    public class InspectionObjectDetailsViewModel : BaseViewModel
    {
        /// <summary>
        /// When true, LoadObject fetches from the server even if the object is stored.
        /// </summary>
        private readonly bool _forceDownload;
        private string _idHeader;
        private string _description;
        private string _comment;
        private string _place;
        private string _serialNumber;
        private string _inventoryNumber;
        private bool _isPhotoBusy;
        private ImageSource _photoImageSource;
        /// <summary>
        /// Centred while no photo is shown; ShowPhoto switches it to FillAndExpand when a photo
        /// appears.
        /// </summary>
        private LayoutOptions _photoLayoutOptions = LayoutOptions.Center;
        /// <summary>
        /// Set by CheckForPhoto from the server's image attributes and passed on to DownloadImage.
        /// </summary>
        private string _imageExtension;

        public InspectionObjectDetailsViewModel(string objectId, bool forceDownload, Action onRefreshPage)
        {
            ObjectId = objectId;
            _forceDownload = forceDownload;
            OnRefreshPage = new Command(() => onRefreshPage?.Invoke());
        }

        #region loading

        /// <summary>
        /// The download's Success flag isn't checked; the method fails only if the object is still
        /// missing afterwards. A forced refresh that fails therefore falls back to the stored
        /// object.
        /// </summary>
        public async Task<bool> LoadObject()
        {
            var inspectionObject = InspectionObjectManager.Instance.GetByOid(ObjectId);

            if (inspectionObject == null || _forceDownload)
            {
                var samResponse = await InspectionObjectManager.Instance.LoadById(ObjectId);
                inspectionObject = InspectionObjectManager.Instance.GetByOid(ObjectId);

                if (inspectionObject == null)
                {
                    DependencyService.Get<IMessageHelper>().DisplayAlert(LabelError,
                        string.IsNullOrWhiteSpace(samResponse.Message) ? LabelLoadingError : samResponse.Message, LabelOk);
                    return false;
                }
            }

            // Needed by Upload and by the attachment load below.
            ObjectObjectId = inspectionObject.ObjectId;
            IdHeader = inspectionObject.LabelId;
            Description = inspectionObject.Desc;
            Comment = inspectionObject.Comment;
            Place = inspectionObject.Place;
            SerialNumber = inspectionObject.SerienNr;
            InventoryNumber = inspectionObject.InventarNr;

            await AttachmentManager.Instance.Load(ObjectObjectId, ObjectId, AttachmentManager.InspectionObjectRelationType, true);

            return true;
        }

        /// <summary>
        /// On a successful server call, the count is the TotalCount of the first stored paged
        /// record. Otherwise it counts distinct ids of stored inspections whose InventoryId equals
        /// ObjectId parsed as a number. A non-numeric ObjectId leaves 0, which matches inspections
        /// with InventoryId 0.
        /// </summary>
        public async Task<int> GetInspectionCount()
        {
            var samResponse = await InspectionManager.Instance.LoadByObjectPaged(ObjectId, 0, 0, false);
            if (samResponse.Success)
            {
                var pagedInspections = DBManager.GetInstance().All<RInspectionsPaged>().FirstOrDefault();
                if (pagedInspections != null)
                {
                    return pagedInspections.TotalCount;
                }
            }

            int.TryParse(ObjectId, out var inventoryId);
            return DBManager.GetInstance().All<RInspectionDetails>().ToList()
                .Where(i => i.InventoryId == inventoryId)
                .Select(i => i.Id)
                .Distinct()
                .Count();
        }

        /// <summary>
        /// Uses the same pattern as GetInspectionCount: the server's TotalCount when available,
        /// otherwise a count of distinct stored log ids for this inventory id.
        /// </summary>
        public async Task<int> GetMaintenanceLogCount()
        {
            int.TryParse(ObjectId, out var inventoryId);

            var samResponse = await InspectionMaintenanceLogManager.Instance.GetCount(inventoryId, 0, 0);
            if (samResponse.Success)
            {
                var count = DBManager.GetInstance().All<RInspectionMaintenanceLogsCount>().FirstOrDefault();
                if (count != null)
                {
                    return count.TotalCount;
                }
            }

            return DBManager.GetInstance().All<RInspectionMaintenanceLogDetails>().ToList()
                .Where(l => l.InventoryId == inventoryId)
                .Select(l => l.Id)
                .Distinct()
                .Count();
        }

        #endregion

        #region photo

        /// <summary>
        /// The cases are checked in order. A queued image wins. No image hash means no photo. A
        /// cached file for the current hash is shown. Otherwise an older file is shown, a newer
        /// photo is flagged and its size and extension are fetched. IsPhotoBusy is reset in the
        /// finally block even when a call throws.
        /// </summary>
        public async Task CheckForPhoto()
        {
            IsPhotoBusy = true;

            try
            {
                var manager = InspectionObjectManager.Instance;
                var imageHash = manager.GetByOid(ObjectId)?.ImageHash;
                var queuedImage = manager.GetQueuedImage(ObjectId);
                var currentImagePath = manager.GetImageFilePath(ObjectId, imageHash);

                if (queuedImage != null)
                {
                    ShowPhoto(queuedImage.Path);
                    IsNewPhotoAvailable = false;
                }
                else if (string.IsNullOrWhiteSpace(imageHash))
                {
                    ShowPhoto(null);
                    IsNewPhotoAvailable = false;
                }
                else if (currentImagePath != null)
                {
                    ShowPhoto(currentImagePath);
                    IsNewPhotoAvailable = false;
                }
                else
                {
                    // An older photo of the object stays visible until the new one is downloaded.
                    ShowPhoto(manager.GetImageFilePath(ObjectId));
                    IsNewPhotoAvailable = true;

                    var attributes = await manager.LoadImageAttributes(ObjectId);
                    // ImageSize becomes 0 when no attributes are returned.
                    ImageSize = attributes?.FileSize ?? 0;
                    _imageExtension = attributes?.Extension;
                }
            }
            finally
            {
                IsPhotoBusy = false;
            }
        }

        /// <summary>
        /// Uses the current hash and the extension CheckForPhoto stored. A failure shows a toast,
        /// with the generic error when the message is blank.
        /// </summary>
        public async Task DownloadImage()
        {
            var imageHash = InspectionObjectManager.Instance.GetByOid(ObjectId)?.ImageHash;
            var samResponse = await InspectionObjectManager.Instance.DownloadImage(ObjectId, imageHash, _imageExtension);

            if (samResponse.Success)
            {
                ShowPhoto(samResponse.FilePath);
                IsNewPhotoAvailable = false;
            }
            else
            {
                DependencyService.Get<IMessageHelper>().DisplayToast(
                    string.IsNullOrWhiteSpace(samResponse.Message) ? LabelError : samResponse.Message, true);
            }
        }

        /// <summary>
        /// Returns null on a plain success and the error message on failure. It returns
        /// LabelAddedToQueue when the manager reports that exact text, meaning the image was
        /// queued. CheckForPhoto runs again so the queued image is displayed.
        /// </summary>
        public async Task<string> UploadImage(string filePath)
        {
            var samResponse = await InspectionObjectManager.Instance.UploadImage(ObjectId, filePath);

            if (!samResponse.Success)
            {
                return string.IsNullOrWhiteSpace(samResponse.Message) ? LabelUploadError : samResponse.Message;
            }

            await CheckForPhoto();

            return samResponse.Message == LabelAddedToQueue ? LabelAddedToQueue : null;
        }

        /// <summary>
        /// A null or blank path clears the image and centres the layout; otherwise the file is
        /// shown filling the space.
        /// </summary>
        private void ShowPhoto(string filePath)
        {
            var hasPhoto = !string.IsNullOrWhiteSpace(filePath);
            ImagePath = hasPhoto ? filePath : null;
            WasPhotoDownloaded = hasPhoto;
            PhotoImageSource = hasPhoto ? ImageSource.FromFile(filePath) : null;
            PhotoLayoutOptions = hasPhoto ? LayoutOptions.FillAndExpand : LayoutOptions.Center;
        }

        #endregion

        #region uploading

        /// <summary>
        /// Only comment, serial number and inventory number are copied into the stored record
        /// before it is uploaded.
        /// </summary>
        public async Task<SamResponse> Upload()
        {
            var realm = DBManager.GetInstance();
            var inspectionObject = realm.Find<RInspectionObject>(ObjectObjectId);
            if (inspectionObject == null)
            {
                return new SamResponse { Success = false, Message = LabelLoadingError };
            }

            realm.Write(() =>
            {
                inspectionObject.Comment = Comment;
                inspectionObject.SerienNr = SerialNumber;
                inspectionObject.InventarNr = InventoryNumber;
            });

            return await InspectionObjectManager.Instance.Upload(ObjectObjectId);
        }

        #endregion

        #region properties

        /// <summary>
        /// Id given to the constructor. Its numeric form is used as the inventory id in both
        /// counts.
        /// </summary>
        public string ObjectId { get; }

        public string ObjectObjectId { get; private set; }

        public ICommand OnRefreshPage { get; }

        /// <summary>
        /// Null when no photo is shown.
        /// </summary>
        public string ImagePath { get; private set; }

        public long ImageSize { get; private set; }

        /// <summary>
        /// True only when CheckForPhoto found an image hash without a matching cached file.
        /// </summary>
        public bool IsNewPhotoAvailable { get; private set; }

        /// <summary>
        /// True whenever any photo path is shown, including an older file.
        /// </summary>
        public bool WasPhotoDownloaded { get; private set; }

        public bool IsPhotoBusy
        {
            get => _isPhotoBusy;
            set
            {
                _isPhotoBusy = value;
                RaisePropertyChanged(nameof(IsPhotoBusy));
            }
        }

        public ImageSource PhotoImageSource
        {
            get => _photoImageSource;
            set
            {
                _photoImageSource = value;
                RaisePropertyChanged(nameof(PhotoImageSource));
            }
        }

        public LayoutOptions PhotoLayoutOptions
        {
            get => _photoLayoutOptions;
            set
            {
                _photoLayoutOptions = value;
                RaisePropertyChanged(nameof(PhotoLayoutOptions));
            }
        }

        public string IdHeader
        {
            get => _idHeader;
            set
            {
                _idHeader = value;
                RaisePropertyChanged(nameof(IdHeader));
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                RaisePropertyChanged(nameof(Description));
            }
        }

        public string Comment
        {
            get => _comment;
            set
            {
                _comment = value;
                RaisePropertyChanged(nameof(Comment));
            }
        }

        public string Place
        {
            get => _place;
            set
            {
                _place = value;
                RaisePropertyChanged(nameof(Place));
            }
        }

        public string SerialNumber
        {
            get => _serialNumber;
            set
            {
                _serialNumber = value;
                RaisePropertyChanged(nameof(SerialNumber));
            }
        }

        public string InventoryNumber
        {
            get => _inventoryNumber;
            set
            {
                _inventoryNumber = value;
                RaisePropertyChanged(nameof(InventoryNumber));
            }
        }

        #endregion

        #region labels

        public string LabelImage => Localize.GetString("common_label_image");
        public string LabelObjectDetails => Localize.GetString("common_label_inspection_object");
        public string LabelDescription => Localize.GetString("common_label_description");
        public string LabelComment => Localize.GetString("common_label_comment");
        public string LabelPlace => Localize.GetString("common_label_place");
        /// <summary>
        /// Serial and inventory number labels come from LabelManager rather than from localization.
        /// </summary>
        public string LabelSerialNumber => LabelManager.Instance.GetLabel<RInspectionLabels>(nameof(RInspectionLabels.ilbMainInventorySerial));
        public string LabelInventoryNumber => LabelManager.Instance.GetLabel<RInspectionLabels>(nameof(RInspectionLabels.ilbMainInventoryInvNumber));
        public string LabelSelect => Localize.GetString("Select");
        public string LabelChangeImage => Localize.GetString("inspection_object_details_change_image");
        public string LabelDownloadImage => Localize.GetString("common_label_download");
        public string LabelOpenImage => Localize.GetString("attachments_overview_page_action_sheet_open_file");
        public string LabelDownloadingPhoto => Localize.GetString("common_message_loading_data");
        public string LabelTotalFileSize => Localize.GetString("attachments_total_file_size_message");
        public string LabelAskForDownload => Localize.GetString("attachments_ask_for_download_message");
        public string LabelAddedToQueue => Localize.GetString("added_to_queue");
        public string LabelUploadSuccess => Localize.GetString("common_message_upload_success");
        public string LabelUploadError => Localize.GetString("common_message_upload_error");
        public string LabelLoadingError => Localize.GetString("common_label_error_while_loading_data");
        public string LabelPleaseWait => Localize.GetString("common_message_please_wait");
        public string LabelWarning => Localize.GetString("common_label_warning");
        public string LabelInfo => Localize.GetString("common_label_info");
        public string LabelError => Localize.GetString("Error");
        public string LabelOk => Localize.GetString("Ok");
        public string LabelCancel => Localize.GetString("Cancel");
        public string LabelYes => Localize.GetString("Yes");
        public string LabelNo => Localize.GetString("No");

        #endregion
    }
}
