/*
 * Resolves per-platform folders for temporary files, attachments and inspection object images,
 * creating each folder on first use, and deletes or finds image files in the image folder. Android
 * keeps all of these under a tmp folder in the app data directory. iOS keeps tmp under Documents
 * but puts the images directly under Documents. Each path getter returns an empty string when its
 * folder cannot be created, and the file methods treat an empty or missing folder as nothing to
 * do.
 */
using System;
using System.IO;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace quaveTix.Core
{
    public static class FilePathManager
    {
        /// <summary>
        /// On platforms other than Android and iOS the base stays empty, so the folder is the
        /// relative path "tmp".
        /// </summary>
        private static string GetTmpPath()
        {
            var tmpPath = "";
            if (Device.RuntimePlatform == Device.Android)
            {
                tmpPath = FileSystem.AppDataDirectory;
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                tmpPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            }

            var tempFilesPath = Path.Combine(tmpPath, "tmp");

            if (!CheckDirectory(tempFilesPath))
            {
                return string.Empty;
            }

            return tempFilesPath;
        }

        public static string GetiOSDocumentsPath()
        {
            var documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            if (!CheckDirectory(documentsPath))
            {
                return string.Empty;
            }

            return documentsPath;
        }

        /// <summary>
        /// When GetTmpPath returns an empty string, Path.Combine yields the relative
        /// "attachments/". The result ends with a separator, so a file name can be appended by
        /// plain concatenation.
        /// </summary>
        public static string GetAttachmentPath()
        {
            var attachmentDir = Path.Combine(GetTmpPath(), "attachments/");

            if (!CheckDirectory(attachmentDir))
            {
                return string.Empty;
            }

            return attachmentDir;
        }

        public static string GetInspectionObjectImgPath()
        {
            // Every non-Android platform takes the Documents branch.
            string objectImgDir = Device.RuntimePlatform == Device.Android
                ? Path.Combine(GetTmpPath(), "inspObjectImg/")
                : Path.Combine(GetiOSDocumentsPath(), "inspObjectImg/");

            if (!CheckDirectory(objectImgDir))
            {
                return string.Empty;
            }

            return objectImgDir;
        }

        /// <summary>
        /// Creates the folder when it is missing and reports true. Any failure, including a null or
        /// empty path, gives false instead of an exception.
        /// </summary>
        private static bool CheckDirectory(string path)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Remove all inspection object files
        /// </summary>
        public static void RemoveInspectionObjectImages()
        {
            var inspectionObjectImgDir = GetInspectionObjectImgPath();

            if (string.IsNullOrWhiteSpace(inspectionObjectImgDir)
                || !Directory.Exists(inspectionObjectImgDir))
            {
                return;
            }

            // The catch sits outside the loop, so the first file that fails to delete stops the
            // run and the remaining files stay.
            try
            {
                string[] files = Directory.GetFiles(inspectionObjectImgDir);
                foreach (var file in files)
                {
                    // On iOS, files whose names start with the database file name DBManager uses
                    // are kept; all other files are deleted.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        if (!Path.GetFileName(file).StartsWith("sam.realm", StringComparison.Ordinal))
                        {
                            File.Delete(file);
                        }
                    }
                    else
                    {
                        File.Delete(file);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Return all inspection object image files 
        /// </summary>
        public static string[] GetInspectionObjectImageFiles()
        {
            // Returns full paths in file-system order, or an empty array when the folder is
            // unavailable. An exception from GetFiles is not caught here.
            var inspectionObjectImgDir = GetInspectionObjectImgPath();

            if (!string.IsNullOrWhiteSpace(inspectionObjectImgDir)
                && Directory.Exists(inspectionObjectImgDir))
            {
                return Directory.GetFiles(inspectionObjectImgDir);
            }

            return new string[0];
        }

        /// <summary>
        /// Remove all inspection object images whose path contains the search text
        /// </summary>
        /// <param name="oid"></param>
        /// <param name="filePathSearchText"></param>
        public static void RemoveInspectionObjectImages(string oid, string filePathSearchText)
        {
            var inspectionObjectImgDir = GetInspectionObjectImgPath();

            if (string.IsNullOrWhiteSpace(inspectionObjectImgDir)
                || !Directory.Exists(inspectionObjectImgDir))
            {
                return;
            }

            try
            {
                var files = Directory.GetFiles(inspectionObjectImgDir);
                foreach (var filePath in files)
                {
                    // Ordinal substring test on the full path, folder included. An empty search
                    // text matches every file and deletes them all; a null one throws at the first
                    // file, and the catch then leaves everything in place.
                    if (!filePath.Contains(filePathSearchText, StringComparison.Ordinal))
                    {
                        continue;
                    }

                    File.Delete(filePath);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the first path, in GetFiles order, that contains the search text, or null when
        /// nothing matches, the folder is unavailable or listing throws. With an empty search text,
        /// any file may be returned.
        /// </summary>
        public static string FindInspectionObjectImageFilePath(string oid, string filePathSearchText)
        {
            var inspectionObjectImgDir = GetInspectionObjectImgPath();
            if (!string.IsNullOrWhiteSpace(inspectionObjectImgDir)
                && Directory.Exists(inspectionObjectImgDir))
            {
                try
                {
                    var files = Directory.GetFiles(inspectionObjectImgDir);
                    foreach (var filePath in files)
                    {
                        if (!filePath.Contains(filePathSearchText, StringComparison.Ordinal))
                        {
                            continue;
                        }

                        return filePath;
                    }
                }
                catch (Exception)
                {
                }
            }

            return null;
        }
    }
}
