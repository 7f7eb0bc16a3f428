/*
 * Downloads suggestion categories from the Suggestion_Category endpoint with a getAll request and
 * reads the stored ones back, sorted by kcName or found by kcId.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using quaveTix.Manager;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using quaveTix.UI.Helper;

namespace quaveTix.Core
{
    public class SuggestionCategoryManager : RealmDataManager
    {
        private const string API_IDENTIFIER = "Suggestion_Category";

        public async Task<SamResponse> Load(bool initialDownload = false)
        {
            var samResponse = new SamResponse();
            // When IsDownloadPermitted returns false, no request is made and a fresh SamResponse
            // is returned. Exceptions are logged, reported through OnErrorOccured and their
            // message copied into the response.
            if (await IsDownloadPermitted())
            {
                try
                {
                    var copy = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("action", "getAll"),
                    };
                    samResponse = await RequestFactory.Create(RequestType.Default).SetIsInitialDownload(initialDownload)
                            .Download<RSuggestionCategory>(API_IDENTIFIER, copy);
                }
                catch (System.Exception exception)
                {
                    Logger.WriteLine(exception.Message);
                    OnErrorOccured(exception.Message);
                    samResponse.Message = exception.Message;
                }
            }

            return samResponse;
        }

        public IEnumerable<RSuggestionCategory> GetCategories()
        {
            return DBManager.GetInstance().All<RSuggestionCategory>().OrderBy(c => c.kcName);
        }

        public RSuggestionCategory GetCategoryById(string id)
        {
            // Matches on kcId; null when no category has that id.
            return DBManager.GetInstance().All<RSuggestionCategory>().FirstOrDefault(c => c.kcId == id);
        }
    }
}
