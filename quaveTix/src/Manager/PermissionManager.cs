/*
 * Wraps the platform permission helper's callback-style requests in awaitable checks that report
 * whether camera access, location access, or every beacon-scan prerequisite is available. Each
 * check completes a TaskCompletionSource, either from the helper's callback or from its own
 * branches, and then awaits it. Denials that come with an error are shown to the user as a toast
 * or an alert.
 */
using System;
using System.Threading.Tasks;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Interfaces;
using quaveTix.UI.Helper;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace quaveTix.Manager {

	/// <summary>
	/// Handles Permission checks
	///  Bluetooth... connection is available
	///  Location... permission
	///  Camera... permission
	/// </summary>
	public class PermissionManager {

		#region Singleton
		static volatile PermissionManager _instance;
		static readonly object SyncRoot = new object();

		/// <summary>
		/// Double-checked locking over a volatile field creates the single instance lazily and only
		/// once.
		/// </summary>
		public static PermissionManager Instance {
			get {
				if(_instance == null) {
					lock(SyncRoot) {
						if(_instance == null) {
							_instance = new PermissionManager();
						}
					}
				}
				return _instance;
			}
		}
		#endregion

		PermissionManager() { }

		/// <summary>
		/// Checks if the App has camera permission
		/// </summary>
		public async Task<bool> CheckCameraPermission(string errorHint) {
			TaskCompletionSource<bool> cameraPermissionIsGranted = new TaskCompletionSource<bool>();

			await DependencyService.Get<IPermissionHelper>().RequestCameraPermission(async (granted, error) => {
				if(!granted && !String.IsNullOrWhiteSpace(error)) {
					DependencyService.Get<IMessageHelper>().DisplayToast(errorHint);
				}

				cameraPermissionIsGranted.SetResult(granted);
				await Task.CompletedTask;
			});
			return await cameraPermissionIsGranted.Task;
		}

		/// <summary>
		/// Checks in order: location service on, then location permission, then Bluetooth on. The
		/// first failure returns false, with an info alert for a disabled service. Any exception is
		/// logged and also yields false.
		/// </summary>
		public async Task<bool> CheckConditionsForBeaconScan() {
			TaskCompletionSource<bool> beaconScanPermissionIsGranted = new TaskCompletionSource<bool>();

			try {
				var locationServiceIsEnabled = DependencyService.Get<IPermissionHelper>().CheckLocationServiceEnabled();
				if(!locationServiceIsEnabled) {
					DependencyService.Get<IMessageHelper>()
							.DisplayAlert("Info", Localize.GetString("location_service_disabled_error_description"),
									"Ok");
					beaconScanPermissionIsGranted.SetResult(false);
				}
				else {
					bool locationPermissionIsGranted = await CheckLocationPermission();
					if(!locationPermissionIsGranted) {
						beaconScanPermissionIsGranted.SetResult(false);
					}
					else {
						var bluetoothServiceIsEnabled = await DependencyService.Get<IPermissionHelper>().CheckBluetoothEnabled();
						if(!bluetoothServiceIsEnabled) {
							DependencyService.Get<IMessageHelper>()
									.DisplayAlert("Info", Localize.GetString("bluetooth_service_disabled_error_description"), "Ok");
							beaconScanPermissionIsGranted.SetResult(false);
						}
						else {
							beaconScanPermissionIsGranted.SetResult(true);
						}
					}
				}
			}
			catch(Exception ex) {
				Logger.WriteLine(ex.Message);
				beaconScanPermissionIsGranted.SetResult(false);
			}

			return await beaconScanPermissionIsGranted.Task;
		}

		/// <summary>
		/// Checks if the App has location permission
		/// </summary>
		public async Task<bool> CheckLocationPermission(string errorHint = null) {
			TaskCompletionSource<bool> locationPermissionIsGranted = new TaskCompletionSource<bool>();

			await DependencyService.Get<IPermissionHelper>().RequestLocationPermission((granted, error) => {
				if(!granted && !String.IsNullOrWhiteSpace(error)) {
					DependencyService.Get<IMessageHelper>()
							.DisplayAlert(Localize.GetString("Error"), error, Localize.GetString("Ok"));
				}

				locationPermissionIsGranted.SetResult(granted);
			});
			return await locationPermissionIsGranted.Task;
		}
	}
}
