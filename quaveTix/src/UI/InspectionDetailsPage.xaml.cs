/*
 * Shows one inspection and its checklist entries, lets the user pick standard objects, manage
 * attachments for three related objects, and upload the results. The constructor builds the view
 * model and overlays and leaves the page busy. OnAppearing does the one-time load and then
 * refreshes the attachment badge on every appearance. An upload sends the checklists first and the
 * inspection only if that succeeds, then any pending attachments for each of the three object ids.
 * The view model's IsBusy flag gates the bottom bar and attachment navigation, and
 * RefreshInspection swaps this page for a freshly downloaded copy.
 */
using Realms;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Manager.Api.Response;
using quaveTix.UI.Views.Attachments.AttachmentsOverviewList;
using quaveTix.UI.Views.CustomViews;
using quaveTix.UI.Views.Inspection.Details.Templates;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI
{
    public partial class InspectionDetailsPage : SEContentPage
    {
        /// <summary>
        /// Serves as the binding context and holds the inspection data, labels, busy state and the
        /// object ids that attachments are related to.
        /// </summary>
        InspectionDetailsViewModel viewModel;

        /// <summary>
        /// Set after the first successful pass of OnAppearing, so returning from a pushed page does
        /// not reload checklists, and result changes raised during setup are ignored.
        /// </summary>
        bool isPageInitialized;

        ListSelectionOverlayContentView listSelectionOverlayContentView;
        InfoOverlayView infoOverlayView;
        UserSelectionContentView userSelectionContentView;

        /// <summary>
        /// Index returned by BottomBar.AddItem, needed to address the badge later.
        /// </summary>
        int attachmentMenuItemIndex;

        /// <summary>
        /// Cached by UpdateAttachmentCount and reused in the action sheet labels, so they reflect
        /// the counts as of the last appearance.
        /// </summary>
        int attachmentCountInspection;
        int attachmentCountChecklistInspectionObject;
        int attachmentCountChecklistCategory;

        public InspectionDetailsPage(int inspectionId, bool forceDownload = false) : base(true, true)
        {
            InitializeComponent();

            HideConnectivityStatusToolbarItem();
            EnableQueueMessage(false);

            // RefreshInspection is handed over as a callback so the view model can ask the page to
            // rebuild itself with fresh data.
            viewModel = new InspectionDetailsViewModel(inspectionId, forceDownload, RefreshInspection);
            BindingContext = viewModel;

            // Both selection overlays share gridOverlay; the info overlay is only added to it
            // during an upload.
            listSelectionOverlayContentView = new ListSelectionOverlayContentView(gridOverlay);
            userSelectionContentView = new UserSelectionContentView(gridOverlay);
            infoOverlayView = new InfoOverlayView();
            infoOverlayView.SetRowSpan(2);

            // Checked date may not be later than today and next date not earlier; the validators
            // below repeat these checks.
            entryCheckedDate.SetMaxDate(DateTime.Today);
            entryNextDate.SetMinDate(DateTime.Today);

            SetupBottomBar();

            // Stays busy until OnAppearing finishes loading; the bottom bar's enabled state is
            // bound to IsNotBusy.
            viewModel.IsBusy = true;
        }

        private void SetupBottomBar()
        {
            // The badge starts at "0" until UpdateAttachmentCount runs on appearing.
            attachmentMenuItemIndex = BottomBar.AddItem("ic_attach_file_white", ShowChecklistAttachmentTypeSelection);
            BottomBar.AddBadge(attachmentMenuItemIndex, "0");

            BottomBar.AddAsyncItem("ic_check_black", OnUpload);
            BottomBar.SetBinding(BottomBarContentView.IsEnabledProperty, new Binding { Source = viewModel, Path = "IsNotBusy" });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The load is posted as an async lambda, so OnAppearing returns before loading
            // completes.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Checklists load only if the inspection loaded. On any failure the page pops
                // itself, leaving IsBusy true and isPageInitialized false.
                if (!isPageInitialized)
                {
                    var initializeSuccessful = await viewModel.LoadInspection();
                    if (initializeSuccessful)
                    {
                        initializeSuccessful = await viewModel.LoadChecklists();
                    }

                    if (!initializeSuccessful)
                    {
                        await Navigation.PopAsync();
                        return;
                    }

                    CreateChecklistContentViews();
                }

                // Runs on every appearance, so coming back from an attachment page updates the
                // badge.
                UpdateAttachmentCount();

                Title = viewModel.Title;
                viewModel.IsBusy = false;

                isPageInitialized = true;
            });
        }

        /// <summary>
        /// Counts attachments for the inspection, category and inventory object ids and sums them,
        /// e.g. 2 + 0 + 1 gives a badge of "3".
        /// </summary>
        private void UpdateAttachmentCount()
        {
            attachmentCountInspection = AttachmentManager.Instance.GetAttachmentsFromRelatedObjectId(viewModel.ObjectId).Count();
            attachmentCountChecklistCategory = AttachmentManager.Instance.GetAttachmentsFromRelatedObjectId(viewModel.CategoryObjectId).Count();
            attachmentCountChecklistInspectionObject = AttachmentManager.Instance.GetAttachmentsFromRelatedObjectId(viewModel.InventoryObjectId).Count();

            int attachmentCount = attachmentCountInspection + attachmentCountChecklistCategory + attachmentCountChecklistInspectionObject;
            BottomBar.SetBadge(attachmentMenuItemIndex, attachmentCount.ToString());
        }

        /// <summary>
        /// The view list is rebuilt from scratch, and all checklist property assignments happen
        /// inside one DBManager write block, as the other checklist updates on this page also do.
        /// </summary>
        private void CreateChecklistContentViews()
        {
            slChecklists.Children.Clear();

            DBManager.GetInstance().Write(() =>
            {
                foreach (var checklist in viewModel.Checklists)
                {
                    // These callbacks let each checklist view report back to this page.
                    checklist.OnStandardObjectSelectionTapped = OnStandardObjectSelectionTapped;
                    checklist.OnResultChanged = OnResultChanged;

                    checklist.Standard = checklist.ResultNormalObjectName;

                    // ResultValue is a string: min/max entries copy it unchanged, yes/no entries
                    // map "1" to true and anything else, null included, to false.
                    if (checklist.IsMinMaxType)
                    {
                        checklist.ResultMinMax = checklist.ResultValue;
                    }
                    else if (checklist.IsYesNoType)
                    {
                        checklist.ResultYesNo = checklist.ResultValue == "1";
                    }

                    var contentView = new InspectionChecklistContentView { BindingContext = checklist };
                    slChecklists.Children.Add(contentView);
                }
            });
        }

        /// <summary>
        /// A non-numeric or null category id skips the list entirely. Offline mode lists local
        /// RInspectionObject items, online mode RInspectionStandardObject items, and each gets its
        /// own handler because the item types differ.
        /// </summary>
        private void OnStandardObjectSelectionTapped(RInspectionChecklistDetail checklistDetail)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var realm = DBManager.GetInstance();
                realm.Write(() =>
                {
                    checklistDetail.IsStandardBusy = true;
                });

                if (int.TryParse(checklistDetail.TaskNormalCategoryId, out int taskNormalCategoryId))
                {
                    if (QueueManager.IsForcedOfflineModeOn())
                    {
                        var standardObjectsOffline = await viewModel.LoadStandardObjectsOffline(taskNormalCategoryId);
                        listSelectionOverlayContentView.InitializeAndShow(viewModel.LabelSelectStandardObject, standardObjectsOffline, (sender, eventArgs) =>
                        {
                            OnStandardObjectOfflineSelected(checklistDetail, eventArgs);
                        });
                    }
                    else
                    {
                        var standardObjectsOnline = await viewModel.LoadStandardObjectsOnline(taskNormalCategoryId);
                        listSelectionOverlayContentView.InitializeAndShow(viewModel.LabelSelectStandardObject, standardObjectsOnline, (sender, eventArgs) =>
                        {
                            OnStandardObjectOnlineSelected(checklistDetail, eventArgs);
                        });
                    }
                }

                // Cleared once the list has been shown, not when the user actually picks an item.
                realm.Write(() =>
                {
                    checklistDetail.IsStandardBusy = false;
                });
            });
        }

        /// <summary>
        /// Items that are not RInspectionObject are ignored.
        /// </summary>
        private void OnStandardObjectOfflineSelected(RInspectionChecklistDetail checklistDetail, SelectedItemChangedEventArgs eventArgs)
        {
            if (eventArgs.SelectedItem is RInspectionObject standardObject)
            {
                viewModel.UpdateChecklistStandardObject(checklistDetail, standardObject.Oid, standardObject.Desc, standardObject.InventarNr);
            }
        }

        /// <summary>
        /// Same as the offline handler, but for items loaded online.
        /// </summary>
        private void OnStandardObjectOnlineSelected(RInspectionChecklistDetail checklistDetail, SelectedItemChangedEventArgs eventArgs)
        {
            if (eventArgs.SelectedItem is RInspectionStandardObject standardObject)
            {
                viewModel.UpdateChecklistStandardObject(checklistDetail, standardObject.Oid, standardObject.Desc, standardObject.InventarNr);
            }
        }

        /// <summary>
        /// Only an invalid result changes IsDone, by clearing it; a valid result never sets it
        /// back.
        /// </summary>
        private void OnResultChanged(bool isValid)
        {
            if (isPageInitialized)
            {
                if (viewModel.IsDone && !isValid)
                {
                    viewModel.IsDone = false;
                }
            }
        }

        /// <summary>
        /// Both dates must validate, otherwise only a toast is shown. The 100 ms delay gives the
        /// wait overlay time to appear before the uploads start.
        /// </summary>
        async Task OnUpload()
        {
            if (entryCheckedDate.ValidateEntry() && entryNextDate.ValidateEntry())
            {
                if (!gridOverlay.Children.Contains(infoOverlayView))
                {
                    infoOverlayView.ViewModel.InfoText = viewModel.LabelPleaseWait;
                    gridOverlay.Children.Add(infoOverlayView);
                    await Task.Delay(100);
                }


                SamResponse checklistUploadResponse = await viewModel.UploadChecklists();
                // Seeded with the checklist response, so a failed checklist upload shows its own
                // message and the inspection upload is skipped.
                SamResponse inspectionUploadResponse = checklistUploadResponse;
                if (checklistUploadResponse.Success)
                {
                    inspectionUploadResponse = await viewModel.UploadInspection();
                }

                if (inspectionUploadResponse.Success)
                {
                    if (gridOverlay.Children.Contains(infoOverlayView))
                    {
                        gridOverlay.Children.Remove(infoOverlayView);
                    }

                    // The three objects are handled one after another, each only if it still has
                    // attachments that are not uploaded.
                    if (AttachmentManager.Instance.AreNotUploadedAttachmentsExistent(viewModel.ObjectId))
                    {
                        await AttachmentManager.Instance.UploadAttachments(viewModel.ObjectId, gridOverlay);
                    }
                    if (AttachmentManager.Instance.AreNotUploadedAttachmentsExistent(viewModel.CategoryObjectId))
                    {
                        await AttachmentManager.Instance.UploadAttachments(viewModel.CategoryObjectId, gridOverlay);
                    }
                    if (AttachmentManager.Instance.AreNotUploadedAttachmentsExistent(viewModel.InventoryObjectId))
                    {
                        await AttachmentManager.Instance.UploadAttachments(viewModel.InventoryObjectId, gridOverlay);
                    }

                    DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.LabelInfo, viewModel.LabelUploadSuccessful, viewModel.LabelOk, null, async confirmed =>
                    {
                        // ModulePage.GotRemoteData is cleared only after the user confirms, just
                        // before leaving the page.
                        ModulePage.GotRemoteData = false;
                        await Navigation.PopAsync();
                    });
                }
                // display error in case of failed result
                if (!inspectionUploadResponse.Success)
                {
                    DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.LabelError, inspectionUploadResponse.Message, viewModel.LabelOk);
                }

                // Also removes the overlay on the failure path, which skips the earlier removal.
                if (gridOverlay.Children.Contains(infoOverlayView))
                {
                    gridOverlay.Children.Remove(infoOverlayView);
                }
            }
            else
            {
                DependencyService.Get<IMessageHelper>().DisplayToast(viewModel.LabelMissingInput, true);
                return;
            }
        }

        /// <summary>
        /// Anything that is not a DateTime, null included, fails; only the date part is compared,
        /// so the time of day is ignored.
        /// </summary>
        public bool OnValidateCheckedDate(object value)
        {
            if (value is DateTime dateTime)
            {
                return dateTime.Date <= DateTime.Today;
            }
            return false;
        }

        /// <summary>
        /// Validation is skipped when the inspection was already done or the next date was set
        /// initially. An empty value is accepted; otherwise the date must be today or later, e.g.
        /// yesterday fails.
        /// </summary>
        bool OnValidateNextDate(object value)
        {
            if (viewModel.WasAlreadyDone || viewModel.WasNextDateInitialSet)
            {
                return true;
            }

            if (value == null)
            {
                return true;
            }
            else if (value is DateTime dateTime)
            {
                return dateTime.Date >= DateTime.Today;
            }
            return false;
        }

        /// <summary>
        /// Opens the attachment page for the inspection itself, without the type selection.
        /// </summary>
        void PushInspectionAttachmentPage()
        {
            PushAttachmentPage(AttachmentManager.InspectionRelationType);
        }

        /// <summary>
        /// Each label carries its count in parentheses and the list is sorted alphabetically, so
        /// the order depends on the label texts. The choice is matched back by label prefix.
        /// </summary>
        void ShowChecklistAttachmentTypeSelection()
        {
            var types = new List<string>
            {
                $"{viewModel.LabelInspection} ({attachmentCountInspection})",
                $"{viewModel.LabelChecklistOptionInspectionObject} ({attachmentCountChecklistInspectionObject})",
                $"{viewModel.LabelChecklistOptionCategory} ({attachmentCountChecklistCategory})"
            };
            types.Sort();

            DependencyService.Get<IMessageHelper>().DisplayActionSheet(viewModel.LabelSelectAttachmentType, viewModel.LabelCancel, null, types.ToArray(), (o) =>
            {
                OnChecklistAttachmentTypeSelected(o);
            });
        }

        private void OnChecklistAttachmentTypeSelected(string type)
        {
            // Cancel or an empty choice does nothing.
            if (string.IsNullOrWhiteSpace(type))
            {
                return;
            }

            // Checked in this order, so if one label were a prefix of another, the earlier branch
            // would win.
            if (type.StartsWith(viewModel.LabelInspection))
            {
                PushAttachmentPage(AttachmentManager.InspectionRelationType);
            }
            else if (type.StartsWith(viewModel.LabelChecklistOptionInspectionObject))
            {
                PushAttachmentPage(AttachmentManager.InspectionChecklistInventoryRelationType);
            }
            else if (type.StartsWith(viewModel.LabelChecklistOptionCategory))
            {
                PushAttachmentPage(AttachmentManager.InspectionChecklistCategoryRelationType);
            }
        }

        /// <summary>
        /// Ignored while busy. IsBusy is set here and not cleared after the push; OnAppearing
        /// clears it when this page shows again.
        /// </summary>
        private void PushAttachmentPage(string relationType)
        {
            if (!viewModel.IsBusy)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    viewModel.IsBusy = true;
                    await Task.Delay(100);

                    int id = 0;
                    string objectId = string.Empty;
                    Type objectType = null;

                    // Maps the relation type to the id, object id and stored type that the
                    // attachment page needs.
                    if (relationType == AttachmentManager.InspectionRelationType)
                    {
                        id = viewModel.Id;
                        objectId = viewModel.ObjectId;
                        objectType = typeof(RInspectionDetails);
                    }
                    else if (relationType == AttachmentManager.InspectionChecklistCategoryRelationType)
                    {
                        id = viewModel.CategoryId;
                        objectId = viewModel.CategoryObjectId;
                        objectType = typeof(RInspectionChecklistDetail);
                    }
                    else if (relationType == AttachmentManager.InspectionChecklistInventoryRelationType)
                    {
                        id = viewModel.InventoryId;
                        objectId = viewModel.InventoryObjectId;
                        objectType = typeof(RInspectionChecklistDetail);
                    }

                    // A zero id or a blank object id means the related object is not available, so
                    // navigation is aborted and the busy state is reset.
                    if (id == 0 || string.IsNullOrWhiteSpace(objectId) || objectType == null)
                    {
                        viewModel.IsBusy = false;
                        return;
                    }

                    var list = AttachmentManager.Instance.GetAttachmentsFromRelatedObjectId(objectId).ToList();

                    var page = new AttachmentOverviewListPage(list, typeof(RAttachment), id, relationType, objectType, objectId) { IsReadOnly = false };
                    await Navigation.PushAsync(page);
                });
            }
        }

        void OnCheckUserTapped(object sender, EventArgs eventArgs)
        {
            // The last argument tells the view whether a check user is optional.
            userSelectionContentView.Show(viewModel.OnCheckUserSelected,
                UserSelectionContentView.SelectionFilter.Restricted,
                UserManager.UserType.Internal,
                !viewModel.IsCheckUserRequired);
        }

        private void OnNextDateFocused(object sender, EventArgs eventArgs)
        {
            // Only a read-only next date entry triggers the update when focused.
            if (entryNextDate.IsReadOnly is bool readOnly && readOnly)
            {
                viewModel.UpdateNextDate(true);
            }
        }

        /// <summary>
        /// Pushes a new page with forceDownload set and then removes this one, so back navigation
        /// skips the stale page.
        /// </summary>
        private void RefreshInspection()
        {
            Device.BeginInvokeOnMainThread(async() =>
            {
                var page = new InspectionDetailsPage(viewModel.Id, true);
                await Navigation.PushAsync(page);
                page.Navigation.RemovePage(this);
            });
        }
    }
}
