/*
 * Validates and acts on incoming deep-link URIs that point to a measure or a training topic.
 * IsLinkValid decides whether a link may be handled at all, and GetInfoDialogMessage picks the
 * localized prompt for it. HandleLink takes the id after the first slash of the URI fragment and
 * routes to the matching page. Measures are looked up in the local database first and then on the
 * server; topics are looked up as user topics and, for the plural form, also as preview topics.
 * Each navigation path first pops the current stack, and UI work is moved to the main thread.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Manager.UI;
using quaveTix.Models.Training;
using quaveTix.UI.Helper;
using quaveTix.UI.Views.Training.Overview;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace quaveTix.Manager {

	/// <summary>
	/// Initialize app from outside of the app
	/// </summary>

	public class ExternalAppStartManager {

		#region Singleton
		static volatile ExternalAppStartManager _instance;
		static readonly object SyncRoot = new object();

		/// <summary>
		/// Double-checked locking: the volatile field lets the unlocked fast path see a fully built
		/// instance, and the second null check under the lock stops two threads from each creating
		/// one.
		/// </summary>
		public static ExternalAppStartManager Instance {
			get {
				if(_instance != null) {
					return _instance;
				}

				lock(SyncRoot) {
					if(_instance == null) {
						_instance = new ExternalAppStartManager();
					}
				}
				return _instance;
			}
		}
		#endregion

		/// <summary>
		/// A link host must end with this suffix and also equal the logged-in user's host, so a
		/// link to a different host is rejected.
		/// </summary>
		const string HOST_ENDING = ".sam-portal.example";
		/// <summary>
		/// Uri.Fragment includes the leading '#', so these prefixes are matched with it; the id is
		/// whatever follows the first '/'.
		/// </summary>
		const string FRAGMENT_MEASURE = "#measure/";
		const string FRAGMENT_TRAINING = "#topic/";
		const string FRAGMENT_TRAINING_DUAL = "#topics/";

		ExternalAppStartManager() { }
        
		public static bool IsLinkValid(Uri uri) {
			if(uri == null) {
				return false;
			}

			bool isValidScheme = uri.Scheme == Uri.UriSchemeHttps;
			if(String.IsNullOrWhiteSpace(uri.Host) || !isValidScheme) {
				return false;
			}

			//check valid link fragments
			if(String.IsNullOrWhiteSpace(uri.Fragment)) {
				return false;
			}

			if(!uri.Fragment.StartsWith(FRAGMENT_MEASURE) &&
									!uri.Fragment.StartsWith(FRAGMENT_TRAINING) &&
									!uri.Fragment.StartsWith(FRAGMENT_TRAINING_DUAL)) {
				return false;
			}

			Uri currentHost = UserManager.GetCurrentUri();
			if(currentHost != null && !String.IsNullOrWhiteSpace(currentHost.Host)) {
				string targetHostString = uri.Host;
				string currentHostString = currentHost.Host;

				//compare hosts from current logged in user with host from deep-link
				bool isMatchingHost = targetHostString.EndsWith(HOST_ENDING) && targetHostString == currentHostString;
				return isMatchingHost;
			}

			return false;
		}

		/// <summary>
		/// Picks the localized prompt by fragment prefix and returns an empty string for any other
		/// fragment; uri must not be null because its Fragment is read without a check.
		/// </summary>
		public static string GetInfoDialogMessage(Uri uri) {
			string infoText = String.Empty;
			if(uri.Fragment.StartsWith(FRAGMENT_MEASURE)) {
				
				infoText = Localize.GetString("deep_link_dialog_msg_open_measure");
			}
			else if(uri.Fragment.StartsWith(FRAGMENT_TRAINING) || uri.Fragment.StartsWith(FRAGMENT_TRAINING_DUAL)) {
				
				infoText = Localize.GetString("deep_link_dialog_msg_open_topic");
			}

			return infoText;
		}

		/// <summary>
		/// Repeats the null and prefix checks but does not compare hosts; that check is done only
		/// in IsLinkValid.
		/// </summary>
		public async Task HandleLink(Uri uri, NavigationPage navigationPage, FlyoutPage masterDetailPage) {
			if(uri == null) {
				return;
			}

			//check valid link fragments
			if(String.IsNullOrWhiteSpace(uri.Fragment)) {
				return;
			}

			if(!uri.Fragment.StartsWith(FRAGMENT_MEASURE) &&
			   !uri.Fragment.StartsWith(FRAGMENT_TRAINING) &&
			   !uri.Fragment.StartsWith(FRAGMENT_TRAINING_DUAL)) {
				return;
			}

			// For "#measure/42" this yields "42"; a fragment that ends at the slash, such as
			// "#topic/", yields null and the link is ignored.
			string idString = GetIdFromFragment(uri.Fragment);
			if(String.IsNullOrWhiteSpace(idString)) {
				return;
			}

			//handle fragments
			if(uri.Fragment.StartsWith(FRAGMENT_MEASURE)) {
				// A non-numeric measure id ends handling silently, with no dialog.
				if(int.TryParse(idString, out int measureId)) {
					// The local database is tried first; only on a miss is the server queried,
					// with ShowErrorDialog passed as the error callback.
					var measure = MeasureManager.Instance.GetFromDB(measureId);
					if(measure == null) {
						measure = await MeasureManager.Instance.GetById(measureId, ShowErrorDialog);
					}

					if(measure != null) {
						string objectId = measure.ObjectId;
						// ObjectId is read before the main-thread hop; the measure page is added
						// only if every page was popped from the stack.
						await MainThread.InvokeOnMainThreadAsync(async () => {
							bool isAllPagesRemoved = await NavigationManager.PopAllPagesFromStack(navigationPage);
							if(isAllPagesRemoved) {
								NavigationManager.AddPageToRootNavigationStack(masterDetailPage, objectId, "MeasurePage");
							}
						});
					}
					else {
						ShowErrorDialog(Localize.GetString("deep_link_measure_not_found"));
					}
				}
			}
			else if(uri.Fragment.Contains(FRAGMENT_TRAINING_DUAL)) {
				if(CheckUserTopic(idString, false)) {

					await HandleUserTopicStart(idString, navigationPage, masterDetailPage, false);
				}
				else if(await CheckPreviewTopic(idString)) {

					await HandlePreviewTopicStart(idString, navigationPage);
				}
				else {
					ShowErrorDialog(Localize.GetString("deep_link_topic_not_found"));
				}
			}
			else if(uri.Fragment.Contains(FRAGMENT_TRAINING)) {
				if(CheckUserTopic(idString, true)) {
					await HandleUserTopicStart(idString, navigationPage, masterDetailPage, true);
				}
				else {
					ShowErrorDialog(Localize.GetString("deep_link_topic_not_found"));
				}
			}
		}

		/// <summary>
		/// Only reports whether a local instruction exists for the id; HandleUserTopicStart repeats
		/// the same lookup after the page has loaded.
		/// </summary>
		bool CheckUserTopic(string idString, bool searchByUtId) {
			var instruction = InstructionManager.Instance.GetInstructionByTid(idString, searchByUtId);
			return instruction != null;
		}

		async Task<bool> CheckPreviewTopic(string idString) {
			var instructionOptional = await InstructionManager.Instance.GetOptionalTopicById(idString);
			return instructionOptional != null;
		}

		/// <summary>
		/// Pops the stack and installs a fresh PageLoaded completion source before pushing
		/// TrainingOverviewPageV2, so the new page can signal it. It then waits for that signal
		/// before broadcasting the selected instruction's ObjectId, or an empty string, over
		/// MessagingCenter.
		/// </summary>
		async Task HandleUserTopicStart(string idString, NavigationPage navigationPage, FlyoutPage masterDetailPage, bool searchByUtId) {
			await NavigationManager.PopAllPagesFromStack(navigationPage);
			TrainingOverviewPageV2.PageLoaded = new TaskCompletionSource<bool>();

			// If the page has not completed PageLoaded within 10 seconds, the registered callback
			// cancels it and the await below throws TaskCanceledException out of this method.
			var tokenSource = new CancellationTokenSource(10 * 1000); //wait max. 10 seconds for page to load
			var token = tokenSource.Token;
			token.Register(() => TrainingOverviewPageV2.PageLoaded?.TrySetCanceled());

			NavigationManager.AddPageToRootNavigationStack(masterDetailPage, null, "TrainingOverviewPageV2");
			await MainThread.InvokeOnMainThreadAsync(async () => {
				bool isPageLoaded = await TrainingOverviewPageV2.PageLoaded.Task;
				if(isPageLoaded) {
					RInstruction instruction = InstructionManager.Instance.GetInstructionByTid(idString, searchByUtId);
					MessagingCenter.Send(this, "instruction_selected", instruction?.ObjectId ?? String.Empty);
				}
			});
		}

		/// <summary>
		/// The id must parse as an int; a format or overflow error is shown in an error dialog
		/// after the stack has already been popped. An id with no stored optional instruction does
		/// nothing further.
		/// </summary>
		async Task HandlePreviewTopicStart(string optionalInstructionId, NavigationPage navigationPage) {
			await NavigationManager.PopAllPagesFromStack(navigationPage);
			try {
				//get optional instruction from DB and create an RInstruction
				var utTid = Convert.ToInt32(optionalInstructionId);
				var optionalInstruction = DBManager.GetInstance()
						.All<RInstructionOptional>()
						.FirstOrDefault(i => i.utTid == utTid);
				if(optionalInstruction != null) {
					var previewInstr = optionalInstruction.ToInstruction();
					InstructionManager.Instance.HandleOptionalTrainingStart(navigationPage.Navigation, previewInstr);
				}
			}
			catch(FormatException e) {
				ShowErrorDialog(e.Message);
			}
			catch(OverflowException e) {
				ShowErrorDialog(e.Message);
			}
		}

		/// <summary>
		/// Returns the text after the first '/', or the whole fragment if there is no slash,
		/// because IndexOf gives -1 and the index becomes 0. Returns null when nothing follows the
		/// slash.
		/// </summary>
		static string GetIdFromFragment(string fragment) {
			string id = null;

			try {
				int index = fragment.IndexOf("/", StringComparison.Ordinal) + 1;
				id = fragment.Length > index ? fragment.Substring(index) : null;
			}
			catch(ArgumentNullException ex) {
				Logger.WriteLine(ex.Message ?? "");
			}
			catch(ArgumentOutOfRangeException ex) {
				Logger.WriteLine(ex.Message ?? "");
			}

			return id;
		}

		/// <summary>
		/// Marshals the alert to the main thread because it is also called from async continuations
		/// and as the server error callback.
		/// </summary>
		static void ShowErrorDialog(string errorMsg) {
			Device.BeginInvokeOnMainThread(() =>
				DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("Error"), errorMsg, "Ok", null));
		}
	}
}
