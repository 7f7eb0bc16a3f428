/*
 * Manages QR-code relations stored as RQRCode records. It downloads all of them through the
 * Mobilerelation_QRCode API, creates or deletes one relation on the server, and reads the stored
 * list back from Realm. It also parses login QR JSON and drives the camera scanner: ScanQrCode
 * requests camera permission, SetupScanner pushes a ZXing scanner page, and the result is handed
 * back through a TaskCompletionSource completed when that page disappears. Server calls go through
 * RequestFactory and are skipped when IsDownloadPermitted returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LocalizationPortableLib;
using Newtonsoft.Json;
using Realms.Exceptions;
using quaveTix.Core;
using quaveTix.Interfaces;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using quaveTix.UI.Helper;
using quaveTix.UI.Views.CustomViews;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace quaveTix.Manager {
	/// <summary>
	/// QR-Manager
	/// Entities > RQRCode
	/// API > Mobilerelation_QRCode
	/// </summary>
	public class QRCodeManager : RealmDataManager {
		const string API_IDENTIFIER = "Mobilerelation_QRCode";

		/// <summary>
		/// Returns null, after logging, for malformed JSON or any other deserialization error, so
		/// callers must check for null.
		/// </summary>
		public QRCodeLogin HandleLoginQRCode(string json) {
			try {
				return JsonConvert.DeserializeObject<QRCodeLogin>(json);
			}
			catch(Exception ex) {
				Logger.WriteLine(" HandleLoginQRCode: " + ex.Message);
				return null;
			}
		}
		
		/// <summary>
		/// With loadRemote false, or when downloading is not permitted, returns a new SamResponse
		/// without contacting the server. Exceptions are logged and their message is put on the
		/// returned response instead of being thrown.
		/// </summary>
		public async Task<SamResponse> LoadQrRelations(bool loadRemote = true, bool initialDownload = false) {
			var response = new SamResponse();
			try {
				if(loadRemote && await IsDownloadPermitted()) {
					List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>> {
						new KeyValuePair<string, string>("action", "getAll"),
					};

					response = await RequestFactory.Create(RequestType.Default)
							.SetIsInitialDownload(initialDownload)
							.Download<RQRCode>(API_IDENTIFIER, parameters);
				}
			}
			catch(RealmException ex) {
				Logger.WriteLine("Load QrRelations: " + ex.Message);
				response.Message = ex.Message;
			}
			catch(Exception ex) {
				Logger.WriteLine("Load QrRelations: " + ex.Message);
				response.Message = ex.Message;
			}

			return response;
		}

		/// <summary>
		/// Starts from a failed response saying there is no internet connection, returned as is
		/// when downloading is not permitted. Otherwise it sends an update action with the relation
		/// type, relation id and code id, and a thrown exception becomes a failed response carrying
		/// its message.
		/// </summary>
		public async Task<SamResponse> CreateQRRelation(string relationType, string relationId, string codeId) {
			var response = new SamResponse() { Success = false, Message = "no internet connection" };
			if(!await IsDownloadPermitted()) {
				return response;
			}

			try { 
				List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>> {
					new KeyValuePair<string, string>("action", "update"),
					new KeyValuePair<string, string>("relationType", relationType),
					new KeyValuePair<string, string>("relationId", relationId),
					new KeyValuePair<string, string>("codeId", codeId),
				};

				response = await RequestFactory.Create(RequestType.Default)
						.Upload(API_IDENTIFIER, parameters);
			}
			catch(RealmException ex) {
				Logger.WriteLine("Create QrRelations: " + ex.Message);
				response.Success = false;
				response.Message = ex.Message;
			}
			catch(Exception ex) {
				Logger.WriteLine("Create QrRelations: " + ex.Message);
				response.Success = false;
				response.Message = ex.Message;
			}

			return response;
		}

		/// <summary>
		/// Unlike CreateQRRelation, the not-permitted case returns a new SamResponse without
		/// setting Success or Message.
		/// </summary>
		public async Task<SamResponse> DeleteQRRelation(string codeId) {
			var response = new SamResponse();
			if(!await IsDownloadPermitted()) {
				return response;
			}

			try { 
				List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>> {
					new KeyValuePair<string, string>("action", "delete"),
					new KeyValuePair<string, string>("codeId", codeId),
				};

				response = await RequestFactory.Create(RequestType.Default).Upload(API_IDENTIFIER, parameters);
			}
			catch(RealmException ex) {
				Logger.WriteLine("Delete QrRelations: " + ex.Message);
				response.Success = false;
				response.Message = ex.Message;
			}
			catch(Exception ex) {
				Logger.WriteLine("Delete QrRelations: " + ex.Message);
				response.Success = false;
				response.Message = ex.Message;
			}

			return response;
		}

		/// <summary>
		/// If permission is denied, the platform error is toasted when present and the task
		/// completes with null; otherwise the result comes from the scanner page set up in
		/// SetupScanner.
		/// </summary>
		public static async Task<QRCodeScanResult> ScanQrCode(INavigation navigation) {
			TaskCompletionSource<QRCodeScanResult> taskCompletionSourceScanResult = new TaskCompletionSource<QRCodeScanResult>();

			await DependencyService.Get<IPermissionHelper>().RequestCameraPermission(async (granted, error) => {
				if(!granted) {
					if(!String.IsNullOrWhiteSpace(error)) {
						DependencyService.Get<IMessageHelper>().DisplayToast(error);
					}
					taskCompletionSourceScanResult.SetResult(null);

					return;
				}

				await SetupScanner(navigation, taskCompletionSourceScanResult);
			});

			return await taskCompletionSourceScanResult.Task;
		}

		/// <summary>
		/// Locals captured by the handlers carry the outcome to the Disappearing handler, which
		/// completes the task. wasCanceledByUser starts true, so leaving the page without a scan
		/// yields a null Result marked as canceled.
		/// </summary>
		static async Task SetupScanner(INavigation navigation, TaskCompletionSource<QRCodeScanResult> taskCompletionSourceScanResult) {
			Result scanResult = null;
			bool wasCanceledByUser = true;

			var overlay = new StackLayout {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			var scanPage = new ZXingScannerPage(customOverlay: overlay);
			scanPage.Disappearing += (sender, e) => {
				taskCompletionSourceScanResult?.SetResult(new QRCodeScanResult { Result = scanResult, WasCanceledByUser = wasCanceledByUser });
			};
			// A successful scan records the result, stops further scanning and pops the page on
			// the main thread, which raises Disappearing and so completes the task.
			scanPage.OnScanResult += (result) => {
				scanResult = result;
				wasCanceledByUser = false;
				scanPage.IsScanning = false;
				MainThread.InvokeOnMainThreadAsync(async () => {
					await navigation.PopAsync();
				});
			};

			// Bottom padding is 15 on devices DeviceInfoManager reports as iPhone X and 10
			// elsewhere; tapping the button toggles the scanner's torch.
			var torchButton = new ButtonContentView {
				VerticalOptions = LayoutOptions.EndAndExpand,
				Text = Localize.GetString("qr_code_scanner_torch_button"),
				Padding = DeviceInfoManager.IsIphoneX() ? (Thickness)new ThicknessTypeConverter().ConvertFromInvariantString("0,0,0,15") : (Thickness)new ThicknessTypeConverter().ConvertFromInvariantString("0,0,0,10")
			};
			torchButton.Tapped += (a, b) => {
				scanPage.ToggleTorch();
			};
			overlay.Children.Add(torchButton);

			// Pushing the page is the last step, so both handlers are attached before it can
			// appear.
			await navigation.PushAsync(scanPage);
		}


		/// <summary>
		/// Copies the stored records into a list; if the query returns null, an empty list is
		/// returned.
		/// </summary>
		public IList<RQRCode> GetAllFromRealm() {
			List<RQRCode> relations = new List<RQRCode>();
			var realmRelations = DBManager.GetInstance().All<RQRCode>();
			if(realmRelations != null) {
				relations = realmRelations.ToList();
			}

			return relations;
		}

		#region Singleton
		static volatile QRCodeManager _instance;
		static readonly object       SyncRoot = new object();

		QRCodeManager() : base() { }

		/// <summary>
		/// Double-checked locking: the unlocked read returns an existing instance, and the locked
		/// recheck stops two threads from creating separate managers.
		/// </summary>
		public static QRCodeManager Instance {
			get {
				if(_instance != null)
					return _instance;

				lock(SyncRoot) {
					if(_instance == null)
						_instance = new QRCodeManager();
				}
				return _instance;
			}
		}
		#endregion
	}
}
