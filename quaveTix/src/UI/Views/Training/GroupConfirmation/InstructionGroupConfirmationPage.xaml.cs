/*
 * Collects a group training confirmation for the record passed in as utTid and uploads it. The
 * record holds the instructor, the participants, the duration, the costs, the content and whether
 * employees must confirm. Participants and instructor are picked from the same Realm user objects,
 * whose IsSelected flag marks the picked rows. So opening the instructor picker saves the
 * participant ids, and RestoreUserSelection marks them again afterwards and unmarks the
 * instructor. OnAppearing loads the users, and the check button validates, uploads and closes the
 * modal page. The Android back button and the iOS cancel button both ask before leaving.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using LocalizationPortableLib;
using Realms;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Manager;
using quaveTix.Manager.data;
using quaveTix.Models;
using quaveTix.Models.Training;
using quaveTix.UI.Helper;
using quaveTix.UI.ViewModel.Instruction;
using quaveTix.UI.Views.CustomViews;
using quaveTix.UI.Views.CustomViews.UserSelection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RUsers = quaveTix.Models.RUsers;

namespace quaveTix.UI.Views.Training.GroupConfirmation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InstructionGroupConfirmationPage : SEContentPage
    {
        private readonly InstructionGroupConfirmationPageViewModel viewModel;
        /// <summary>
        /// Copied unchanged into UtTid of the uploaded record.
        /// </summary>
        private readonly string utTid;
        /// <summary>
        /// When true, both a successful upload and a confirmed abort also invoke RemoveTopicPage,
        /// so the caller can drop the page that opened this one.
        /// </summary>
        private readonly bool topicSelectionListWasActive;

        /// <summary>
        /// Index returned by BottomBar.AddItem, needed later by SetBadge to show the participant
        /// count on that button.
        /// </summary>
        private int userSelectionBottomBarIndex;

        private ObservableCollection<RUsers> usersItemSource;
        private ObservableCollection<RUsers> instructorsItemSource;
        /// <summary>
        /// Object ids of the participants saved when the instructor picker opens;
        /// RestoreUserSelection marks them selected again.
        /// </summary>
        private IEnumerable<string> tempSelectedUsers;

        /// <summary>
        /// Stays null until an instructor is chosen; the upload then falls back to the current
        /// username.
        /// </summary>
        private RUsers selectedInstructor;

        /// <summary>
        /// Set only after the user confirms the abort, so that the SendBackButtonPressed call made
        /// from the dialog passes to the base handler instead of showing the dialog again.
        /// </summary>
        private bool androidBackWarningWasShown;

        /// <summary>
        /// Invoked after this modal page is popped, and only when topicSelectionListWasActive is
        /// true.
        /// </summary>
        public Func<Task> RemoveTopicPage { get; set; }

        /// <summary>
        /// Sent as QueueItemTitle, or as an empty string when null.
        /// </summary>
        public string TopicTitle { get; set; }

        public InstructionGroupConfirmationPage(string utTid, bool previousTopicSelection = false) : base(false)
        {
            // The page is forced to portrait before its views are built.
            DependencyService.Get<IDeviceOrientation>().SetPortrait();
            InitializeComponent();

            topicSelectionListWasActive = previousTopicSelection;

            UserManager.ResetUserListState();

            // The named entry views exist only after InitializeComponent, so their unit labels can
            // only be set here.
            EntryContentViewDurationDays.Label = Localize.GetString("group_confirm_form_unit_days");
            EntryContentViewDurationHours.Label = Localize.GetString("group_confirm_form_unit_hours");
            EntryContentViewDurationMinutes.Label = Localize.GetString("group_confirm_form_unit_minutes");

            LoadingOverlay.ViewModel.InfoText = Localize.GetString("common_message_loading_data");

            viewModel = new InstructionGroupConfirmationPageViewModel();
            BindingContext = viewModel;

            Title = viewModel.FormTitle;

            this.utTid = utTid;

            // The participant view's OK callback updates the badge and the participant text.
            UserSelectionContentView.SetSelectionOkCallback(OnInstructorSelectionDone);

            // A valid RUsers becomes the instructor. Any other pick, including a deleted or
            // invalid Realm object, falls back to the logged-in user, read again by id. If there
            // is no such user, the instructor is null and the username is shown.
            InstructorSelectionContentView.SetSingleSelectionOkCallback(selectedItem =>
            {
                if (selectedItem is {IsValid: true} and RUsers rUsers)
                {
                    selectedInstructor = rUsers;
                    viewModel.Instructor = selectedInstructor?.FullName ?? "---";
                }
                else
                {
                    var um = new UserManager();
                    selectedInstructor = um.GetUser() is {IsValid: true} user ? um.GetUserById(user.Id) : null;
                    viewModel.Instructor = selectedInstructor?.FullName ?? um.GetUsername();
                }

                // The organisation path is looked up from the instructor's Oid, and is empty when
                // there is no instructor.
                viewModel.OptionalOrg = selectedInstructor is not null
                    ? OrganisationTreeManager.Instance.GetOrganisationFullPath(selectedInstructor.Oid.ToString())
                    : string.Empty;

                // After the pick, the saved participants are marked again and the instructor row
                // is unmarked.
                RestoreUserSelection();
            });
            
            InstructorSelectionContentView.SetCancelCallback(() =>
            {
                RestoreUserSelection();
            });

            // Reloading the participant list runs the same LoadUsers used by OnAppearing.
            UserSelectionContentView.SetReloadCallback(LoadUsers);

            SetupButtonBar();
        }

        /// <summary>
        /// Each saved id is looked up with realm.Find, and ids no longer in the database are
        /// skipped. Each block uses its own Write transaction, because Realm objects can only be
        /// changed inside one. For example, with saved ids a and b and instructor c, a and b get
        /// IsSelected true with the SAM_CDC_HEX border, and c gets false with SAM_COMPLEMENT_HEX.
        /// </summary>
        private void RestoreUserSelection()
        {
            Realm realm = DBManager.GetInstance();

            if (tempSelectedUsers is { } && tempSelectedUsers.Any())
            {
                realm.Write(() =>
                {
                    foreach (var ids in tempSelectedUsers)
                    {
                        RUsers user = realm.Find<RUsers>(ids);
                        if (user is not null)
                        {
                            user.IsSelected = true;
                            user.FrameBorderColor = Colors.SAM_CDC_HEX;
                        }
                    }
                });
            }

            if (selectedInstructor is { IsValid: true })
            {
                realm.Write(() =>
                {
                    selectedInstructor.IsSelected = false;
                    selectedInstructor.FrameBorderColor = Colors.SAM_COMPLEMENT_HEX;
                });
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // A short delay comes before the user query. The loading overlay stays visible and
            // blocks input until the list is set.
            await Task.Delay(100);

            await LoadUsers();

            LoadingOverlay.IsVisible = false;
            LoadingOverlay.InputTransparent = true;
        }

        private void SetupButtonBar()
        {
            // Only iOS gets a cancel button, because Android leaves through OnBackButtonPressed.
            if (Device.RuntimePlatform == Device.iOS)
            {
                BottomBar.AddAsyncItem("ic_clear", OniOSCancelClicked);
            }

            userSelectionBottomBarIndex = BottomBar.AddItem("baseline_how_to_reg_white_24", ShowUserSelectionView);
            // The badge starts at the current selection count, or "0" when there is no selection.
            BottomBar.AddBadge(userSelectionBottomBarIndex, UserSelectionContentView.SelectedUsers?.Count.ToString() ?? "0");

            BottomBar.AddAsyncItem("ic_check_white_24dp", UploadGroupConfirmationData);
        }

        private void ShowUserSelectionView()
        {
            UserSelectionContentView.SetUserSelectionVisibility(true);
        }

        private async Task UploadGroupConfirmationData()
        {
            // Participants are checked first, then the duration, and the overlay appears only
            // after both pass. Each check returns only after its alert is dismissed.
            bool userSelectionResult = await ValidateUserSelection();
            if (!userSelectionResult)
            {
                return;
            }

            // The days, hours and minutes fields are combined before the duration is checked and
            // the record is built, so UgTargetTime holds minutes. For example, 1 d 2 h 30 min gives
            // 1590, with unit "i".
            viewModel.UpdateDurationInMinutes();
            if (!await ValidateDurationField())
            {
                return;
            }

            LoadingOverlay.IsVisible = true;
            LoadingOverlay.InputTransparent = false;

            var confirmationData = new RGroupConfirmationTmp
            {
                QueueItemTitle = TopicTitle ?? string.Empty,
                UgId = 0,
                UtTid = utTid,
                UgLast = DateFormatter.ParseDateTimeToPTAEffectiveFormatString(viewModel.ProtocolControlDate),
                UgInstructor = selectedInstructor?.FullName ?? new UserManager().GetUsername(),
                UgInstructorOptOrgName = viewModel.OptionalOrg ?? string.Empty,
                UgOrganizer = viewModel.Host ?? string.Empty,
                UgTargetTime = viewModel.DurationResultInMinutes,
                UgTargetTimeUnit = "i",
                UgCostFactor = viewModel.Costs,
                UgInfo1 = viewModel.Content ?? string.Empty,
                TgroupAffirm = viewModel.NeedEmployeeConfirmation
            };

            // Every selected item is cast to RUsers, and its Id is sent as a string.
            foreach (RUsers rUsers in UserSelectionContentView.SelectedUsers.Select(u => (RUsers)u))
            {
                confirmationData.UserIds.Add(rUsers.Id.ToString());
            }

            var response = await InstructionGroupConfirmationManager.Instance.UploadData(confirmationData);

            if (response.Success)
            {
                LoadingOverlay.IsVisible = false;
                LoadingOverlay.InputTransparent = true;

                // A response message equal to the localized "added_to_queue" text shows that text;
                // any other success shows "upload_success". Closing the alert pops the page.
                DependencyService.Get<IMessageHelper>().DisplayAlert("Info",
                    response.Message == Localize.GetString("added_to_queue")
                        ? Localize.GetString("added_to_queue")
                        : Localize.GetString("upload_success"),
                    "Ok", null, async (s, p) =>
                    {
                        await Navigation.PopModalAsync();

                        if (topicSelectionListWasActive)
                        {
                            RemoveTopicPage?.Invoke();
                        }
                    });
            }
            else
            {
                // On failure the overlay stays up until the alert is dismissed, and is then hidden
                // on the main thread so the form can be edited and sent again.
                DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("Error"), "Could not upload data -> " + response.Message, "Ok", null,
                    async (s, o) =>
                    {
                        await Task.Run(() => { Device.BeginInvokeOnMainThread(async () =>
                        {
                            LoadingOverlay.IsVisible = false;
                            LoadingOverlay.InputTransparent = true;

                            await Task.Delay(100);
                        });});
                    });
            }
        }

        private async Task LoadUsers()
        {
            UserSelectionContentView.SetLoadingView(true);
            await Task.Delay(100);

            // The loaded list also seeds the instructor picker, which receives a new collection
            // holding the same RUsers objects.
            var result = await UserManager.GetAllUsers(true);

            usersItemSource = new ObservableCollection<RUsers>(result);

            UserSelectionContentView.SetItemSource(usersItemSource);

            UserSelectionContentView.SetLoadingView(false);
        }

        private void OnInstructorSelectionTapped(object sender, EventArgs args)
        {
            // Tapping the instructor field again while the picker is open hides it and restores
            // the saved participant ids.
            if (InstructorSelectionContentView.IsVisible)
            {
                InstructorSelectionContentView.IsVisible = false;
                InstructorSelectionContentView.InputTransparent = true;
                RestoreUserSelection();

                return;
            }

            // The participant ids are saved before ResetUserListState runs, so the instructor
            // picker's selection can be undone afterwards by RestoreUserSelection.
            tempSelectedUsers = UserManager.GetObjectIdsOfSelectedUsers();
            Logger.WriteLine($"{tempSelectedUsers.Count()} selected users saved");
            
            UserManager.ResetUserListState();

            instructorsItemSource = new ObservableCollection<RUsers>(usersItemSource);
            InstructorSelectionContentView.SetItemSource(instructorsItemSource);

            InstructorSelectionContentView.IsVisible = true;
            InstructorSelectionContentView.InputTransparent = false;
        }

        private async Task<bool> ValidateDurationField()
        {
            // The TaskCompletionSource keeps the await pending until the warning alert is
            // dismissed. For example, 0 d 0 h 0 min gives 0, so the warning is shown and false is
            // returned.
            var tcs = new TaskCompletionSource<bool>();

            if (viewModel.DurationResultInMinutes <= 0)
            {
                DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("common_label_warning"),
                    Localize.GetString("group_confirmation_form_alert_invalid_duration"), "Ok", null, s => { tcs.SetResult(false); });
            }
            else
            {
                tcs.SetResult(true);
            }

            return await tcs.Task;
        }

        private async Task<bool> ValidateUserSelection()
        {
            // Returns true only when at least one participant is selected; otherwise it completes
            // with false after the error alert closes.
            var tcs = new TaskCompletionSource<bool>();

            if (UserSelectionContentView?.SelectedUsers is { } && UserSelectionContentView.SelectedUsers.Any())
            {
                tcs.SetResult(true);
            }
            else
            {
                DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("Error"),
                    Localize.GetString("group_confirmation_form_alert_no_users_selected"), "Ok", null, s => { tcs.SetResult(false); });
            }

            return await tcs.Task;
        }
        
         protected override bool OnBackButtonPressed()
        {
            if (androidBackWarningWasShown)
            {
                return base.OnBackButtonPressed();
            }

            // Returning true cancels this press. If the user confirms, the flag is set and
            // SendBackButtonPressed re-enters this method, which now goes to
            // base.OnBackButtonPressed.
            DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("common_label_attention"),
                Localize.GetString("group_confirmation_back_button_warning_msg"),
                Localize.GetString("group_confirmation_back_button_warning_abort"),
                Localize.GetString("group_confirmation_back_button_warning_proceed"),
                abortGroupConfirmation =>
                {
                    if (abortGroupConfirmation)
                    {
                        androidBackWarningWasShown = true;
                        SendBackButtonPressed();
                        if (topicSelectionListWasActive)
                        {
                            RemoveTopicPage?.Invoke();
                        }
                    }
                });

            return true;
        }

        private async Task OniOSCancelClicked()
        {
            // The result is true when the user confirms the abort, and then the modal page is
            // popped.
            var tcs = new TaskCompletionSource<bool>();

            DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("common_label_attention"),
                Localize.GetString("group_confirmation_back_button_warning_msg"),
                Localize.GetString("group_confirmation_back_button_warning_abort"),
                Localize.GetString("group_confirmation_back_button_warning_proceed"),
                abortGroupConfirmation => { tcs.SetResult(abortGroupConfirmation); });

            bool result = await tcs.Task;

            if (result)
            {
                if (topicSelectionListWasActive)
                {
                    // RemoveTopicPage runs in a continuation, only after the pop has finished.
                    await Navigation.PopModalAsync().ContinueWith(p =>
                    {
                        RemoveTopicPage?.Invoke();
                    });
                }
                else
                {
                    await Navigation.PopModalAsync();
                }
            }
        }

        private void OnInstructorSelectionDone(ObservableCollection<RealmObject> selection)
        {
            // The badge shows the new count, or receives null when the view has no selection.
            BottomBar.SetBadge(userSelectionBottomBarIndex, UserSelectionContentView.SelectedUsers?.Count.ToString());

            if (UserSelectionContentView?.SelectedUsers is { })
            {
                viewModel.SelectedPersonsCount = UserSelectionContentView.SelectedUsers.Count;
                // The text is rebuilt from scratch. Each name is followed by a space and a line
                // break, so two users A and B give "A \nB \n".
                viewModel.Participants = string.Empty;

                foreach (RUsers rUser in UserSelectionContentView?.SelectedUsers.OfType<RUsers>())
                {
                    viewModel.Participants += $"{rUser.FullName} \n";
                }
            }
        }
    }
}
