/*
 * A lazily created singleton that measures and clears the app's cached files. GetCacheSize adds up
 * the sizes of temporary attachments, stored attachments and inspection-object images, and reports
 * the total in megabytes. ClearCache asks for confirmation, shows a wait overlay, deletes those
 * same three groups and finishes once the user has answered.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Manager;
using Xamarin.Forms;

namespace quaveTix.Manager.data
{
    public class FileCacheManager
    {
        private static volatile FileCacheManager instance;
        private static object syncRoot = new object();

        private FileCacheManager()
        {
        }

        public static FileCacheManager Instance
        {
            get
            {
                if (instance == null)
                {
                    // The null check is repeated inside the lock so that racing threads create
                    // only one instance.
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new FileCacheManager();
                    }
                }

                return instance;
            }
        }

        public double GetCacheSize()
        {
            var attachmentFiles = new List<string>();

            long size = 0;

            attachmentFiles.AddRange(AttachmentManager.Instance.GetTempAttachmentFiles());
            attachmentFiles.AddRange(AttachmentManager.Instance.GetAttachmentFiles());
            attachmentFiles.AddRange(FilePathManager.GetInspectionObjectImageFiles());

            foreach (var filePath in attachmentFiles)
            {
                if (Path.GetFileName(filePath).StartsWith("sam.realm")) //never count realm as cache
                    continue;

                // A listed path that no longer exists makes FileInfo.Length throw, and the
                // exception leaves the method.
                var fileInfo = new FileInfo(filePath);
                size += fileInfo.Length;
            }

            // Dividing by 1024.0 turns the long into a double. For example, 5,242,880 bytes gives
            // 5.0 MB.
            return size / 1024.0 / 1024;
        }

        public async Task ClearCache(Layout<View> parent)
        {
            // The completion source turns the alert callback into something awaitable, so
            // ClearCache completes only after the user has chosen.
            var tcs = new TaskCompletionSource<bool>();
            
            DependencyService.Get<IMessageHelper>().DisplayAlert(
                Localize.GetString("common_label_warning"),
                Localize.GetString("settings_clear_cache_warning"),
                Localize.GetString("Yes"),
                Localize.GetString("No"),
                async (selection) =>
                {
                    // Answering No skips deletion but still completes the task.
                    if (selection)
                    {
                        var infoOverlayView = new quaveTix.UI.Views.CustomViews.InfoOverlayView();
                        infoOverlayView.ViewModel.InfoText = Localize.GetString("common_message_please_wait");
                        parent?.Children.Add(infoOverlayView);

                        //add little bit wait time (UX-Enhancement)
                        await Task.Delay(100);
                        
                        AttachmentManager.Instance.RemoveTempAttachmentData();
                        AttachmentManager.Instance.RemoveAttachments();
                        FilePathManager.RemoveInspectionObjectImages();

                        parent?.Children.Remove(infoOverlayView);
                    }
                    
                    // The result is set after the deletion, so a caller awaiting ClearCache sees
                    // the cache already cleared.
                    tcs.SetResult(selection);
                });
            
            await tcs.Task;
        }
    }
}
