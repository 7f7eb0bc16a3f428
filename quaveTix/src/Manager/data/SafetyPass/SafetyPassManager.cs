/*
 * Handles safety pass data: it requests items, accessible users and a PDF export from the
 * Dashboard_SecurityPassportController API, reads stored records back from Realm, and builds an ID
 * card record. The three request methods share one pattern: when downloading is not permitted they
 * return a response whose Message is "No internet connection", and an exception becomes a response
 * with Success false and the exception's message. InitSafetyPassObject combines an internal user's
 * details with the given list entries into a stored RSafetyIdCard and returns its ObjectId.
 * GetInstructions and GetCheckups filter entries by their Group value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using quaveTix.Models;
using quaveTix.Models.SafetyPass;
using Xamarin.Forms;
using Realms;
using quaveTix.Helper;
using quaveTix.Models.Users;
using quaveTix.UI.Helper;
using quaveTix.UI.Views.CustomViews;

namespace quaveTix.Manager.data.SafetyPass
{
  public class SafetyPassManager : RealmDataManager
  {
    private const string API_IDENTIFIER = "Dashboard_SecurityPassportController";
    private const string ACTION_GET_ITEMS = "getItems";
    private const string ACTION_GET_USERS = "getAccessibleUsers";
    private const string ACTION_GET_FILE = "getFile";
    private static readonly object SyncRoot = new object();
    private static volatile SafetyPassManager _instance;

    private SafetyPassManager()
    {
    }

    /// <summary>
    /// Double-checked locking: the outer check avoids the lock after creation, and the inner one
    /// prevents two instances.
    /// </summary>
    public static SafetyPassManager Instance
    {
      get
      {
        if (_instance != null) return _instance;
        lock (SyncRoot)
        {
          if (_instance == null) _instance = new SafetyPassManager();
        }
        return _instance;
      }
    }

    /// <summary>
    /// If no internal user matches, the card is still created, with an empty name, an empty
    /// personal number and a null birthday.
    /// </summary>
    public string InitSafetyPassObject(int userId, IEnumerable<RSafetyPassListData> safetyPassData)
    {
      var userPersonalNumber = string.Empty;
      DateTimeOffset? userBirthday = null;
      var userManager = new UserManager();
      var user = userManager.GetUserById(userId, UserManager.UserType.Internal);
      if (user != null)
      {
        userPersonalNumber = user.PersonalNumber;
        try
        {
          // The date of birth is given midnight UTC so it matches the format: "1980-05-17" becomes
          // "1980-05-17T00:00:00+00:00". A parse failure leaves the birthday null.
          var s = user.DateOfBirth + "T00:00:00+00:00";
          var format = "yyyy-MM-ddTHH:mm:sszzz";
          if (DateTimeOffset.TryParseExact(s, format, null, DateTimeStyles.None,
            out var parsedBirthday))
            userBirthday = (DateTimeOffset?) parsedBirthday;
        }
        catch (Exception ex)
        {
          userBirthday = null;
        }
      }

      var objectId = string.Empty;
      var realm = DBManager.GetInstance();
      // The card is built and added in a single write transaction. Adding with update true
      // replaces a stored object with the same primary key. The ObjectId is read inside the
      // transaction.
      realm.Write(() =>
      {
        var safetyIdCard = new RSafetyIdCard
          {Name = user?.FormattedFullName ?? "", DateOfBirth = userBirthday, PersonalNumber = userPersonalNumber};
        foreach (var i in safetyPassData) safetyIdCard.Data.Add(i);
        realm.Add(safetyIdCard, true);
        objectId = safetyIdCard.ObjectId;
      });
      return objectId;
    }

    public IEnumerable<RSafetyPassListData> GetInstructions(IList<RSafetyPassListData> data)
    {
      // Only the exact, case-sensitive group "training" counts as an instruction.
      return data.Where(i => i.Group == "training");
    }

    public IEnumerable<RSafetyPassListData> GetCheckups(IList<RSafetyPassListData> data)
    {
      // Three groups count as checkups: checkup, offeredcheckup and eligibilitycheckup.
      return data.Where(i => i.Group == "checkup" || i.Group == "offeredcheckup" || i.Group == "eligibilitycheckup");
    }

    public async Task<SamResponse> GetData(int userId, DateTime startDate, DateTime endDate)
    {
      var response = new SamResponse();
      if (await IsDownloadPermitted())
      {
        try
        {
          // Dates are sent as yyyy-MM-dd, so any time of day is dropped.
          var requestParams = new List<KeyValuePair<string, string>>
          {
            new KeyValuePair<string, string>("action", ACTION_GET_ITEMS),
            new KeyValuePair<string, string>("userId", userId.ToString()),
            new KeyValuePair<string, string>("rangeStart", string.Format("{0:yyyy-MM-dd}", startDate)),
            new KeyValuePair<string, string>("rangeEnd", string.Format("{0:yyyy-MM-dd}", endDate))
          };
          response = await RequestFactory.Create(RequestType.Default)
            .Download<RSafetyPassListData>(API_IDENTIFIER, requestParams);
        }
        catch (Exception ex)
        {
          response.Success = false;
          response.Message = ex.Message;
        }
      }
      else
      {
        response.Message = "No internet connection";
      }

      return response;
    }

    public async Task<SamResponse> GetAccessibleUsers()
    {
      var response = new SamResponse();
      if (await IsDownloadPermitted())
      {
        try
        {
          var requestParams = new List<KeyValuePair<string, string>>
          {
            new KeyValuePair<string, string>("action", ACTION_GET_USERS)
          };
          response = await RequestFactory.Create(RequestType.Default)
            .Download<RSafetyPassAccessibleUsers>(API_IDENTIFIER, requestParams);
        }
        catch (Exception ex)
        {
          response.Success = false;
          response.Message = ex.Message;
        }
      }
      else
      {
        response.Message = "No internet connection";
      }

      return response;
    }

    public async Task<SamResponse> GetSamPdfFile(int userId, DateTime rangeStart, DateTime rangeEnd,
      IList<RSafetyPassListData> selectedItems)
    {
      var response = new SamResponse();
      if (await IsDownloadPermitted())
      {
        try
        {
          // Builds a JSON-style array of quoted ids: ids a and b give ["a","b"], and an empty
          // selection gives "[]".
          var ids = "[";
          for (var i = 0; i < selectedItems.Count; i++)
          {
            ids = ids + "\"" + selectedItems[i].Id + "\"";
            if (i < selectedItems.Count - 1) ids += ",";
          }

          ids += "]";
          var requestParams = new List<KeyValuePair<string, string>>
          {
            new KeyValuePair<string, string>("action", ACTION_GET_FILE),
            new KeyValuePair<string, string>("userId", userId.ToString()),
            new KeyValuePair<string, string>("rangeStart", string.Format("{0:yyyy-MM-dd}", rangeStart)),
            new KeyValuePair<string, string>("rangeEnd", string.Format("{0:yyyy-MM-dd}", rangeEnd)),
            new KeyValuePair<string, string>("selectedItems", ids)
          };
          // A new GUID makes each export's file name unique, so repeated exports do not overwrite
          // each other.
          var filepath = FilePathManager.GetAttachmentPath() + "_safetypass_" + Guid.NewGuid().ToString() + ".pdf";
          response = await RequestFactory.Create(RequestType.File)
            .HandleFileDownload(API_IDENTIFIER, filepath, requestParams);
        }
        catch (Exception ex)
        {
          response.Success = false;
          response.Message = ex.Message;
        }
      }
      else
      {
        response.Message = "No internet connection";
      }

      return response;
    }

    public IList<RSafetyPassListData> GetSafetyPasses()
    {
      var realm = DBManager.GetInstance();
      var result = realm.All<RSafetyPassListData>();
      // Copied into a list so the caller gets a fixed snapshot rather than a live query.
      return result.ToList();
    }

    public IList<RSafetyPassAccessibleUsers> GetAccessibleUsersFromDb()
    {
      var realm = DBManager.GetInstance();
      var result = realm.All<RSafetyPassAccessibleUsers>();
      return result.ToList();
    }

    /// <summary>
    /// Inside one write transaction, every stored accessible user is set back to unselected with
    /// the default border colour.
    /// </summary>
    public void ResetAccessibleUsersListState()
    {
      var realm = DBManager.GetInstance();
      var result = realm.All<RSafetyPassAccessibleUsers>();
      realm.Write(() =>
      {
        foreach (var user in result)
        {
          user.IsSelected = false;
          user.FrameBorderColor = Colors.SAM_COMPLEMENT_HEX;
        }
      });
    }
  }
}
