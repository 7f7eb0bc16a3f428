/*
 * Downloads inspection objects into the local database and handles uploads of edited objects and
 * their photos. The list, single-object and search downloads go through DownloadObjects, which
 * merges new rows into stored rows with the same Oid and returns the downloaded Oids. Callers then
 * look those Oids up locally, and when offline or on failure they filter the stored objects
 * instead. An upload that is not permitted is queued: objects go straight to QueueManager, while
 * images are copied to the attachment folder and recorded as RInspectionObjectImage rows that
 * UploadQueuedImage sends later. Photo files are kept in the image folder as "oid_hash.ext", and
 * only the newest file of each object is kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using LocalizationPortableLib;
using Newtonsoft.Json;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using quaveTix.UI.Helper;
using quaveTix.UI.Models;
using Realms;

namespace quaveTix.Core
{
    /// <summary>
    /// Downloads the inspection objects, uploads an edited object and handles the object photos.
    /// </summary>
    public class InspectionObjectManager : RealmDataManager
    {
        #region API
        public const string API_IDENTIFIER = "Inspection_Object";
        private const string ACTION_GET_ALL = "getAll";
        private const string ACTION_GET = "get";
        private const string ACTION_SEARCH = "search";
        private const string ACTION_GET_IMAGE_ATTRIBUTES = "getImageAttributes";
        private const string ACTION_GET_IMAGE = "getImage";
        public const string ACTION_SAVE = "save";
        public const string ACTION_UPLOAD_IMAGE = "uploadImage";
        #endregion

        /// <summary>
        /// Place id that stands for the whole place tree; together with category 0 a download
        /// counts as the complete list, and stale objects are then removed.
        /// </summary>
        public const int ROOT_PLACE_ID = 1;

        private const string DEFAULT_IMAGE_EXTENSION = ".jpg";

        #region fields & ctor
        private static readonly object SyncRoot = new object();
        private static volatile InspectionObjectManager _instance;

        private InspectionObjectManager()
        {
        }

        public static InspectionObjectManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (_instance == null)
                            _instance = new InspectionObjectManager();
                    }
                }

                return _instance;
            }
        }
        #endregion

        #region api methods

        /// <summary>
        /// With loadRemote off, success only means that some rows of T are stored locally. Only
        /// RInspectionObject goes through the merge; other types are downloaded directly.
        /// </summary>
        public async Task<SamResponse> Load<T>(int placeId, int categoryId, bool loadRemote = true, bool initialDownload = false) where T : RealmObject
        {
            if (!loadRemote)
            {
                return new SamResponse { Success = DBManager.GetInstance().All<T>().Any(), Message = string.Empty };
            }

            var samResponse = GetNoConnectionResponse();

            if (await IsDownloadPermitted())
            {
                try
                {
                    var parameters = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("action", ACTION_GET_ALL),
                        new KeyValuePair<string, string>("placeId", placeId.ToString()),
                        new KeyValuePair<string, string>("categoryId", categoryId.ToString())
                    };

                    if (typeof(T) == typeof(RInspectionObject))
                    {
                        // Only an unfiltered request (root place, no category) lets
                        // MergeDownloadedObjects delete stored objects that the server no longer
                        // returns.
                        var isCompleteList = placeId == ROOT_PLACE_ID && categoryId == 0;
                        samResponse = await DownloadObjects(parameters, isCompleteList, initialDownload);
                    }
                    else
                    {
                        samResponse = await RequestFactory.Create(RequestType.Default)
                            .SetIsInitialDownload(initialDownload)
                            .Download<T>(API_IDENTIFIER, parameters);
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteLine(ex.Message);
                    // Replaces the response, so a failure never carries the SamIds of a partial
                    // result.
                    samResponse = new SamResponse { Success = false, Message = ex.Message };
                }
            }

            return samResponse;
        }

        public async Task<SamResponse> LoadById(string oid, bool loadRemote = true)
        {
            // When loadRemote is off or downloading is not permitted, success only says whether
            // the object is stored locally. The no-connection message is set only when a remote
            // load was asked for.
            if (loadRemote && await IsDownloadPermitted())
            {
                try
                {
                    var parameters = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("action", ACTION_GET),
                        new KeyValuePair<string, string>("oid", oid)
                    };

                    return await DownloadObjects(parameters, false, false);
                }
                catch (Exception ex)
                {
                    Logger.WriteLine(ex.Message);
                    return new SamResponse { Success = false, Message = ex.Message };
                }
            }

            return new SamResponse
            {
                Success = GetByOid(oid) != null,
                Message = loadRemote ? Localize.GetString("dl_manager_no_connection_to_network") : string.Empty
            };
        }

        /// <summary>
        /// Online, the result holds exactly the objects the server returned; offline or on failure,
        /// stored objects are filtered by place. A place of ROOT_PLACE_ID makes the download a
        /// complete list.
        /// </summary>
        public async Task<List<RInspectionObject>> GetInspectionObjectsByPlaceId(int placeId, bool loadRemote)
        {
            if (loadRemote)
            {
                var samResponse = await Load<RInspectionObject>(placeId, 0);
                if (samResponse.Success)
                {
                    return GetByOids(samResponse.SamIds);
                }
            }

            return FilterByPlace(GetAll(), placeId.ToString());
        }

        public async Task<List<RInspectionObject>> GetInspectionObjectsByCategoryId(int categoryId, bool loadRemote)
        {
            if (loadRemote)
            {
                var samResponse = await Load<RInspectionObject>(ROOT_PLACE_ID, categoryId);
                if (samResponse.Success)
                {
                    return GetByOids(samResponse.SamIds);
                }
            }

            // The offline fallback includes objects of all subcategories, since GetIdsRecursive
            // returns the category plus its descendants.
            var categoryIds = InspectionObjectCategoryManager.Instance.GetIdsRecursive(categoryId);
            return GetAll().Where(o => categoryIds.Contains(o.CategoryId)).ToList();
        }

        /// <summary>
        /// A failed or refused server search falls back to a local match on Desc, InventarNr or
        /// SerienNr.
        /// </summary>
        public async Task<List<RInspectionObject>> Find(string searchText)
        {
            if (await IsDownloadPermitted())
            {
                try
                {
                    var parameters = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("action", ACTION_SEARCH),
                        new KeyValuePair<string, string>("searchText", searchText)
                    };

                    var samResponse = await DownloadObjects(parameters, false, false);
                    if (samResponse.Success)
                    {
                        return GetByOids(samResponse.SamIds);
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteLine(ex.Message);
                }
            }

            return GetAll().Where(o => Contains(o.Desc, searchText)
                                       || Contains(o.InventarNr, searchText)
                                       || Contains(o.SerienNr, searchText)).ToList();
        }

        /// <summary>
        /// Returns a failed response with an empty message when the object is not stored locally.
        /// </summary>
        public async Task<SamResponse> Upload(string objectId, bool isQueueRequest = false)
        {
            var samResponse = new SamResponse { Message = string.Empty, Success = false };
            var inspectionObject = DBManager.GetInstance().Find<RInspectionObject>(objectId);

            if (inspectionObject == null)
            {
                return samResponse;
            }

            try
            {
                // When the upload is not permitted, a normal call queues the object and reports
                // success. A call from the queue itself gets the failed default response and is
                // not queued again.
                if (await IsUploadPermitted(isQueueRequest))
                {
                    var parameters = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("action", ACTION_SAVE),
                        new KeyValuePair<string, string>("oid", inspectionObject.Oid),
                        new KeyValuePair<string, string>("data", JsonConvert.SerializeObject(inspectionObject))
                    };

                    samResponse = await RequestFactory.Create(RequestType.Default)
                        .SetShouldRemoveDataBeforeWrite(false)
                        .Upload<InspectionObjectUploadResponse>(API_IDENTIFIER, parameters);
                }
                else if (!isQueueRequest)
                {
                    QueueManager.AddItem(inspectionObject, ACTION_SAVE, API_IDENTIFIER);
                    samResponse.Message = Localize.GetString("added_to_queue");
                    samResponse.Success = true;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLine(ex.Message);
                samResponse.Success = false;
                samResponse.Message = ex.Message;
            }

            return samResponse;
        }

        public async Task<RInspectionObjectImageAttributes> LoadImageAttributes(string oid)
        {
            if (await IsDownloadPermitted())
            {
                try
                {
                    var realm = DBManager.GetInstance();
                    // Stored attributes for this object are removed before the download. If the
                    // download then fails, the method returns null instead of the old attributes.
                    var storedAttributes = realm.All<RInspectionObjectImageAttributes>()
                        .Where(a => a.InspectionObjectId == oid)
                        .ToList();
                    realm.Write(() =>
                    {
                        foreach (var attributes in storedAttributes)
                        {
                            realm.Remove(attributes);
                        }
                    });

                    var parameters = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("action", ACTION_GET_IMAGE_ATTRIBUTES),
                        new KeyValuePair<string, string>("oid", oid)
                    };

                    await RequestFactory.Create(RequestType.Default)
                        .SetShouldRemoveDataBeforeWrite(false)
                        .Download<RInspectionObjectImageAttributes>(API_IDENTIFIER, parameters);
                }
                catch (Exception ex)
                {
                    Logger.WriteLine(ex.Message);
                }
            }

            // Returns the first stored attributes for the object, or null. Offline, the stored
            // ones are returned untouched.
            return DBManager.GetInstance().All<RInspectionObjectImageAttributes>()
                .FirstOrDefault(a => a.InspectionObjectId == oid);
        }

        public async Task<SamResponse> DownloadImage(string oid, string imageHash, string extension)
        {
            if (!await IsDownloadPermitted())
            {
                return GetNoConnectionResponse();
            }

            var directory = FilePathManager.GetInspectionObjectImgPath();
            if (string.IsNullOrWhiteSpace(directory))
            {
                return new SamResponse { Success = false, Message = Localize.GetString("Unknown_error") };
            }

            var samResponse = new SamResponse { Success = false, Message = string.Empty };
            try
            {
                // The file is named after the object and image hash, for example "42_ab.jpg".
                var filePath = Path.Combine(directory, GetImageFileName(oid, imageHash, extension));
                var parameters = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("action", ACTION_GET_IMAGE),
                    new KeyValuePair<string, string>("oid", oid)
                };

                samResponse = await RequestFactory.Create(RequestType.File)
                    .HandleFileDownload(API_IDENTIFIER, filePath, parameters);

                if (samResponse.Success)
                {
                    // Once the new file is saved, every other "oid_" file of this object is
                    // deleted, so only the downloaded one is kept.
                    RemoveImageFiles(oid, samResponse.FilePath);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLine(ex.Message);
                samResponse.Success = false;
                samResponse.Message = ex.Message;
            }

            return samResponse;
        }

        public async Task<SamResponse> UploadImage(string oid, string filePath, bool isQueueRequest = false)
        {
            var samResponse = new SamResponse { Message = string.Empty, Success = false };

            // Checked first, so a missing file is reported before any permission check or
            // queueing.
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            {
                samResponse.Message = Localize.GetString("attachments_overview_page_file_not_found");
                return samResponse;
            }

            try
            {
                if (await IsUploadPermitted(isQueueRequest))
                {
                    var parameters = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("action", ACTION_UPLOAD_IMAGE),
                        new KeyValuePair<string, string>("oid", oid)
                    };

                    // The whole file is read into memory and gzip-compressed before it is sent.
                    samResponse = await RequestFactory.Create(RequestType.File)
                        .HandleFileUpload(API_IDENTIFIER, Compress(File.ReadAllBytes(filePath)), Path.GetFileName(filePath), parameters);

                    if (samResponse.Success)
                    {
                        // Reloads the object to get the ImageHash the server assigned, which
                        // KeepUploadedImage needs to name the local copy.
                        await LoadById(oid);
                        KeepUploadedImage(oid, filePath);
                    }
                }
                else if (!isQueueRequest)
                {
                    // Queued uploads use a copy of the file, so later changes to or deletion of
                    // the original do not affect the queued upload.
                    var image = new RInspectionObjectImage
                    {
                        Id = oid,
                        Path = CopyToQueueFolder(oid, filePath)
                    };

                    var realm = DBManager.GetInstance();
                    realm.Write(() => { realm.Add(image); });

                    QueueManager.AddItem(image, ACTION_UPLOAD_IMAGE, API_IDENTIFIER);
                    samResponse.Message = Localize.GetString("added_to_queue");
                    samResponse.Success = true;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLine(ex.Message);
                samResponse.Success = false;
                samResponse.Message = ex.Message;
            }

            return samResponse;
        }

        /// <summary>
        /// Calls UploadImage with isQueueRequest true by default, so a refused upload fails instead
        /// of being queued a second time.
        /// </summary>
        public async Task<SamResponse> UploadQueuedImage(string imageObjectId, bool isQueueRequest = true)
        {
            var realm = DBManager.GetInstance();
            var image = realm.Find<RInspectionObjectImage>(imageObjectId);
            if (image == null)
            {
                return new SamResponse { Success = false, Message = Localize.GetString("attachments_overview_page_file_not_found") };
            }

            // The path is read before the upload, because the row may be removed or invalidated
            // during it and its file must still be deleted.
            var path = image.Path;
            var samResponse = await UploadImage(image.Id, path, isQueueRequest);
            // IsValid confirms the row is still in the database before it is removed; the queued
            // file copy is then deleted.
            if (samResponse.Success && image.IsValid)
            {
                realm.Write(() => { realm.Remove(image); });
                DeleteFile(path);
            }

            return samResponse;
        }
        #endregion

        #region utilities

        public RInspectionObject GetByOid(string oid)
        {
            return DBManager.GetInstance().All<RInspectionObject>().FirstOrDefault(o => o.Oid == oid);
        }

        public List<RInspectionObject> FilterByPlace(List<RInspectionObject> inspectionObjects, string placeId)
        {
            // A null list becomes an empty list, and an empty place id returns the list
            // unfiltered.
            if (inspectionObjects == null || string.IsNullOrWhiteSpace(placeId))
            {
                return inspectionObjects ?? new List<RInspectionObject>();
            }

            var placeIds = PlaceManager.GetIdsRecursive(placeId);
            return inspectionObjects.Where(o => placeIds.Contains(o.PlaceId)).ToList();
        }

        public List<InspectionObjectGroup> InitInspectionGroupedList(List<RInspectionObject> inspectionObjects)
        {
            var groups = new List<InspectionObjectGroup>();
            if (inspectionObjects == null)
            {
                return groups;
            }

            // One group per CategoryId. The title and detail text come from the stored category,
            // then from the object's own category text, then empty. The short name is the title's
            // first non-space character in upper case, so " pumps" gives "P". Objects are sorted
            // by Desc within a group and groups by title.
            foreach (var categoryObjects in inspectionObjects.GroupBy(o => o.CategoryId))
            {
                var firstObject = categoryObjects.First();
                var category = InspectionObjectCategoryManager.Instance.GetById(categoryObjects.Key);
                var title = category?.Name ?? firstObject.Category ?? string.Empty;
                var detailText = category?.FullCategoryPath ?? firstObject.CategoryPath ?? string.Empty;
                var shortName = string.IsNullOrWhiteSpace(title) ? string.Empty : title.Trim().Substring(0, 1).ToUpperInvariant();

                var group = new InspectionObjectGroup(title, shortName, detailText);
                group.AddRange(categoryObjects.OrderBy(o => o.Desc));
                groups.Add(group);
            }

            return groups.OrderBy(g => g.GroupTitle).ToList();
        }

        /// <summary>
        /// With a hash the prefix is "oid_hash.", which matches that exact image with any
        /// extension, for example "42_ab.png". Without one, "oid_" matches any image of the object.
        /// The underscore keeps "42_" from matching files of object "421". Returns null when
        /// nothing matches.
        /// </summary>
        public string GetImageFilePath(string oid, string imageHash = null)
        {
            var prefix = string.IsNullOrWhiteSpace(imageHash) ? $"{oid}_" : $"{oid}_{imageHash}.";
            return FilePathManager.GetInspectionObjectImageFiles()
                .FirstOrDefault(f => Path.GetFileName(f).StartsWith(prefix, StringComparison.Ordinal));
        }

        public RInspectionObjectImage GetQueuedImage(string oid)
        {
            // Several queued images can share the same oid; the last one in stored order is
            // returned, and ToList makes LastOrDefault run in memory.
            return DBManager.GetInstance().All<RInspectionObjectImage>().ToList().LastOrDefault(i => i.Id == oid);
        }

        private List<RInspectionObject> GetAll()
        {
            return DBManager.GetInstance().All<RInspectionObject>().ToList();
        }

        /// <summary>
        /// A null input counts as empty. The result follows stored order, not the order of the
        /// given Oids.
        /// </summary>
        private List<RInspectionObject> GetByOids(IEnumerable<string> oids)
        {
            var oidList = oids?.ToList() ?? new List<string>();
            return GetAll().Where(o => oidList.Contains(o.Oid)).ToList();
        }

        private async Task<SamResponse> DownloadObjects(List<KeyValuePair<string, string>> parameters, bool isCompleteList, bool initialDownload)
        {
            // Snapshot of the local keys before the download; any row whose ObjectId is not in it
            // afterwards was just written by the download.
            var previousObjectIds = new HashSet<string>(GetAll().Select(o => o.ObjectId));

            var samResponse = await RequestFactory.Create(RequestType.Default)
                .SetIsInitialDownload(initialDownload)
                .SetShouldRemoveDataBeforeWrite(false)
                .Download<RInspectionObject>(API_IDENTIFIER, parameters);

            if (samResponse.Success)
            {
                // The Oids of the downloaded objects replace SamIds, so callers look up the
                // merged, surviving rows.
                samResponse.SamIds = MergeDownloadedObjects(previousObjectIds, isCompleteList);
            }

            return samResponse;
        }

        // A downloaded object is copied into the stored one of the same Oid, which keeps its local key
        // (attachments, queue); a stored object waiting in the queue keeps its values.
        private static List<string> MergeDownloadedObjects(ICollection<string> previousObjectIds, bool isCompleteList)
        {
            // Example: stored A (Oid 1) and B (Oid 2), download returns Oids 1 and 3. The new row
            // for 1 is copied into A and removed, the row for 3 stays as a new object, and on a
            // complete list B is removed unless it is queued. The result is [1, 3].
            var realm = DBManager.GetInstance();
            var storedObjects = realm.All<RInspectionObject>().ToList();
            var downloadedObjects = storedObjects.Where(o => !previousObjectIds.Contains(o.ObjectId)).ToList();
            var previousObjects = storedObjects.Where(o => previousObjectIds.Contains(o.ObjectId)).ToList();
            var downloadedOids = new HashSet<string>(downloadedObjects.Select(o => o.Oid));
            var queuedObjectIds = QueueManager.GetQueuedObjectIds(nameof(RInspectionObject));

            realm.Write(() =>
            {
                foreach (var downloadedObject in downloadedObjects)
                {
                    var previousObject = previousObjects.FirstOrDefault(o => o.Oid == downloadedObject.Oid);
                    if (previousObject == null)
                    {
                        // A downloaded object with no stored match is kept as a new row.
                        continue;
                    }

                    if (!queuedObjectIds.Contains(previousObject.ObjectId))
                    {
                        previousObject.CopyValues(downloadedObject);
                        // These two values are set explicitly after CopyValues.
                        previousObject.OpenInspectionsCount = downloadedObject.OpenInspectionsCount;
                        previousObject.DownloadDateTimeOffset = downloadedObject.DownloadDateTimeOffset;
                    }

                    // The downloaded duplicate is removed even when the stored object is queued
                    // and keeps its own values.
                    realm.Remove(downloadedObject);
                }

                if (isCompleteList)
                {
                    foreach (var previousObject in previousObjects.Where(o => !downloadedOids.Contains(o.Oid) && !queuedObjectIds.Contains(o.ObjectId)))
                    {
                        realm.Remove(previousObject);
                    }
                }
            });

            return downloadedOids.ToList();
        }

        /// <summary>
        /// Copies the uploaded photo under its new hash name, overwriting any existing file, and
        /// deletes the object's other image files. It does nothing when the hash or the folder is
        /// missing, and errors are only logged.
        /// </summary>
        private void KeepUploadedImage(string oid, string filePath)
        {
            var imageHash = GetByOid(oid)?.ImageHash;
            var directory = FilePathManager.GetInspectionObjectImgPath();
            if (string.IsNullOrWhiteSpace(imageHash) || string.IsNullOrWhiteSpace(directory))
            {
                return;
            }

            try
            {
                var imagePath = Path.Combine(directory, GetImageFileName(oid, imageHash, Path.GetExtension(filePath)));
                File.Copy(filePath, imagePath, true);
                RemoveImageFiles(oid, imagePath);
            }
            catch (Exception ex)
            {
                Logger.WriteLine(ex.Message);
            }
        }

        private static string CopyToQueueFolder(string oid, string filePath)
        {
            var queuePath = Path.Combine(FilePathManager.GetAttachmentPath(),
                $"inspection_object_{oid}_{Guid.NewGuid()}{Path.GetExtension(filePath)}");
            File.Copy(filePath, queuePath, true);
            return queuePath;
        }

        /// <summary>
        /// keptFilePath is compared by exact string equality, so it must match the form in which
        /// GetInspectionObjectImageFiles lists the file.
        /// </summary>
        private static void RemoveImageFiles(string oid, string keptFilePath)
        {
            foreach (var file in FilePathManager.GetInspectionObjectImageFiles()
                         .Where(f => Path.GetFileName(f).StartsWith($"{oid}_", StringComparison.Ordinal) && f != keptFilePath))
            {
                DeleteFile(file);
            }
        }

        /// <summary>
        /// Does nothing for an empty path or a missing file; delete errors are logged and not
        /// rethrown.
        /// </summary>
        private static void DeleteFile(string filePath)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(filePath) && File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Examples: ("42", "ab", "png") gives "42_ab.png", and an empty extension gives
        /// "42_ab.jpg".
        /// </summary>
        private static string GetImageFileName(string oid, string imageHash, string extension)
        {
            if (string.IsNullOrWhiteSpace(extension))
            {
                extension = DEFAULT_IMAGE_EXTENSION;
            }
            else if (!extension.StartsWith("."))
            {
                extension = "." + extension;
            }

            return $"{oid}_{imageHash}{extension}";
        }

        private static byte[] Compress(byte[] data)
        {
            using (var output = new MemoryStream())
            {
                // The gzip stream is disposed before ToArray so that it writes its final block and
                // footer into the buffer.
                using (var gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    gzip.Write(data, 0, data.Length);
                }

                return output.ToArray();
            }
        }
        #endregion
    }
}
