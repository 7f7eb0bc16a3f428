/*
 * Keeps a local Realm copy of the place tree and works out, for each module, which places it
 * covers. HandlePreDownload first downloads every place and then the place configuration. Only
 * when the second download succeeds does StorePlacesPerModule rebuild the single RPlacesPerModule
 * record, which holds, per configured module, its root places and those roots with all their
 * descendants. GetRootPlacesPerModule, GetPlacesPerModule and the checks and most-used or
 * last-used lists built on them read that record. So they return empty lists for a module until
 * the rebuild has run. Places form a tree through pParentId, and parent id "1" marks a top-level
 * place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Realms;
using Realms.Exceptions;
using quaveTix.Manager;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using quaveTix.Models;
using quaveTix.Models.Place;
using quaveTix.UI.Helper;

namespace quaveTix.Core
{
    public class PlaceManager : RealmDataManager
    {
        /**
         * Workplace access for different modules
         */
        public enum PlaceModule
        {
            /// <summary>
            /// none means no module filter: the lookup methods then query all places directly, and
            /// StorePlacesPerModule skips it. The other member names are looked up by reflection as
            /// property names on RPlaceConfiguration. Their int values are what
            /// RPlacesPerModuleItem.module stores and is compared against, so renaming or
            /// reordering members changes which configuration and stored list a member reaches.
            /// </summary>
            none,
            accident_fastentry, 
            accident, 
            gbu, 
            kvp_admin, 
            kvp, 
            inspection, 
            measures, 
            custom_gbu_workplace,
            adhoc_survey
        }
        
        #region Constants
        
        /// <summary>
        /// Endpoint name shared by HandlePreDownload and InitTestDownload.
        /// </summary>
        private const string API_IDENTIFIER = "Place_Place";
        public const string READ = "read";
        private const string GET_ALL = "getAll";
	    private const string GET_CONFIGURATION = "getConfiguration";

	    #endregion

        #region Public Methods

        /// <summary>
        /// Handles any special actions on the place type data set that has to been handled before we send a request for the actual data
        /// </summary>
        /// <returns></returns>
        public async Task<SamResponse> HandlePreDownload()
        {
            // If a request throws, the catch marks whichever response was last assigned as failed
            // and returns it.
            var samResponse = new SamResponse();
            try
            {
	            var copy = new List<KeyValuePair<string, string>>()
	            {
		            new KeyValuePair<string, string>("action", GET_ALL),
		            new KeyValuePair<string, string>("pId", "0"), //get all place datasets where parent place nodeId is 0 (root node)
	            };
	            samResponse = await RequestFactory.Create(RequestType.Default)
		            .Download<RPlace>(API_IDENTIFIER, copy);
	            // A failed place download is turned into an exception so the catch copies its
	            // message and sets Success to false; the configuration is then not requested.
	            if (!samResponse.Success)
	            {
		            throw new Exception(samResponse.Message);
	            }
	            
	            copy = new List<KeyValuePair<string, string>>()
	            {
		            new KeyValuePair<string, string>("action", GET_CONFIGURATION),
	            };
	            samResponse = await RequestFactory.Create(RequestType.Default)
		            .Download<RPlaceConfiguration>(API_IDENTIFIER, copy);
	            // When the configuration download fails, its response is returned as is and the
	            // per-module lists stored earlier stay unchanged.
	            if (samResponse.Success)
	            {
		            StorePlacesPerModule();
	            }
            }
            catch (Exception exception)
            {
                samResponse.Message = exception.Message;
                samResponse.Success = false;
            }

            return samResponse;
        }
        
        /// <summary>
        /// Matches on the place's pId, not its Realm object id, by scanning all places; returns
        /// null when none matches.
        /// </summary>
        public static RPlace GetPlaceById(string id)
		{
			return DBManager.GetInstance().All<RPlace>().FirstOrDefault(p => p.pId == id);
		}
        
        /// <summary>
        /// Looks up by primary key; if RPlace has no primary key, the Realm exception is caught and
        /// null returned, as when nothing matches.
        /// </summary>
        public static RPlace GetPlaceByObjectId(string objectId)
        {
	        try
	        {
		        return DBManager.GetInstance().Find<RPlace>(objectId);
	        }
	        catch (RealmClassLacksPrimaryKeyException)
	        {
		        return null;
	        }
        }

		/// <summary>
		/// Gets the complete place path query based on given place ID
		/// </summary>
		/// <param name="id">e. g. 1234</param>
		/// <param name="parentId">e. g. 12</param>
		/// <param name="name">e. g. House one / Cafeteria</param>
		/// <returns></returns>
		private static string GetFullPlacePath(string id, string parentId, string name)
		{
			// Walks up the pParentId links, prefixing each ancestor's name and a slash, until it
			// reaches a place whose parent is "1" or a parent that no longer exists. Example: name
			// "Cafeteria" with parentId "12", where place 12 is "House one" with parent "1",
			// yields "House one/Cafeteria".
			if(parentId.Equals("1")) // is root entry
				return name;
			Realm realm = DBManager.GetInstance();
			var fullPlacePath = name;
			while (!parentId.Equals("1"))
			{
				RPlace rPlace = realm.All<RPlace>().Where(place => place.pId == parentId).FirstOrDefault();
				if (rPlace == null) // check zombie entry or row doesn't exist anymore
					break;
				id = rPlace.pId;
				parentId = rPlace.pParentId;
				fullPlacePath = fullPlacePath.Insert(0, rPlace.pName + "/");
			}
			return fullPlacePath;
		}

	    /// <summary>
	    /// Maps a module to its configuration entry by reflection: the enum member name, e.g. kvp,
	    /// is used as the property name on the first stored RPlaceConfiguration. Returns null for
	    /// none, when no configuration is stored, when the property is missing, or when its value
	    /// is not an RPlaceConfigurationItem.
	    /// </summary>
	    private static RPlaceConfigurationItem GetPlaceConfigurationItemByModule(PlaceModule placeModule)
	    {
		    var realm = DBManager.GetInstance();

		    if (placeModule == PlaceModule.none)
		    {
			    return null;
		    }
		    
		    var rPlaceConfiguration = realm.All<RPlaceConfiguration>().FirstOrDefault();
		    
		    if (rPlaceConfiguration == null)
		    {
			    return null;
		    }
		    
		    PropertyInfo pinfo = rPlaceConfiguration.GetType().GetProperty(Enum.GetName(typeof(PlaceModule), (int)placeModule));
		    
		    if (pinfo == null)
		    {
			    return null;
		    }

		    if (!(pinfo.GetValue(rPlaceConfiguration, null) is RPlaceConfigurationItem rPlaceConfigurationItem))
		    {
			    return null;
		    }

		    return rPlaceConfigurationItem;
	    }
	    
	    private void StorePlacesPerModule()
	    {
		    var realm = DBManager.GetInstance();
		    var values = Enum.GetValues(typeof(PlaceModule));
		    
		    // One RPlacesPerModule object collects an item for each module across the loop and is
		    // written after each module, so rootPlaces and places each end up with at most one
		    // item per module.
		    var rPlacesPerModule = new RPlacesPerModule();
		    // Clean up all places per module
		    realm.Write(() =>
		    {
			    realm.RemoveAll<RPlacesPerModule>();
		    });
		    
		    foreach (PlaceModule value in values)
		    {
			    if (value == PlaceModule.none)
			    {
				    continue;
			    }

			    RPlaceConfigurationItem rPlaceConfigurationItem = GetPlaceConfigurationItemByModule(value);
			    if (rPlaceConfigurationItem == null)
			    {
				    continue;
			    }

			    var rootStack = new Stack<RPlace>();
			    var rootList = new List<RPlace>();
			    var rootPlacesPerModuleItem = new RPlacesPerModuleItem();
			    var placesPerModuleItem = new RPlacesPerModuleItem();
			    rootPlacesPerModuleItem.module = (int)value;
			    placesPerModuleItem.module = (int)value;
			    
			    // A configuration of exactly [1] means the whole tree: every top-level place
			    // (parent "1") becomes a root. Otherwise each configured id is resolved as a pId,
			    // and ids with no place are skipped.
			    if (rPlaceConfigurationItem.id.Count() == 1 && rPlaceConfigurationItem.id[0] == 1)
			    {
				    IEnumerable<RPlace> rPlaces = realm.All<RPlace>().Where(p => p.pParentId == "1");
				    var rootListCopy = rootPlacesPerModuleItem.modulePlaces as List<RPlace>; // Copy because of NotSupportedException
				    var placesListCopy = placesPerModuleItem.modulePlaces as List<RPlace>; // Copy because of NotSupportedException
					rootStack = new Stack<RPlace>(rPlaces);
					rootList.AddRange(rPlaces);
					rootListCopy.AddRange(rPlaces);
					placesListCopy.AddRange(rPlaces);
			    }
			    else
			    {
				    foreach (int i in rPlaceConfigurationItem.id)
				    {
					    RPlace rPlace = GetPlaceById(i.ToString());
					    if (rPlace == null)
					    {
						    continue;
					    }
					    
					    // Keeps an id listed twice in the configuration from being added twice;
					    // nothing is popped yet, so the stack still holds every root accepted so
					    // far.
					    if (rootStack.Contains(rPlace))
					    {
						    continue;
					    }
					    
					    rootStack.Push(rPlace);
					    rootList.Add(rPlace);
					    rootPlacesPerModuleItem.modulePlaces.Add(rPlace);
					    placesPerModuleItem.modulePlaces.Add(rPlace);
				    }
			    }

			    // Depth-first walk: each popped place pushes its children, so places gets the
			    // roots plus all their descendants while rootPlaces keeps only the roots. Example:
			    // root A with child B and grandchild C gives rootPlaces [A] and places [A, B, C].
			    while (rootStack.Any())
			    {
				    RPlace lastRootStackElement = rootStack.Pop();
				    IQueryable<RPlace> rPlaces = realm.All<RPlace>().Where(p => p.pParentId.Equals(lastRootStackElement.pId));

				    foreach (RPlace place in rPlaces)
				    {
					    rootStack.Push(place);
					    rootList.Add(place);
					    placesPerModuleItem.modulePlaces.Add(place);
				    }
			    }
			    
			    realm.Write(() =>
			    {
				    rPlacesPerModule.rootPlaces.Add(rootPlacesPerModuleItem);
				    rPlacesPerModule.places.Add(placesPerModuleItem);
				    realm.Add(rPlacesPerModule, true);
			    });
		    }
	    }

	    /**
	     * Returns root places per module ordered ascending by pName
	     */
	    public static List<RPlace> GetRootPlacesPerModule(PlaceModule placeModule)
	    {
		    // none skips the stored lists and returns all top-level places directly.
		    if (placeModule == PlaceModule.none)
			    return DBManager.GetInstance().All<RPlace>().Where(p => p.pParentId == "1").OrderBy(p => p.pName).ToList();
		    
		    var rPlaces = new List<RPlace>();
		    // Yields an empty list when StorePlacesPerModule has stored nothing yet or no entry
		    // for this module, e.g. because the module has no configuration.
		    RPlacesPerModule rPlacesPerModule = DBManager.GetInstance().All<RPlacesPerModule>().FirstOrDefault();

		    if (rPlacesPerModule != null)
		    {
			    RPlacesPerModuleItem rPlacesPerModuleItem =
						    rPlacesPerModule.rootPlaces.FirstOrDefault(p => p.module == ((int)placeModule));
			    if (rPlacesPerModuleItem != null)
			    {
			        rPlaces = rPlacesPerModuleItem.modulePlaces.OrderBy(p => p.pName).ToList();
			    }
		    }
		    
		    return rPlaces;
	    }
	    
	    /**
	     * Returns places per module ordered ascending by pName
	     */
	    public static List<RPlace> GetPlacesPerModule(PlaceModule placeModule)
	    {
		    if (placeModule == PlaceModule.none)
		    {
			    // none returns every place except the one with pId "1", the id that top-level
			    // places name as their parent.
			    return DBManager.GetInstance().All<RPlace>().Where(p => p.pId != "1").OrderBy(p => p.pName).ToList();
		    }
		    
		    var rPlaces = new List<RPlace>();
		    RPlacesPerModule rPlacesPerModule = DBManager.GetInstance().All<RPlacesPerModule>().FirstOrDefault();
		    
		    if (rPlacesPerModule != null)
		    {
			    RPlacesPerModuleItem rPlacesPerModuleItem =
				    rPlacesPerModule.places.FirstOrDefault(p => p.module == ((int)placeModule));
			    if (rPlacesPerModuleItem != null)
			    {
				    rPlaces = rPlacesPerModuleItem.modulePlaces.OrderBy(p => p.pName).ToList();
			    }
		    }
		    
		    return rPlaces;
	    }
	    
	    public IEnumerable<RPlace> GetPlacesByParentId(string parentId)
	    {
		    // Direct children only, sorted by name; the query runs when it is enumerated.
		    return DBManager.GetInstance().All<RPlace>().Where(p => p.pParentId.Equals(parentId)).OrderBy(p => p.pName);
	    }

	    /// <summary>
		/// Checks if a current place selection is valid and part of the filterable places for the given module
		/// </summary>
		/// <param name="placeModule">A place module</param>
		/// <returns>true if current place selection is part of the placeModule, otherwise false</returns>
		public bool IsCurrentlySelectedPlaceInModulePlaceSelection(PlaceModule placeModule)
		{
			// Needs both the selection flag and a non-blank stored object id. Any exception is
			// logged and gives false. That includes the null access when the stored id no longer
			// finds a place and the module list is not empty.
			if (GlobalSettings.Instance.IsCurrentlyAPlaceSelected)
			{
				var placeObjectId = GlobalSettings.Instance.CurrentPlaceObjectId;
				
				try
				{
					if(!string.IsNullOrWhiteSpace(placeObjectId))
					{
						var currentPlace = DBManager.GetInstance().Find<RPlace>(placeObjectId);
						return GetPlacesPerModule(placeModule).Any(p => p.pId.Equals(currentPlace.pId));
					}
				}
				catch (Exception exception)
				{
					Logger.WriteLine(exception.Message);
				}
			}

			return false;
		}
		
		/// <summary>
		/// Keeps input order and length: a pId that does not parse as an int becomes 0, e.g. ["12",
		/// "x"] gives [12, 0]. Null or empty input gives an empty list.
		/// </summary>
		public List<int> GetIdsByPlaces(List<RPlace> places)
		{
			var result = new List<int>();
			if (places == null)
			{
				return result;
			}

			if (!places.Any())
			{
				return result;
			}

			try
			{
				result = places
						.Select(p => int.TryParse(p.pId, out int i) ? i : 0)
						.ToList();
			}
			catch (Exception exception)
			{
				Logger.WriteLine(exception.Message);
			}

			return result;
		}
		
		/// <summary>
		/// Checks if a place is part of the filterable places for the given module
		/// </summary>
		/// <param name="placeObjectId">An RPlace object id</param>
		/// <param name="placeModule">A place module</param>
		/// <returns>true if place is part of the placeModule, otherwise false</returns>
	    public bool IsPlaceInModulePlaceSelection(string placeObjectId, PlaceModule placeModule)
	    {
		    // Same test as IsCurrentlySelectedPlaceInModulePlaceSelection but for a given object
		    // id, with no check of the global selection.
		    try
		    {
			    if(!string.IsNullOrWhiteSpace(placeObjectId))
			    {
				    var currentPlace = DBManager.GetInstance().Find<RPlace>(placeObjectId);
				    return GetPlacesPerModule(placeModule).Any(p => p.pId.Equals(currentPlace.pId));
			    }
		    }
		    catch (Exception exception)
		    {
			    Logger.WriteLine(exception.Message);
		    }

		    return false;
	    }

		/// <summary>
		/// Gets all child ids by their parent id recursively
		/// </summary>
		/// <param name="placeId">An existing place id</param>
		/// <returns></returns>
	    public static List<int> GetIdsRecursive(string placeId)
	    {
		    var realm = DBManager.GetInstance();
		    var rootStack = new Stack<int>();
		    var rootList = new List<int>();
		    
		    // The result starts with placeId itself and then lists descendants as they are found.
		    // An unparsable placeId becomes 0, and since children with pParentId "0" are excluded,
		    // the result is then just [0].
		    int.TryParse(placeId, out int placeIdInt);
		    rootStack.Push(placeIdInt);
		    rootList.Add(placeIdInt);

		    while (rootStack.Any())
		    {
			    string copy = rootStack.Pop().ToString();
			    // ToList runs the Realm query before Select picks the ids. Child ids that don't
			    // parse as int are skipped together with their subtrees. Example: 12 with children
			    // 13 and 14 (in that query order) gives [12, 13, 14, …], with 14's children listed
			    // before 13's because 14 is popped first.
			    IEnumerable<string> ids = realm.All<RPlace>()
						    .Where(p => p.pParentId != "0" && p.pParentId == copy)
						    .ToList()
						    .Select(p => p.pId);

			    foreach (string id in ids)
			    {
				    if (int.TryParse(id, out int i))
				    {
					    rootStack.Push(i);
					    rootList.Add(i);
				    }
			    }
		    }
		    
		    return rootList;
	    }
	    
        /// <summary>
        /// Returns at once; the counter and timestamp are updated later on a thread-pool thread,
        /// which opens its own Realm instance since instances are bound to their thread. The count
        /// stops at int.MaxValue instead of overflowing. Nothing happens if the object id finds no
        /// place.
        /// </summary>
        public static void UpdateMostPlaceSelectionCount(string objectId)
        {
            Task.Run(() =>
            {
                var realm = DBManager.GetInstance();
                var place = realm.Find<RPlace>(objectId);
                if (place != null)
                {
                    realm.Write(() =>
                    {
                        if (place.PlaceSelectionCount < int.MaxValue)
                        {
                            place.PlaceSelectionCount++;
                        }

                        place.LastSelectionDate = DateTimeOffset.Now;
                    });
                }
            });
        }
	    
        public static List<RPlace> GetMostSearchedPlaces(PlaceModule placeModule, int count = 10)
        {
            // Only places of this module selected at least once, highest count first, cut to count
            // entries; a count of 0 or less gives an empty list. Example: counts 5, 3, 9 with
            // count 2 give [9, 5].
            List<RPlace> mostUsedPlaces = GetPlacesPerModule(placeModule)
                    .Where(p => p.PlaceSelectionCount > 0)
                    .OrderByDescending(p => p.PlaceSelectionCount)
                    .ToList();
            var subList = new List<RPlace>();
            for (var i = 0; i < mostUsedPlaces.Count; i++)
            {
                if(i >= count)
                    break;
                subList.Add(mostUsedPlaces.ElementAt(i));
            }
            return subList.OrderByDescending(p => p.PlaceSelectionCount).ToList();
        }
        
        public static List<RPlace> GetLastSearchedPlaces(PlaceModule placeModule, int count = 10)
        {
            // A LastSelectionDate above DateTimeOffset.MinValue marks a place as selected at least
            // once; the result is newest first, cut to count entries.
            List<RPlace> lastUsedPlaces = GetPlacesPerModule(placeModule)
                    .Where(p => p.LastSelectionDate > DateTimeOffset.MinValue)
                    .OrderByDescending(p => p.LastSelectionDate)
                    .ToList();
            var subList = new List<RPlace>();
            for (var i = 0; i < lastUsedPlaces.Count; i++)
            {
                if(i >= count)
                    break;
                subList.Add(lastUsedPlaces.ElementAt(i));
            }
            return subList.OrderByDescending(p => p.LastSelectionDate).ToList();
        }

        /// <summary>
        /// Sends the same getAll place request as HandlePreDownload but to the given URL; it
        /// downloads no configuration and rebuilds no module lists.
        /// </summary>
        public static async Task<SamResponse> InitTestDownload(string url)
        {
            var requestParams = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("action", GET_ALL),
                new KeyValuePair<string, string>("pId", "0"), //get all place datasets where parent place nodeId is 0 (root node)
            };
            return await RequestFactory.Create(RequestType.Default).SetCustomUrl(url).Download<RPlace>(API_IDENTIFIER, requestParams);
        }

        #endregion
    }
}
