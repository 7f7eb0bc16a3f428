/*
 * Static helpers for taking photos and handling image files, each resolving platform services
 * through the Xamarin.Forms DependencyService. TakePhoto first checks for a camera. It then asks
 * for camera permission through a callback and turns that callback into an awaitable result, which
 * is null if there is no camera or permission is refused. GetPictureFolderPath and GetImageSize
 * choose paths by runtime platform: Android uses paths as given, while iOS treats them as relative
 * to the Documents folder.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using quaveTix.Core;
using quaveTix.HelperModel;
using quaveTix.Interfaces;
using Xamarin.Forms;

namespace quaveTix.UI.Helper
{
    public class CameraHelper
    {
        public static async Task<FileInfoHolder> TakePhoto()
        {
            var cam = DependencyService.Get<ICamera>();

            if (!cam.CameraAvailable())
            {
                DependencyService.Get<IMessageHelper>().DisplayAlert("No camera", "No camera available", "Ok");
                return null;
            }


            // The permission helper reports back through a callback, so this source carries the
            // callback's outcome into the task awaited at the end; TakePhoto completes only once
            // the callback sets a result.
            var tcs = new TaskCompletionSource<FileInfoHolder>();

            await DependencyService.Get<IPermissionHelper>().RequestCameraPermission(async (granted, error) =>
            {
                if (!granted)
                {
                    if (!string.IsNullOrWhiteSpace(error))
                        DependencyService.Get<IMessageHelper>().DisplayToast(error, true);

                    tcs.SetResult(null);
                    return;
                }

                var file = await DependencyService.Get<ICamera>().TakePhoto();
                tcs.SetResult(file);
                return;
            });

            return await tcs.Task;
        }

        // return folder where pictures are located
        public static String GetPictureFolderPath()
        {
            var folderPath = string.Empty;

            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
            {
                folderPath =
                    FilePathManager.GetAttachmentPath();
            }
            else
            {
                folderPath = FilePathManager.GetiOSDocumentsPath();
            }

            return folderPath;
        }

        // returns the size of image or
        // zero size when no image was found
        public static Size GetImageSize(string path)
        {
            Size imageSize = new Size(0, 0);

            if (string.IsNullOrWhiteSpace(path))
            {
                return imageSize;
            }

            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
            {
                // The file check runs only on Android, where the path is already absolute; on iOS
                // the path stays relative until it is combined below.
                if (!File.Exists(path))
                {
                    return imageSize;
                }
            }

            if (path.Contains(".nomedia"))
            {
                return imageSize;
            }

            var fullPath = string.Empty;

            // For example, on iOS "a.jpg" becomes the Documents folder path joined with "a.jpg".
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
            {
                fullPath = Path.Combine(
                    FilePathManager.GetiOSDocumentsPath(), path);
            }
            else
            {
                fullPath = path;
            }

            imageSize = DependencyService.Get<IImageFileHelper>().GetFileSize(fullPath);

            return imageSize;
        }
    }
}
