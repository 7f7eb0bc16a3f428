/*
 * Shows one visitor of a gatekeeper location: the visitor is read by uId from the manager's stored
 * visitors, refreshed from the server on request, and its photo is shown from a file in the
 * attachment folder, downloaded, or replaced by an icon. The constructor reads the stored visitor
 * and shows the placeholder icon. LoadAttendeeDetails refreshes Attendee, and DownloadPhoto reads
 * Attendee's checksum and size, so calling it afterwards uses the refreshed values.
 * ShowDownloadPhotoPrompt wraps DownloadPhoto in a yes/no alert and a loading overlay, then reads
 * WasPhotoDownloaded to report a failure.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Manager.Api.Response;
using quaveTix.Manager.data;
using quaveTix.Manager.data.Gatekeeper;
using quaveTix.Models.Gatekeeper;
using quaveTix.Models.Labels;
using quaveTix.UI.Helper;
using quaveTix.UI.Views.CustomViews;
using Xamarin.Forms;

namespace quaveTix.UI.ViewModel.Gatekeeper
{
    /// <summary>
    /// Details, photo and training states of one visitor at a gatekeeper location.
    /// </summary>
    public class GatekeeperAttendeeDetailsViewModel : BaseViewModel
    {
        /// <summary>
        /// Icon file names passed to ImageSource.FromFile: the user icon stands for "no photo", the
        /// download icon for "a photo exists but is not on the device".
        /// </summary>
        private const string PHOTO_PLACEHOLDER_ICON = "user";
        private const string PHOTO_DOWNLOAD_ICON = "ic_file_download_black";
        /// <summary>
        /// 1024 × 1024, used to turn imageSize in bytes into megabytes; 2621440 bytes become "2.50"
        /// MB in the prompt.
        /// </summary>
        private const double BYTES_PER_MEGABYTE = 1048576.0;

        /// <summary>
        /// Matched against uId of the stored visitors in FindAttendee.
        /// </summary>
        private readonly int _attendeeId;
        /// <summary>
        /// The location's oId, used to find the location's oType; it is sent alongside the
        /// visitor's own oId, which can differ.
        /// </summary>
        private readonly int _locationId;

        private RGatekeeperAttendee _attendee;
        private ImageSource _photoImageSource;
        private LayoutOptions _photoLayoutOptions;
        private bool _areTopicStatusesAvailable;

        /// <param name="attendeeId">The visitor's uId.</param>
        /// <param name="oId">The oId of the location the visitor was listed at.</param>
        public GatekeeperAttendeeDetailsViewModel(int attendeeId, int oId)
        {
            // Both ids are stored before FindAttendee runs, because the lookup reads _attendeeId.
            _attendeeId = attendeeId;
            _locationId = oId;
            Attendee = FindAttendee();
            // When the visitor is not stored, or has no trainings list, the null-conditional chain
            // yields null and "== true" turns it into false.
            AreTopicStatusesAvailable = Attendee?.neededTrainings?.Any() == true;
            // The image gets a source immediately, before any DownloadPhoto call.
            ShowPhotoPlaceholder(PHOTO_PLACEHOLDER_ICON);
        }

        /// <summary>
        /// Downloads the visitor's details; the manager merges them into the listed visitor.
        /// </summary>
        public async Task LoadAttendeeDetails()
        {
            // Re-reads the stored visitor; when it is no longer in the list, no request is made,
            // but the properties below are still refreshed.
            var attendee = FindAttendee();
            if (attendee != null)
            {
                // If the location is not among the organisations, an empty type string is sent
                // instead of oType.
                var location = GatekeeperManager.Instance.GetOrganisations().FirstOrDefault(o => o.oId == _locationId);
                var response = await GatekeeperManager.Instance.LoadAttendeeDetails(_attendeeId,
                                                                                     attendee.oId,
                                                                                     _locationId,
                                                                                     location?.oType ?? string.Empty,
                                                                                     attendee.dId,
                                                                                     attendee.hId);
                // A failed request only shows a toast; the code continues and re-reads the stored
                // visitor either way.
                if (!response.Success)
                {
                    DependencyService.Get<IMessageHelper>().DisplayToast(string.IsNullOrWhiteSpace(response.Message)
                        ? Localize.GetString("common_label_error_while_loading_data")
                        : response.Message);
                }
            }

            // The details are written into the same stored object, so the property is raised again
            // for the bindings to read the new values.
            _attendee = FindAttendee();
            RaisePropertyChanged(nameof(Attendee));
            // Recomputed because the details may bring a trainings list the listed visitor did not
            // have.
            AreTopicStatusesAvailable = Attendee?.neededTrainings?.Any() == true;
        }

        /// <summary>
        /// Shows the stored photo, or downloads it when the visitor has one that is not on the
        /// device yet. When the download is not possible, IsNewPhotoAvailable stays set so a tap
        /// can offer it again.
        /// </summary>
        public async Task DownloadPhoto()
        {
            // Both flags are cleared first, so a result from an earlier call is never read as the
            // result of this one.
            IsNewPhotoAvailable = false;
            WasPhotoDownloaded = false;

            // A visitor counts as having no photo only when both the checksum is blank and the
            // size is zero or less; a checksum with size 0 still goes on to the file check.
            if (Attendee == null || (string.IsNullOrWhiteSpace(Attendee.imageMD5) && Attendee.imageSize <= 0))
            {
                PhotoPath = null;
                ShowPhotoPlaceholder(PHOTO_PLACEHOLDER_ICON);
                return;
            }

            // The path is built from uId, checksum and extension, so the same photo always maps to
            // the same file.
            PhotoPath = GetPhotoPath(Attendee);
            // A file already on the device is shown without any request.
            if (!File.Exists(PhotoPath))
            {
                SamResponse response = null;
                // The manager calls back before its task ends and not at all when downloads are
                // not permitted, so a null response means nothing was requested.
                await GatekeeperManager.Instance.DownloadPhoto(_attendeeId, PhotoPath, result => response = result);

                // Three cases count as failure: no callback at all, a response without success, or
                // a successful response that left no file at the path.
                if (response == null || !response.Success || !File.Exists(PhotoPath))
                {
                    Logger.WriteLine($"Gatekeeper photo of {_attendeeId} not downloaded: {response?.Message}");
                    IsNewPhotoAvailable = true;
                    // Unlike the user icon, the download icon tells the user there is a photo to
                    // fetch.
                    ShowPhotoPlaceholder(PHOTO_DOWNLOAD_ICON);
                    return;
                }
            }

            // Set both when the file already existed and when it was just downloaded.
            WasPhotoDownloaded = true;
            // The real photo fills the available space, while icons stay centered at their own
            // size.
            PhotoLayoutOptions = LayoutOptions.FillAndExpand;
            PhotoImageSource = ImageSource.FromFile(PhotoPath);
        }

        /// <summary>
        /// Asks whether to download the photo (with its size) and downloads it under a loading
        /// overlay added to the given layout.
        /// </summary>
        public async Task ShowDownloadPhotoPrompt(Layout<View> gridOverlay)
        {
            if (Attendee == null)
            {
                return;
            }

            // With a known size the message starts with the total, e.g. 524288 bytes give "0.50
            // MB."; with no size only the question is shown.
            var message = Attendee.imageSize > 0
                ? $"{Localize.GetString("attachments_total_file_size_message")} {(Attendee.imageSize / BYTES_PER_MEGABYTE).ToString("0.00")} MB. {Localize.GetString("attachments_ask_for_download_message")}"
                : Localize.GetString("attachments_ask_for_download_message");

            // Turns the callback-based alert into something awaitable; TrySetResult ignores a
            // second callback instead of throwing.
            var confirmation = new TaskCompletionSource<bool>();
            DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("common_label_download"),
                                                                 message,
                                                                 Localize.GetString("Yes"),
                                                                 Localize.GetString("No"),
                                                                 confirmed => confirmation.TrySetResult(confirmed));
            // Answering No leaves photo, flags and overlay untouched.
            if (!await confirmation.Task)
            {
                return;
            }

            var downloadOverlay = new InfoOverlayView();
            downloadOverlay.ViewModel.InfoText = Localize.GetString("common_message_loading_data");
            downloadOverlay.ViewModel.DetailText = Attendee.FormattedFullName;
            // The overlay is added to the caller's layout, so it covers whatever that layout
            // shows.
            gridOverlay.Children.Add(downloadOverlay);
            // Yields for 100 ms before the download starts, giving the overlay a chance to appear
            // first.
            await Task.Delay(100);

            await DownloadPhoto();

            // Removed after DownloadPhoto returns, whether the photo arrived or not.
            gridOverlay.Children.Remove(downloadOverlay);

            // WasPhotoDownloaded is also true when the file was already on the device, so no toast
            // shows then.
            if (!WasPhotoDownloaded)
            {
                DependencyService.Get<IMessageHelper>().DisplayToast(Localize.GetString("common_label_error_while_loading_data"));
            }
        }

        /// <summary>
        /// Searches the manager's stored visitors, the same list the overview's LoadAttendees
        /// fills; returns null when the uId is not there.
        /// </summary>
        private RGatekeeperAttendee FindAttendee()
        {
            return GatekeeperManager.Instance.GetAttendees().FirstOrDefault(a => a.uId == _attendeeId);
        }

        /// <summary>
        /// The photo's checksum is part of the file name, so a changed photo is downloaded again.
        /// </summary>
        private static string GetPhotoPath(RGatekeeperAttendee attendee)
        {
            // Reverse lookup: takes the key whose value equals the visitor's mime type; an unknown
            // or missing type gives no extension at all.
            var extension = MimeTypeHelper.Mappings.FirstOrDefault(m => m.Value == attendee.imageMimeType).Key ?? string.Empty;
            // For uId 42, checksum "ab12" and an extension of ".png", the file is
            // "gatekeeper_42_ab12.png" in the attachment folder.
            return Path.Combine(FilePathManager.GetAttachmentPath(), $"gatekeeper_{attendee.uId}_{attendee.imageMD5}{extension}");
        }

        private void ShowPhotoPlaceholder(string icon)
        {
            // Icons are centered at their own size rather than stretched like a photo.
            PhotoLayoutOptions = LayoutOptions.Center;
            PhotoImageSource = ImageSource.FromFile(icon);
        }

        public RGatekeeperAttendee Attendee
        {
            get => _attendee;
            private set
            {
                _attendee = value;
                RaisePropertyChanged();
            }
        }

        public bool AreTopicStatusesAvailable
        {
            get => _areTopicStatusesAvailable;
            private set
            {
                _areTopicStatusesAvailable = value;
                RaisePropertyChanged();
            }
        }

        public ImageSource PhotoImageSource
        {
            get => _photoImageSource;
            private set
            {
                _photoImageSource = value;
                RaisePropertyChanged();
            }
        }

        public LayoutOptions PhotoLayoutOptions
        {
            get => _photoLayoutOptions;
            private set
            {
                _photoLayoutOptions = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Set by DownloadPhoto; null when the visitor has no photo.
        /// </summary>
        public string PhotoPath { get; private set; }

        /// <summary>
        /// The visitor has a photo that is not on the device.
        /// </summary>
        public bool IsNewPhotoAvailable { get; private set; }

        /// <summary>
        /// Read by ShowDownloadPhotoPrompt after DownloadPhoto to decide whether to show the error
        /// toast.
        /// </summary>
        public bool WasPhotoDownloaded { get; private set; }

        public string LabelPersonalData => Localize.GetString("gatekeeper_personal_data");
        public string LabelPerson => Localize.GetString("gatekeeper_person");
        public string LabelName => Localize.GetString("safety_pass_pdf_header_name");
        public string LabelPhoneNumber => Localize.GetString("gatekeeper_phone_number");
        public string LabelArea => Localize.GetString("gatekeeper_area");
        public string LabelContactPerson => Localize.GetString("common_label_contact");
        public string LabelOrganisation => Localize.GetString("gatekeeper_organisation");
        public string LabelAddress => Localize.GetString("gatekeeper_address");
        public string LabelZipPlace => Localize.GetString("gatekeeper_zip_place");
        public string LabelIdentification => Localize.GetString("gatekeeper_identification");
        public string LabelIdentificationNumber => Localize.GetString("gatekeeper_identification_number");
        public string LabelLicensePlate => Localize.GetString("gatekeeper_license_plate");
        public string LabelCardNumber => Localize.GetString("gatekeeper_card_number");
        public string LabelTimeData => Localize.GetString("safety_pass_time_header_label");
        public string LabelExpires => Localize.GetString("instruction_overvie_page_valid_until");
        public string LabelDateCome => Localize.GetString("gatekeeper_date_come");
        public string LabelMiscellaneous => Localize.GetString("common_label_common");
        public string LabelComment => Localize.GetString("common_label_comment");
        /// <summary>
        /// These two captions are read by key from the gatekeeper labels through LabelManager
        /// rather than from Localize.
        /// </summary>
        public string LabelInfo1 => LabelManager.Instance.GetLabel<RGatekeeperLabels>("gkInfoField1");
        public string LabelInfo2 => LabelManager.Instance.GetLabel<RGatekeeperLabels>("gkInfoField2");
        public string LabelTopicStatus => Localize.GetString("gatekeeper_topic_status");
        public string LabelLastConducted => Localize.GetString("safety_pass_pdf_data_header_execution_data");
        public string LabelCertificateNumber => Localize.GetString("gatekeeper_certificate_number");
        public string LabelJobProfile => Localize.GetString("gatekeeper_job_profile");
    }
}
