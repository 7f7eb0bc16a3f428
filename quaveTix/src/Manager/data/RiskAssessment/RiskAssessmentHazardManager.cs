/*
 * Requests hazard annotations from the RiskAssessment_RiskFactor API and reads annotation text
 * from the local Realm database. Load asks for the annotations of one id, and LoadAll sends action
 * getAll with a fixed id of "1". Both return a fresh, empty SamResponse when downloading is not
 * permitted. GetAnnotationText queries only the local database, not the API.
 */
using System.Linq;
using Realms;
using System.Collections.Generic;
using quaveTix.Core;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using quaveTix.Models.RiskAssessment;
using System.Threading.Tasks;

namespace quaveTix.Manager.data.RiskAssessment
{
  public class RiskAssessmentHazardManager : RealmDataManager
  {
    private const string API_IDENTIFIER = "RiskAssessment_RiskFactor";
    private const string REQUEST_GET_ALL = "getAll";
    private const string REQUEST_GET_ANNOTATIONS = "getAnnotations";
    private static readonly object SyncRoot = new object();
    private static volatile RiskAssessmentHazardManager _instance;

    private RiskAssessmentHazardManager()
    {
    }

    /// <summary>
    /// Double-checked locking: the inner check stops two threads that both saw null from each
    /// creating a manager.
    /// </summary>
    public static RiskAssessmentHazardManager Instance
    {
      get
      {
        if (_instance != null) return _instance;
        lock (SyncRoot)
        {
          if (_instance == null) _instance = new RiskAssessmentHazardManager();
        }
        return _instance;
      }
    }

    public async Task<SamResponse> Load(string id)
    {
      SamResponse response = new SamResponse();
      if (await IsDownloadPermitted())
      {
        var requestParams = new List<KeyValuePair<string, string>>
        {
          new KeyValuePair<string, string>("action", REQUEST_GET_ANNOTATIONS),
          new KeyValuePair<string, string>("id", id)
        };
        response = await RequestFactory.Create(RequestType.Default)
          .Download<RRiskAssessmentHazardAnnotation>(API_IDENTIFIER, requestParams);
      }
      return response;
    }

    public async Task<SamResponse> LoadAll()
    {
      SamResponse response = new SamResponse();
      if (await IsDownloadPermitted())
      {
        var requestParams = new List<KeyValuePair<string, string>>
        {
          new KeyValuePair<string, string>("action", REQUEST_GET_ALL),
          new KeyValuePair<string, string>("id", "1")
        };
        response = await RequestFactory.Create(RequestType.Default)
          .Download<RRiskAssessmentHazardAnnotation>(API_IDENTIFIER, requestParams);
      }
      return response;
    }

    /// <summary>
    /// Among the annotations whose typeId equals hazardId, takes the one with the highest id
    /// (sorted ascending, then last), so for ids 3 and 7 the text of 7 is returned. Returns an
    /// empty string when none match.
    /// </summary>
    public string GetAnnotationText(int hazardId)
    {
      var instance = DBManager.GetInstance();
      var annotation = instance.All<RRiskAssessmentHazardAnnotation>()
        .Where(a => a.typeId == hazardId)
        .OrderBy(a => a.id)
        .LastOrDefault();
      if (annotation == null)
        return string.Empty;
      return annotation.text;
    }
  }
}
