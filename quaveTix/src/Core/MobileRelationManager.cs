/*
 * Resolves a scanned QR code or a detected beacon to the object it is linked to. When downloads
 * are permitted, the server's mobile-relation endpoint is queried, and the stored RMobileRelation
 * is read from Realm by the ObjectId in the response. Otherwise a new RMobileRelation is built
 * from a cached RQRCode or RBeacon entry and is not saved. Two string helpers recognise
 * instruction-certificate QR codes by their hyphen-separated form, and the manager is a lazily
 * created singleton.
 */
using System.Linq;
using System.Threading.Tasks;
using quaveTix.Helper;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using System.Collections.Generic;
using quaveTix.UI.Helper;

namespace quaveTix.Core
{
    public class MobileRelationManager : RealmDataManager
    {
        /// <summary>
        /// Endpoint name shared by both lookups; the "type" parameter selects QR code or beacon.
        /// </summary>
        private const string API_IDENTIFIER = "Mobilerelation_MobileRelation";

        private const string TYPE_QR = "qrcode";
        private const string TYPE_BEACON = "ibeacon";

        /// <summary>
        /// Volatile for the double-checked lock in Instance.
        /// </summary>
        private static volatile MobileRelationManager _instance;

        private MobileRelationManager()
        {
        }

        public static MobileRelationManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new MobileRelationManager();
                        }
                    }
                }

                return _instance;
            }
        }
        
        /// <summary>
        /// Returns null when nothing matches, when the response lacks an ObjectId, or when the
        /// request throws. An online failure does not fall back to the cached QR codes.
        /// </summary>
        public async Task<RMobileRelation> LoadQRCodeRelation(string codeId)
        {
            RMobileRelation mobileRelation = null;
            if (await IsDownloadPermitted())
            {
                try
                {
                    var parameters = new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string, string>("codeId", codeId),
                        new KeyValuePair<string, string>("type", TYPE_QR)
                    };
                    SamResponse ret = await RequestFactory.Create(RequestType.Default)
                        .Download<RMobileRelation>(API_IDENTIFIER, parameters);

                    if (ret.Success && !string.IsNullOrWhiteSpace(ret.ObjectId))
                    {
                        var realm = DBManager.GetInstance();
                        mobileRelation = realm.Find<RMobileRelation>(ret.ObjectId);
                    }
                }
                catch (System.Exception e)
                {
                    Logger.WriteLine(e.Message);
                }
            }
            else
            {
                // load qrcode entry from realm and construct relation
                var realm = DBManager.GetInstance();
                // CodeId must match exactly. The relation built below is not added to the realm.
                var qrCode = realm.All<RQRCode>().FirstOrDefault(q => q.CodeId == codeId);
                if (qrCode != null)
                {
                    mobileRelation = new RMobileRelation()
                    {
                        Description = qrCode.RelationObjectTitle,
                        RelationId = qrCode.RelationId,
                        RelationType = qrCode.RelationType
                    };
                }
            }

            return mobileRelation;
        }

        /// <summary>
        /// Follows the same flow as LoadQRCodeRelation, keyed by the beacon's uuid, major and
        /// minor.
        /// </summary>
        public async Task<RMobileRelation> LoadBeaconRelation(string uuid, uint major, uint minor)
        {
            RMobileRelation mobileRelation = null;
            if (await IsDownloadPermitted())
            {
                try
                {
                    var parameters = new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string, string>("uuid", uuid),
                        new KeyValuePair<string, string>("major", major.ToString()),
                        new KeyValuePair<string, string>("minor", minor.ToString()),
                        new KeyValuePair<string, string>("type", TYPE_BEACON)
                    };
                    SamResponse ret = await RequestFactory.Create(RequestType.Default)
                        .Download<RMobileRelation>(API_IDENTIFIER, parameters);

                    if (ret.Success && !string.IsNullOrWhiteSpace(ret.ObjectId))
                    {
                        var realm = DBManager.GetInstance();
                        mobileRelation = realm.Find<RMobileRelation>(ret.ObjectId);
                    }
                }
                catch (System.Exception e)
                {
                    Logger.WriteLine(e.Message);
                }
            }
            else
            {
                // load beacon from db and construct relation
                var realm = DBManager.GetInstance();
                // Major and minor are compared against MajorAsInt and MinorAsInt. The uuid
                // comparison is exact, so case must match.
                var beacon = realm.All<RBeacon>().FirstOrDefault((b) =>
                    b.MajorAsInt == major && b.MinorAsInt == minor && b.Uuid != null && b.Uuid == uuid);
                if (beacon != null)
                {
                    mobileRelation = new RMobileRelation()
                    {
                        Description = beacon.RelationObjectTitle,
                        RelationId = beacon.RelationId,
                        RelationType = beacon.RelationType
                    };
                }
            }

            return mobileRelation;
        }

        /// <summary>
        /// True when the code contains exactly two hyphens; for example, "a-17-b" is true, while
        /// "a-17" and "a-17-b-c" are false.
        /// </summary>
        public bool IsInstructionCertificateQRCode(string codeId)
        {
            return codeId != null && codeId.Count(c => c == '-') == 2;
        }

        /// <summary>
        /// Returns the second hyphen-separated segment when there are at least three; for example,
        /// "a-17-b" gives "17". Blank codes and codes with fewer segments give null. Unlike the
        /// check above, this also accepts more than three segments.
        /// </summary>
        public string GetInstructionIdFromQRCode(string codeId)
        {
            string ret = null;
            if (!string.IsNullOrWhiteSpace(codeId))
            {
                string[] parts = codeId.Split('-');
                if (parts.Length > 2)
                {
                    ret = parts[1];
                }
            }

            return ret;
        }

        /// <summary>
        /// Lock object guarding singleton creation in Instance.
        /// </summary>
        private static readonly object SyncRoot = new object();
    }
}
