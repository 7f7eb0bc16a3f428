/*
 * Opens a risk-assessment directive for a node, either as a link or as a local file that is
 * downloaded on demand. DownloadAndShow chooses the path: a link goes straight to ShowDirective, a
 * cached file whose directive has no MD5 is deleted first, an existing file is shown, and
 * otherwise ShowDirectivePrompt asks the user before HandleDownload fetches it. HandleDownload
 * shows an overlay on the main thread, runs Download on a background task, and then shows the file
 * or an error alert. GetDirectivePath supplies one path for the download target, the existence
 * check and the display, so these stay in agreement.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using LocalizationPortableLib;
using Realms;
using quaveTix.Core;
using quaveTix.Manager.Api.Request;
using quaveTix.Models.RiskAssessment;
using quaveTix.UI.Helper;
using quaveTix.UI.Views.CustomViews;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace quaveTix.Manager.data.RiskAssessment
{
  public class RiskAssessmentDirectiveManager : RealmDataManager
  {
    public const string API_IDENTIFIER = "RiskAssessment_Directive";
    public const string FILE_PREFIX = "ra_d_";
    public static readonly string REQUEST_GET_CONTENT = "getContent";
    /// <summary>
    /// Volatile so that the unlocked null check in Instance sees a fully constructed object once
    /// another thread has published it.
    /// </summary>
    private static volatile RiskAssessmentDirectiveManager instance;
    private static object syncRoot = new object();

    private RiskAssessmentDirectiveManager()
    {
    }

    /// <summary>
    /// Double-checked locking: the outer check skips the lock once the manager exists, and the
    /// inner check stops two threads that both saw null from each creating a manager.
    /// </summary>
    public static RiskAssessmentDirectiveManager Instance
    {
      get
      {
        if (instance != null)
          return instance;
        lock (syncRoot)
        {
          if (instance == null)
            instance = new RiskAssessmentDirectiveManager();
        }

        return instance;
      }
    }

    /// <summary>
    /// Returns false when downloading is not permitted or the request throws, with the exception
    /// message logged; otherwise it returns the file response's Success flag. The ids are sent as
    /// text built by concatenation with an empty string.
    /// </summary>
    private async Task<bool> Download(int ghrId, int typeId, int areaId, string area, string dataType, string filePath)
    {
      bool success = false;
      if (await IsDownloadPermitted())
      {
        try
        {
          List<KeyValuePair<string, string>> requestParams = new List<KeyValuePair<string, string>>
          {
            new KeyValuePair<string, string>("action", REQUEST_GET_CONTENT),
            new KeyValuePair<string, string>("ghrId", ghrId + ""),
            new KeyValuePair<string, string>("typeId", typeId + ""),
            new KeyValuePair<string, string>("areaId", areaId + ""),
            new KeyValuePair<string, string>("area", area),
            new KeyValuePair<string, string>("dataType", dataType)
          };
          var response = await RequestFactory.Create(RequestType.File)
            .HandleFileDownload(API_IDENTIFIER, filePath, requestParams);
          success = response.Success;
        }
        catch (Exception ex)
        {
          Logger.WriteLine(ex.Message);
        }
      }

      return success;
    }

    /// <summary>
    /// Builds the cache path through AttachmentManager from a hash: the directive's contentMD5 when
    /// present, otherwise AssessmentId + "_" + PtaEffectiveHashCode (for example 12 and 345 give
    /// "12_345"). Dots are trimmed from both ends of the extension, so ".pdf" becomes "pdf".
    /// </summary>
    public string GetDirectivePath(RRiskAssessmentNode node)
    {
      RAttachment att = new RAttachment();
      att.Hash = string.IsNullOrWhiteSpace(node.directive.contentMD5)
        ? node.AssessmentId + "_" + node.directive.PtaEffectiveHashCode
        : node.directive.contentMD5;
      att.ExtensionUnsafe = node.directive.fileExtension.Trim('.');
      return AttachmentManager.Instance.GetAttachmentFilePath(att);
    }

    private bool IsDirectiveAvailable(RRiskAssessmentNode node)
    {
      var filePath = GetDirectivePath(node);
      return File.Exists(filePath);
    }

    public void DownloadAndShow(RRiskAssessmentNode node, Page page, Layout<View> gridOverlay,
      int rowSpan = 1)
    {
      // A missing node or directive returns silently, with no prompt and no alert.
      if (node?.directive == null)
        return;
      if (node.directive.isLink)
      {
        ShowDirective(node, page);
        return;
      }

      // A file cached under the fallback hash is deleted so that the check below finds nothing and
      // the user is prompted to download it again. If the delete fails, the error is only logged
      // and the old file is shown.
      if (string.IsNullOrWhiteSpace(node.directive.contentMD5) && IsDirectiveAvailable(node))
      {
        try
        {
          File.Delete(GetDirectivePath(node));
        }
        catch (Exception ex)
        {
          Logger.WriteLine(ex.Message);
        }
      }

      if (Instance.IsDirectiveAvailable(node))
      {
        ShowDirective(node, page);
      }
      else
      {
        ShowDirectivePrompt(node, page, gridOverlay, rowSpan);
      }
    }

    /// <summary>
    /// Wraps workplace file info in a temporary node so the node overload can be reused. The node
    /// id is set to the ghrId as text because HandleDownload parses node.id back into the ghrId it
    /// sends.
    /// </summary>
    public void DownloadAndShow(RRiskAssessmentWorkplaceFileInfo fileInfo, Page page, Layout<View> gridOverlay,
      int rowSpan = 1)
    {
      RRiskAssessmentNode node = new RRiskAssessmentNode
      {
        id = fileInfo.ghrId + "",
        rftId = fileInfo.typeId,
        directive = new RRiskAssessmentDirective
        {
          ghrId = fileInfo.ghrId,
          typeId = fileInfo.typeId,
          areaId = fileInfo.areaId,
          area = fileInfo.area,
          dataType = fileInfo.dataType,
          contentMD5 = fileInfo.contentMD5,
          fileExtension = fileInfo.fileExtension,
          isLink = fileInfo.isLink,
          title = fileInfo.title,
          fileSize = fileInfo.fileSize,
          ptaEffective = fileInfo.ptaEffective
        }
      };
      DownloadAndShow(node, page, gridOverlay, rowSpan);
    }

    private void ShowDirectivePrompt(RRiskAssessmentNode node, Page page, Layout<View> gridOverlay, int rowSpan)
    {
      // A file size of 0 skips the question and starts the download as if the user had confirmed.
      if (node.directive.fileSize == 0)
      {
        OnDirectivePromptClosed(node, page, gridOverlay, rowSpan, true);
        return;
      }

      // Size is shown in MB with two decimals: 5242880 bytes / 1024² gives "5.00".
      var msg = string.Format("{0} {1} MB. {2}", Localize.GetString("attachments_total_file_size_message"),
        (node.directive.fileSize / Math.Pow(1024, 2)).ToString("0.00"),
        Localize.GetString("attachments_ask_for_download_message"));
      Xamarin.Forms.DependencyService
        .Get<quaveTix.Core.IMessageHelper>(Xamarin.Forms.DependencyFetchTarget.GlobalInstance)
        .DisplayAlert(Localize.GetString("common_label_warning"), msg, Localize.GetString("Yes"),
          Localize.GetString("No"), (confirmed) => { OnDirectivePromptClosed(node, page, gridOverlay, rowSpan, confirmed); });
    }

    private void OnDirectivePromptClosed(RRiskAssessmentNode node, Page page, Layout<View> gridOverlay, int rowSpan,
      bool confirmed)
    {
      // Only a confirmed prompt starts the download; declining does nothing.
      if (confirmed)
      {
        HandleDownload(node, page, gridOverlay, rowSpan);
      }
    }

    private void HandleDownload(RRiskAssessmentNode node, Page page, Layout<View> gridOverlay, int rowSpan)
    {
      // Queued on the main thread because it adds to and removes from gridOverlay's children; the
      // task is not awaited, so the caller returns at once.
      MainThread.InvokeOnMainThreadAsync(async () =>
      {
        InfoOverlayView infoOverlayView = new InfoOverlayView();
        infoOverlayView.SetRowSpan(rowSpan);
        infoOverlayView.ViewModel.InfoText = Localize.GetString("risk_assessment_downloading_directive");
        infoOverlayView.ViewModel.DetailText = node.directive.title;
        gridOverlay.Children.Add(infoOverlayView);

        // add 100ms delay to give the overlay time to animate properly before the download starts
        await Task.Delay(100);

        bool success = false;
        var typeId = node.directive.typeId;
        var areaId = node.directive.areaId;
        var area = node.directive.area;
        var dataType = node.directive.dataType;
        var filePath = GetDirectivePath(node);
        // The ghrId is taken from node.id rather than directive.ghrId; an id that does not parse
        // leaves ghrId at 0.
        int.TryParse(node.id, out var ghrId);
        // The download runs on the thread pool, and the captured success flag is read only after
        // this await completes.
        await Task.Run(async () => { success = await Instance.Download(ghrId, typeId, areaId, area, dataType, filePath); });
        // The overlay is removed before either outcome is shown.
        gridOverlay.Children.Remove(infoOverlayView);

        if (success)
        {
          ShowDirective(node, page);
        }
        else
        {
          Xamarin.Forms.DependencyService
            .Get<quaveTix.Core.IMessageHelper>(Xamarin.Forms.DependencyFetchTarget.GlobalInstance).DisplayAlert(
              Localize.GetString("Error"), Localize.GetString("risk_assessment_directive_download_error"),
              Localize.GetString("Ok"), string.Empty);
        }
      });
    }

    private void ShowDirective(RRiskAssessmentNode node, Page page)
    {
      var path = node.directive.isLink ? null : Instance.GetDirectivePath(node);
      var mimeType = node.directive.isLink ? "link" : MimeTypeHelper.GetMimeType(node.directive.fileExtension);
      var linkType = !string.IsNullOrWhiteSpace(node.directive.linkType) ? node.directive.linkType : "https";
      var filePath = (mimeType == "link") ? linkType + "://" + node.directive.title : path;
      MainThread.InvokeOnMainThreadAsync(async () =>
      {
        await AttachmentManager.Instance.ShowAttachmentWithOpenInSelection(page, node.directive.title, filePath, mimeType);
      });
    }
  }
}
