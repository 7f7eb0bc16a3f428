/*
 * Keeps the local copy of the inspection object category tree and answers lookups in it. Load
 * reads the device-only selection counts, downloads every category and then rewrites each stored
 * row with its full slash-separated path and its restored counts. Lookups read the local database
 * directly, so they also work offline. UpdateMostSelectedCategoriesCount bumps a category's count
 * on a background task. Instance is a lazily created singleton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using quaveTix.UI.Helper;

namespace quaveTix.Core
{
    /// <summary>
    /// Downloads the tree of inspection object categories and answers lookups in it.
    /// </summary>
    public class InspectionObjectCategoryManager : RealmDataManager
    {
        #region API
        public const string API_IDENTIFIER = "Inspection_Category";
        private const string ACTION_GET_ALL = "getAll";
        #endregion

        /// <summary>
        /// Parent id of top-level categories; path building stops when it reaches this id, so the
        /// root's own name never appears in a path.
        /// </summary>
        public const int ROOT_ID = 1;

        private const string PATH_SEPARATOR = "/";

        #region fields & ctor
        private static readonly object SyncRoot = new object();
        private static volatile InspectionObjectCategoryManager _instance;

        private InspectionObjectCategoryManager()
        {
        }

        public static InspectionObjectCategoryManager Instance
        {
            get
            {
                // Double-checked locking: the volatile field lets the cheap unlocked check see a
                // published instance, and the second check inside the lock stops two threads that
                // both saw null from each building one.
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (_instance == null)
                            _instance = new InspectionObjectCategoryManager();
                    }
                }

                return _instance;
            }
        }
        #endregion

        #region api methods

        public async Task<SamResponse> Load(bool initialDownload = false)
        {
            // Starts as the no-connection response, which is returned unchanged when downloading
            // is not permitted.
            var samResponse = GetNoConnectionResponse();

            if (await IsDownloadPermitted())
            {
                // The counts are read before the download so UpdateLocalValues can write them back
                // onto the stored rows afterwards. GroupBy with First keeps one entry per id if
                // ids repeat.
                try
                {
                    // Selection counts exist only on the device, so they are taken over by id.
                    var selectionCounts = DBManager.GetInstance().All<RInspectionCategory>().ToList()
                        .Where(c => c.CategorySelectionCount > 0)
                        .GroupBy(c => c.Id)
                        .ToDictionary(g => g.Key, g => (Count: g.First().CategorySelectionCount, Date: g.First().LastSelectionDate));

                    var parameters = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("action", ACTION_GET_ALL)
                    };

                    samResponse = await RequestFactory.Create(RequestType.Default)
                        .SetIsInitialDownload(initialDownload)
                        .Download<RInspectionCategory>(API_IDENTIFIER, parameters);

                    if (samResponse.Success)
                    {
                        // Runs only after a successful download; on failure the stored paths and
                        // counts are not touched.
                        UpdateLocalValues(selectionCounts);
                    }
                }
                catch (Exception ex)
                {
                    // The catch changes whichever response is current, either the no-connection
                    // one or the download result.
                    Logger.WriteLine(ex.Message);
                    samResponse.Success = false;
                    samResponse.Message = ex.Message;
                }
            }

            return samResponse;
        }

        /// <summary>
        /// Loads remote data only when loadRemote is set, reports a failed load through
        /// OnErrorOccured, and always calls onLoaded, even when nothing was loaded.
        /// </summary>
        public async Task LoadAll(Action onLoaded = null, bool loadRemote = true, bool initialDownload = false)
        {
            try
            {
                if (loadRemote)
                {
                    var samResponse = await Load(initialDownload);
                    if (!samResponse.Success)
                    {
                        OnErrorOccured(samResponse.Message);
                    }
                }
            }
            finally
            {
                // Inside finally, so the callback also runs if OnErrorOccured or the load throws.
                onLoaded?.Invoke();
            }
        }
        #endregion

        #region utilities

        public IEnumerable<RInspectionCategory> GetByParentId(int parentId)
        {
            // The list is materialised before OrderBy, so the name sort runs in memory on the
            // matching rows.
            return DBManager.GetInstance().All<RInspectionCategory>()
                .Where(c => c.ParentId == parentId)
                .ToList()
                .OrderBy(c => c.Name);
        }

        public RInspectionCategory GetById(int id)
        {
            // Returns null when no stored category has this id.
            return DBManager.GetInstance().All<RInspectionCategory>().FirstOrDefault(c => c.Id == id);
        }

        /// <summary>
        /// Returns the category itself followed by all its stored descendants, walked depth-first
        /// with an explicit stack. Example: with 7 under 5 and 9 under 7, GetIdsRecursive(5) gives
        /// [5, 7, 9]. An id that is not stored still gives [id].
        /// </summary>
        public List<int> GetIdsRecursive(int categoryId)
        {
            var categories = DBManager.GetInstance().All<RInspectionCategory>().ToList();
            var ids = new List<int> { categoryId };
            var parentIds = new Stack<int>();
            parentIds.Push(categoryId);

            while (parentIds.Any())
            {
                var parentId = parentIds.Pop();
                // Skipping ids already collected stops parent cycles and duplicate rows from
                // looping forever or adding an id twice.
                foreach (var child in categories.Where(c => c.ParentId == parentId && !ids.Contains(c.Id)))
                {
                    ids.Add(child.Id);
                    parentIds.Push(child.Id);
                }
            }

            return ids;
        }

        public static void UpdateMostSelectedCategoriesCount(string objectId)
        {
            // Fire-and-forget: the method returns before the write happens, and any error is only
            // logged.
            Task.Run(() =>
            {
                try
                {
                    // The database instance and the object are fetched inside the task, so they
                    // belong to the thread that writes them.
                    var realm = DBManager.GetInstance();
                    var category = realm.Find<RInspectionCategory>(objectId);
                    if (category != null)
                    {
                        realm.Write(() =>
                        {
                            // The count stops at int.MaxValue instead of overflowing, but the
                            // selection date is still updated.
                            if (category.CategorySelectionCount < int.MaxValue)
                            {
                                category.CategorySelectionCount++;
                            }

                            category.LastSelectionDate = DateTimeOffset.Now;
                        });
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteLine(ex.Message);
                }
            });
        }

        /// <summary>
        /// Rewrites FullCategoryPath for every stored category and puts back each saved selection
        /// count and date by id, all in a single write transaction.
        /// </summary>
        private static void UpdateLocalValues(IDictionary<int, (int Count, DateTimeOffset Date)> selectionCounts)
        {
            var realm = DBManager.GetInstance();
            var categories = realm.All<RInspectionCategory>().ToList();
            // Built once for all path lookups; if ids repeat, the first row wins.
            var categoriesById = categories.GroupBy(c => c.Id).ToDictionary(g => g.Key, g => g.First());

            realm.Write(() =>
            {
                foreach (var category in categories)
                {
                    category.FullCategoryPath = GetFullCategoryPath(category, categoriesById);

                    if (selectionCounts.TryGetValue(category.Id, out var selection))
                    {
                        category.CategorySelectionCount = selection.Count;
                        category.LastSelectionDate = selection.Date;
                    }
                }
            });
        }

        /// <summary>
        /// Builds the path by prepending ancestor names. Example: Pumps (parent 7), Water (id 7,
        /// parent 5), Building (id 5, parent 1) gives "Building/Water/Pumps".
        /// </summary>
        private static string GetFullCategoryPath(RInspectionCategory category, IDictionary<int, RInspectionCategory> categoriesById)
        {
            var names = new List<string> { category.Name };
            var visitedIds = new HashSet<int> { category.Id };
            var parentId = category.ParentId;

            // The walk ends at the top level, at a parent that is not stored and at a loop.
            while (parentId != ROOT_ID && categoriesById.TryGetValue(parentId, out var parent) && visitedIds.Add(parent.Id))
            {
                names.Insert(0, parent.Name);
                parentId = parent.ParentId;
            }

            return string.Join(PATH_SEPARATOR, names);
        }
        #endregion
    }
}
