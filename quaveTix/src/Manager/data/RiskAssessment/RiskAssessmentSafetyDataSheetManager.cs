/*
 * Shows risk assessment safety data sheets, downloading a file first when it is not yet on disk.
 * DownloadAndShow is the entry point: links go straight to ShowSafetyDataSheet, files already at
 * their hash-based path open at once, and the rest pass through a size prompt into HandleDownload.
 * HandleDownload shows an overlay, runs Download on a background task and opens the file on
 * success. Whether a file exists at GetSafetyDataSheetPath is the cache state that Download and
 * the availability check share.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LocalizationPortableLib;
using quaveTix.Manager.Api.Request;
using quaveTix.Models.RiskAssessment;
using quaveTix.Core;
using quaveTix.UI.Views.CustomViews;
using Xamarin.Forms;
using quaveTix.UI.Helper;
using Xamarin.Essentials;
using System.IO;

namespace quaveTix.Manager.data.RiskAssessment
{
    /// <summary>
    /// Downloads safety data sheets to the attachment file path keyed by hash, asks before
    /// downloading non-empty files, and opens them or opens their link.
    /// </summary>
    public class RiskAssessmentSafetyDataSheetManager : RealmDataManager
    {
        /// <summary>
        /// Together with REQUEST_GET and an sdsId parameter, this identifies the content request
        /// sent for one sheet.
        /// </summary>
        private const string API_IDENTIFIER = "RiskAssessment_SafetyDataSheet";
        public const string FILE_PREFIX = "ra_sds";
        private const string REQUEST_GET = "getContent";

        /// <summary>
        /// Double-checked lock; volatile keeps other threads from seeing a half-built instance.
        /// </summary>
        private static volatile RiskAssessmentSafetyDataSheetManager _instance;
        private static readonly object SyncRoot = new object();

        private RiskAssessmentSafetyDataSheetManager() { }

        public static RiskAssessmentSafetyDataSheetManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new RiskAssessmentSafetyDataSheetManager();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Returns true at once when the file already exists, so each hash and extension pair is
        /// fetched only once. Any exception counts as failure.
        /// </summary>
        private async Task<bool> Download(int sdsId, string fileHash, string fileExtension)
        {
            // The check is by file existence alone, so a file that is present but incomplete still
            // counts as available.
            if (!IsSafetyDataSheetAvailable(fileHash, fileExtension))
            {
                bool success = false;
                // When a download is not permitted, success stays false, and HandleDownload then
                // shows the download error alert.
                if (await IsDownloadPermitted())
                {
                    try
                    {
                        // This is the same path IsSafetyDataSheetAvailable checks, so after a
                        // successful save the next call returns true without a request.
                        string savePath = GetSafetyDataSheetPath(fileHash, fileExtension);
                        List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>()
                        {
                            new KeyValuePair<string, string>("action", REQUEST_GET),
                            new KeyValuePair<string, string>("sdsId", sdsId.ToString())
                        };
                        var response = await RequestFactory.Create(RequestType.File)
                                                           .HandleFileDownload(
                                                                API_IDENTIFIER,
                                                                savePath,
                                                                parameters
                                                            );
                        // The response flag decides the result; an exception skips this line and
                        // leaves success false.
                        success = response.Success;
                    }
                    catch (Exception e)
                    {
                        Logger.WriteLine(e.Message);
                    }
                }
                return success;
            }
            // Reached without any network access when the file is already cached.
            return true;
        }

        /// <summary>
        /// Leading and trailing dots are trimmed so ".pdf" and "pdf" resolve to the same path.
        /// </summary>
        public string GetSafetyDataSheetPath(string fileHash, string fileExtension)
        {
            // The attachment object is built only to reuse AttachmentManager's path rule from hash
            // and extension.
            RAttachment attachment = new RAttachment {
                Hash = fileHash,
                ExtensionUnsafe = fileExtension.Trim('.')
            };
            return AttachmentManager.Instance.GetAttachmentFilePath(attachment);
        }

        private bool IsSafetyDataSheetAvailable(string fileHash, string fileExtension)
        {
            return File.Exists(GetSafetyDataSheetPath(fileHash, fileExtension));
        }

        public void DownloadAndShow(
            RRiskAssessmentSafetyDataSheet safetyDataSheet, 
            Page page, 
            Layout<View> gridOverlay, 
            Action onComplete = null,
            int rowSpan = 1
        )
        {
            // Links have no local file and are opened directly without any prompt.
            if (safetyDataSheet.type == "link")
            {
                ShowSafetyDataSheet(safetyDataSheet, page);
                return;
            }

            // Files with the same hash and extension share one cached copy, even across different
            // sheets.
            if (Instance.IsSafetyDataSheetAvailable(safetyDataSheet.hashFilename, safetyDataSheet.fileExtension))
            {
                ShowSafetyDataSheet(safetyDataSheet, page);
            }
            else
            {
                // A missing file always goes through the prompt step, which may skip the dialog
                // for size 0.
                ShowSafetyDataSheetPrompt(safetyDataSheet, page, gridOverlay, onComplete, rowSpan);
            }
        }

        /// <summary>
        /// Maps workplace file info onto a safety data sheet so both sources share one download and
        /// display path.
        /// </summary>
        public void DownloadAndShow(
            RRiskAssessmentWorkplaceFileInfo fileInfo, 
            Page page, 
            Layout<View> gridOverlay,
            Action onComplete = null,
            int rowSpan = 1
        )
        {
            // typeId becomes the id that Download sends as sdsId, and contentMD5 is the hash that
            // names the local file; a non-link maps to a null type, so it takes the file path.
            var safetyDataSheet = new RRiskAssessmentSafetyDataSheet {
                ghId = fileInfo.ghrId,
                id = fileInfo.typeId,
                hashFilename = fileInfo.contentMD5,
                fileExtension = fileInfo.fileExtension,
                fileSize = fileInfo.fileSize,
                filename = fileInfo.title,
                type = fileInfo.isLink ? "link" : null
            };
            DownloadAndShow(safetyDataSheet, page, gridOverlay, onComplete, rowSpan);
        }

        private void ShowSafetyDataSheetPrompt(
            RRiskAssessmentSafetyDataSheet safetyDataSheet, 
            Page page, 
            Layout<View> gridOverlay, 
            Action onComplete,
            int rowSpan
        )
        {
            // Size 0 skips the prompt and counts as confirmed, since there is no size to warn
            // about.
            if (safetyDataSheet.fileSize == 0)
            {
                // Passing true here sends the sheet straight on to HandleDownload.
                OnSafetyDataSheetPromptClosed(safetyDataSheet, page, gridOverlay, onComplete, rowSpan, true);
            }
            else
            {
                // 1048576 bytes per MB; for example 2621440 bytes shows as "2.50 MB".
                var downloadWarning = $"{Localize.GetString("attachments_total_file_size_message")} {(safetyDataSheet.fileSize / 1048576.0).ToString("0.00")} MB. {Localize.GetString("attachments_ask_for_download_message")}";
                // The callback receives the user's choice, so the download starts only after the
                // dialog closes.
                DependencyService.Get<IMessageHelper>(DependencyFetchTarget.GlobalInstance).DisplayAlert(
                    Localize.GetString("common_label_warning"),
                    downloadWarning,
                    Localize.GetString("Yes"),
                    Localize.GetString("No"),
                    confirmed => OnSafetyDataSheetPromptClosed(safetyDataSheet, page, gridOverlay, onComplete, rowSpan, confirmed),
                    false,
                    false,
                    null,
                    null,
                    null
                );
            }
        }

        private void OnSafetyDataSheetPromptClosed(
            RRiskAssessmentSafetyDataSheet safetyDataSheet, 
            Page page, 
            Layout<View> gridOverlay, 
            Action onComplete,
            int rowSpan,
            bool confirmed
        )
        {
            // Declining does nothing, and onComplete is not called.
            if (confirmed)
            {
                // Only a confirmed prompt leads to a download, an overlay and onComplete.
                HandleDownload(safetyDataSheet, page, gridOverlay, onComplete, rowSpan);
            }
        }

        private void HandleDownload(
            RRiskAssessmentSafetyDataSheet safetyDataSheet, 
            Page page, 
            Layout<View> gridOverlay,
            Action onComplete,
            int rowSpan
        )
        {
            // The overlay must be added and removed on the UI thread; the 100 ms delay lets it
            // render before the download starts.
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                InfoOverlayView downloadOverlay = new InfoOverlayView();
                // The row span lets the overlay cover as many grid rows as the caller's layout
                // needs.
                downloadOverlay.SetRowSpan(rowSpan);
                downloadOverlay.ViewModel.InfoText = Localize.GetString("risk_assessment_downloading_safety_data_sheet");
                downloadOverlay.ViewModel.DetailText = safetyDataSheet.filename;
                gridOverlay.Children.Add(downloadOverlay);
                await Task.Delay(100);
                
                bool success = false;

                // Values are copied into locals before Task.Run so the background task does not
                // read the Realm object across threads.
                var sdsId = safetyDataSheet.id;
                var contentMD5 = safetyDataSheet.hashFilename;
                var fileExtension = safetyDataSheet.fileExtension;
                // The download runs off the UI thread; after the await, control comes back to the
                // main-thread context, so the overlay can be removed safely below.
                await Task.Run(async () =>
                {
                    // success is written inside the task and read only after the await, so the
                    // later check sees the final value.
                    success = await Instance.Download(sdsId, contentMD5, fileExtension);
                });

                gridOverlay.Children.Remove(downloadOverlay);

                if (success)
                {
                    ShowSafetyDataSheet(safetyDataSheet, page);
                }
                else
                {
                    // The failure alert has a single button and no callback, so nothing else
                    // depends on how it is dismissed.
                    DependencyService.Get<IMessageHelper>(DependencyFetchTarget.GlobalInstance).DisplayAlert(
                        Localize.GetString("Error"),
                        Localize.GetString("risk_assessment_safety_data_sheet_download_error"),
                        Localize.GetString("Ok"),
                        string.Empty,
                        false,
                        null
                    );
                }
                // Runs after both success and failure, once the overlay is gone.
                onComplete?.Invoke();
            });
        }

        private void ShowSafetyDataSheet(RRiskAssessmentSafetyDataSheet safetyDataSheet, Page page)
        {
            // Links get no local path, because their target is built from the filename below.
            var path = safetyDataSheet.type == "link" ? null : Instance.GetSafetyDataSheetPath(safetyDataSheet.hashFilename, safetyDataSheet.fileExtension);
            var mimeType = safetyDataSheet.type == "link" ? "link" : MimeTypeHelper.GetMimeType(safetyDataSheet.fileExtension);
            var linkPrefix = string.IsNullOrWhiteSpace(safetyDataSheet.linkType) ? "https" : safetyDataSheet.linkType;
            var filePath = mimeType == "link" ? $"{linkPrefix}://{safetyDataSheet.filename}" : path;
            // This call is not awaited, so ShowSafetyDataSheet returns before the viewer or the
            // open-with selection appears.
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await AttachmentManager.Instance.ShowAttachmentWithOpenInSelection(
                    page,
                    safetyDataSheet.filename,
                    filePath,
                    mimeType
                );
            });
        }
    }
}
