/*
 * Lists file attachments in a Xamarin.Forms page and lets the user add, open, download, rename,
 * delete or forward them to other pages. Each constructor calls Init, which builds the view model,
 * toolbar and bottom bar and records the mode. In "all attachments" mode the list shows temporary
 * database records, and new files are stored unrelated. In "specific" mode the caller passes in
 * records, and new files are tied to a parent object and reported through
 * AttachmentChangedCallback. Photo mode is a variant of specific mode: it holds one photo and
 * passes its path to a callback when the user accepts it.
 */
using quaveTix.Core;
using quaveTix.HelperModel;
using quaveTix.Manager;
using quaveTix.Manager.data;
using quaveTix.Models.Labels;
using quaveTix.UI.Helper;
using quaveTix.UI.ViewModel;
using quaveTix.UI.ViewModel.TerminalMode;
using quaveTix.UI.Views.CustomViews;
using quaveTix.UI.Views.Measures;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Threading.Tasks;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using LocalizationPortableLib;
using System.Text.RegularExpressions;

namespace quaveTix.UI.Views.Attachments.AttachmentsOverviewList
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttachmentOverviewListPage : SEContentPage
    {
        /// <summary>
        /// Mode values stored in _currentMode and pageMode: 0 lists the temporary records loaded
        /// from the database, 1 lists the records given to a constructor and ties new files to a
        /// parent.
        /// </summary>
        public const int MODE_ALL_ATTACHMENTS = 0;
        public const int MODE_SHOW_SPECIFIC_ATTACHMENTS = 1;

        /// <summary>
        /// Static, so every instance shares one value; the last page to call Init or OnAppearing
        /// sets it. HandleFileSelectionFromDevice and the action sheets branch on this field, not
        /// on pageMode.
        /// </summary>
        private static int _currentMode = 0;
        private static bool _isSelectionModeEnabled = false;

        /// <summary>
        /// Read-only views of the shared static state, for code outside this page.
        /// </summary>
        public static int CurrentMode { get => _currentMode; }
        public static bool IsSelectionModeEnabled { get => _isSelectionModeEnabled; }

        /// <summary>
        /// Maps attachment ObjectId to its stored local path. Used to reject a file that was
        /// already picked, to report the current set through OnFilesSelectedOrChanged, and in photo
        /// mode to hold the single current photo.
        /// </summary>
        private readonly Dictionary<string, string> specificAttachments = new Dictionary<string, string>();
        /// <summary>
        /// Records handed to a constructor; the rename branch rebuilds the list from them. Files
        /// added or deleted on this page do not change this list.
        /// </summary>
        private readonly List<RAttachment> attachments = new List<RAttachment>();
        /// <summary>
        /// HandleRemoteDelete asks the server to delete only when this equals typeof(RAttachment);
        /// the photo-mode constructor leaves it null.
        /// </summary>
        private readonly Type typeOfAttachment;
        private readonly string relatedType;
        private readonly Type relatedClassType;
        private readonly string relatedObjectId;
        /// <summary>
        /// Written as RelatedId on records added in specific mode; stays 0 for constructors that
        /// take no id.
        /// </summary>
        private readonly int idOfParentObject;

        /// <summary>
        /// Read each time an action sheet is built: when true, the delete button is passed as null
        /// and not shown.
        /// </summary>
        private bool isReadOnlyModeEnabled;

        /// <summary>
        /// Setting this after construction changes the delete option only; the bottom bar was
        /// already built or skipped in Init.
        /// </summary>
        public bool IsReadOnly
        {
            get => isReadOnlyModeEnabled;
            set => isReadOnlyModeEnabled = value;
        }
        /// <summary>
        /// Set by OnPhotoAccepted so that OnDisappearing keeps the accepted photo instead of
        /// calling DeleteUnusedPhotos.
        /// </summary>
        private bool wasPhotoAccepted;
        /// <summary>
        /// Per-instance copy of the mode, copied back into the shared _currentMode each time the
        /// page appears.
        /// </summary>
        private int pageMode;

        private int fileSelectionBottomBarIndex;
        private int doPhotoBottomBarIndex;
        private int photoAcceptedBottomBarIndex;

        /// <summary>
        /// Created in Init; every constructor calls Init before touching the view model.
        /// </summary>
        private AttachmentOverviewViewModel viewModel;
        /// <summary>
        /// Stays null in photo mode, because InitToolbarButton returns before creating it.
        /// </summary>
        private ToolbarItem multiSelectionToolbarItem = null;
        /// <summary>
        /// Given the file path of the accepted photo, as resolved by
        /// AttachmentManager.GetAttachmentFilePath.
        /// </summary>
        private Action<string> onPhotoAccepted;

        /// <summary>
        /// Called after an add (with all current keys) and after deletions (with the remaining
        /// keys). In photo mode it enables the accept button only while at least one id is present.
        /// When a related object id was given, it looks up each id and re-links the found records
        /// to that object.
        /// </summary>
        private void OnFilesSelectedOrChanged(List<string> attachmentObjectsIds)
        {
            if (viewModel.IsPhotoModeEnabled)
            {
                // Example: after deleting the only photo, the list is empty, so the check item is
                // disabled again.
                BottomBar.EnableItem(photoAcceptedBottomBarIndex, attachmentObjectsIds != null && attachmentObjectsIds.Any());
            }

            // relatedObjectId is set only by the constructor that takes relatedClassType, so other
            // modes skip the re-linking.
            if (!String.IsNullOrWhiteSpace(relatedObjectId) && attachmentObjectsIds != null)
            {
                List<RAttachment> preparedAttachments = new List<RAttachment>();

                foreach (var objectId in attachmentObjectsIds)
                {
                    // Ids with no matching record are skipped instead of stopping the loop.
                    var att = AttachmentManager.Instance.GetAttachmentFromObjectId(objectId);
                    if (att != null)
                    {
                        preparedAttachments.Add(att);
                    }
                }

                // Receives the related object id, class type and relation type together, so
                // records added here are tied to the same parent as the ones passed in.
                AttachmentManager.Instance.AssignRelatedObjectIdToAttachments(preparedAttachments, relatedObjectId, relatedClassType, relatedType);
            }
        }


        /// <summary>
        /// Gets or sets method that is called if any change to the attachment has been done. (New file added, Existing file removed)
        /// Means if any attachments has been added/removed on this page
        /// return param1 = (is any file selected/an attachment file still exists) and param2 = objectId(optional)
        /// </summary>
        /// <value>The attachment changed callback.</value>
        public Action<bool, string> AttachmentChangedCallback { get; set; }

        /// <summary>
        /// Invoked after the modal Close button has popped the page.
        /// </summary>
        public Action PagePopListener { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:quaveTix.UI.Views.Attachments.AttachmentsOverviewList.AttachmentOverviewList"/> class.
        /// This is for TemPath
        /// Used in customer suggestions and incident management to allow users to add Attachments.
        /// </summary>
        private AttachmentOverviewListPage(bool readOnlyMode = false, bool isModalPage = false) : base(true, true)
        {
            // Init must run first, because it calls InitializeComponent and creates the view model
            // that the rest of the page uses.
            Init(MODE_ALL_ATTACHMENTS, readOnlyMode, isModalPage, false);
            // Marks these records as server-side attachments, so deleting one also calls
            // viewModel.DeleteAttachment.
            typeOfAttachment = typeof(RAttachment);
            // Records saved in this mode get this relation type and RelatedId 0, which is exactly
            // what LoadPhotosFromFileSystem queries for.
            relatedType = "app_common_temp";
        }

        /// <summary>
        /// Creates a new Instance of AttachmentOverviewListPage in File selection mode, used for suggestions
        /// and incident management.
        /// </summary>
        /// <param name="fileInfoHolder">Optional file to be attached.</param>
        public static AttachmentOverviewListPage Create(FileInfoHolder fileInfoHolder = null)
        {
            // Uses the private constructor: read-only off, not modal, mode MODE_ALL_ATTACHMENTS.
            AttachmentOverviewListPage page = new AttachmentOverviewListPage();

            // If the file is coming from an external source (eg. sent via WhatsApp)
            if (fileInfoHolder != null)
            {
                // Copy the file to our private folder/internal storage and add it
                page.InitFile(fileInfoHolder);
            }

            // Runs after InitFile. A file stored by InitFile is already in the database as a
            // temporary record, so the reload clears the list and shows it once, read back from
            // the database.
            page.LoadPhotosFromFileSystem();
            return page;
        }

        /// <summary>
        /// Passes the external file through the same storage path as a picked or photographed file.
        /// </summary>
        private void InitFile(FileInfoHolder fileInfoHolder)
        {
            HandleFileSelectionFromDevice(fileInfoHolder.Data, fileInfoHolder.FileName, fileInfoHolder.Extension);
        }

        /// <summary>
        /// Creates base setup, independent from mode
        /// </summary>
        private void Init(int mode, bool readOnlyMode, bool isModalPage, bool isPhotoModeEnabled)
        {
            // Creates the XAML elements (gridOverlay, BottomBar, listview_attachments, grid_root)
            // that later steps use.
            InitializeComponent();
            HideConnectivityStatusToolbarItem();

            this.isReadOnlyModeEnabled = readOnlyMode;
            Title = Localize.GetString("common_label_attachments");
            viewModel = new AttachmentOverviewViewModel();
            BindingContext = viewModel;
            // Must be set before InitToolbarButton and SetupBottomBar, because both read
            // IsPhotoModeEnabled to decide which buttons to build.
            viewModel.IsPhotoModeEnabled = isPhotoModeEnabled;

            InitToolbarButton(isModalPage);

            // Read-only pages get no bottom bar, so they offer no way to add files.
            if (!readOnlyMode)
            {
                SetupBottomBar();
            }
            else
            {
                // Without the bottom bar, the overlay's row span is set to 1 instead.
                Grid.SetRowSpan(gridOverlay, 1);
            }

            // Both the shared static and the per-instance copy are set, so OnAppearing can restore
            // this page's mode after another page has changed it.
            _currentMode = mode;
            pageMode = mode;
        }

        /// <summary>
        /// Adds the gallery/file item and the camera item. In photo mode it also adds a check item,
        /// which starts disabled and is enabled by OnFilesSelectedOrChanged once a photo exists.
        /// </summary>
        private void SetupBottomBar()
        {
            BottomBar.AddItem("ic_photo_library_white_24dp", FileOpenSelected);
            // Registered as an async item because DoPhoto awaits the camera.
            BottomBar.AddAsyncItem("ic_add_a_photo_white_24dp", DoPhoto);

            if (viewModel.IsPhotoModeEnabled)
            {
                // The returned index is kept so OnFilesSelectedOrChanged can enable and disable
                // this item later.
                photoAcceptedBottomBarIndex = BottomBar.AddItem("ic_check_white_24dp", OnPhotoAccepted);
                BottomBar.DisableItem(photoAcceptedBottomBarIndex);
            }
        }

        /// <summary>
        /// Instantiate attachment overview list for TemPath
        /// </summary>
        public AttachmentOverviewListPage(string relatedId, Action<string> onPhotoAccepted, bool isModalPage = false) : base(true, true)
        {
            // Fields are assigned before Init; the relation type is the photo relation type, and
            // no parent id or attachment type is set.
            this.relatedType = AttachmentManager.PhotoRelationType;
            // Photo mode starts with an empty list; photos are added only through
            // HandleFileSelectionFromDevice.
            this.attachments = new List<RAttachment>();
            this.onPhotoAccepted = onPhotoAccepted;

            // Passing true enables photo mode, so no select toolbar item is created and the accept
            // button is added.
            Init(MODE_SHOW_SPECIFIC_ATTACHMENTS, false, isModalPage, true);
            // Set after Init because Init creates the view model. New photo records copy this id
            // into RelatedObjectId.
            viewModel.RelatedObjectId = relatedId;
        }

        /// <summary>
        /// Instantiate attachment overview list for actions with link
        /// </summary>
        public AttachmentOverviewListPage(List<RAttachment> attachments,
                                          Type type,
                                          int id,
                                          string relatedType,
                                          bool readOnlyMode = false,
                                          bool isModalPage = false) : base(true, true)
        {
            // Fields are assigned before Init; the list is then filled from the given records.
            this.typeOfAttachment = type;
            this.relatedType = relatedType;
            this.idOfParentObject = id;
            this.attachments = attachments;

            Init(MODE_SHOW_SPECIFIC_ATTACHMENTS, readOnlyMode, isModalPage, false);

            // Each record goes both into specificAttachments, for duplicate checks, and into the
            // visible list. Dictionary.Add throws ArgumentException if two records share an
            // ObjectId.
            foreach (var attachment in attachments)
            {
                specificAttachments.Add(attachment.ObjectId, attachment.LocalPath);
                viewModel.AddItemFromFolder(attachment.LocalPath, attachment.Title, attachment.GaId, attachment.ObjectId);
            }
        }

        /// <summary>
        /// Instantiate attachment overview list for actions with link
        /// </summary>
        public AttachmentOverviewListPage(List<RAttachment> attachments,
                                        Type type,
                                        int id,
                                        string relatedType,
                                        Type relatedClassType,
                                        string relatedObjectId,
                                        bool readOnlyMode = false,
                                        bool isModalPage = false) : base(true, true)
        {
            // Same as the constructor above, plus the related class type and object id that
            // OnFilesSelectedOrChanged uses to re-link records after each change.
            this.typeOfAttachment = type;
            this.relatedType = relatedType;
            this.relatedClassType = relatedClassType;
            this.relatedObjectId = relatedObjectId;
            this.idOfParentObject = id;
            this.attachments = attachments;

            Init(MODE_SHOW_SPECIFIC_ATTACHMENTS, readOnlyMode, isModalPage, false);

            foreach (var attachment in attachments)
            {
                specificAttachments.Add(attachment.ObjectId, attachment.LocalPath);
                viewModel.AddItemFromFolder(attachment.LocalPath, attachment.Title, attachment.GaId, attachment.ObjectId);
            }
        }

        /// <summary>
        /// Resets the shared selection flag for the new page. In photo mode it adds no toolbar
        /// items; otherwise it adds the select toggle and, for modal pages, a Close item.
        /// </summary>
        private void InitToolbarButton(bool isModalPage)
        {
            _isSelectionModeEnabled = false;

            // Photo mode gets no multi-selection and no Close item, even when shown modally.
            if (viewModel.IsPhotoModeEnabled)
            {
                return;
            }

            multiSelectionToolbarItem = new ToolbarItem()
            {
                Priority = 0,
                Text = Localize.GetString("common_label_select"),
                Command = new Command(ToggleMultiSelectionHandler)
            };
            ToolbarItems.Add(multiSelectionToolbarItem);


            if (isModalPage)
            {
                ToolbarItem CloseText = new ToolbarItem()
                {
                    Priority = 1,
                    Text = Localize.GetString("Close"),
                    Command = new Command(async () =>
                    {
                        // The listener runs only after the modal pop has finished.
                        await Navigation.PopModalAsync();
                        PagePopListener?.Invoke();
                    })
                };
                ToolbarItems.Add(CloseText);
            }
        }

        /// <summary>
        /// Restores this page's mode into the shared static, then makes sure the picture folder
        /// exists before any file is written to it.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            _currentMode = pageMode;

            // This provides a public file directory, where all the pictures are saved publicly
            string destinationPath = CameraHelper.GetPictureFolderPath();

            // If creating the folder fails, the error message is shown as a toast and the page
            // stays open; later writes into that folder can then fail with an IOException.
            if (!Directory.Exists(destinationPath))
            {
                try
                {
                    Directory.CreateDirectory(destinationPath);
                }
                catch (Exception ex)
                {
                    DependencyService.Get<IMessageHelper>().DisplayToast(ex.Message, true);
                }
            }
        }

        /// <summary>
        /// Clears every toolbar item, including the select toggle and Close, so multi-selection is
        /// no longer reachable afterwards.
        /// </summary>
        public void RemoveToolbarItems()
        {
            ToolbarItems.Clear();
        }

        /// <summary>
        /// In photo mode, leaving without accepting asks the view model to delete the photos it
        /// considers unused.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (viewModel.IsPhotoModeEnabled && !wasPhotoAccepted)
            {
                viewModel.DeleteUnusedPhotos();
            }
        }

        /// <summary>
        /// This method loads all temporary attachments that are not yet related to any object
        /// and shows them in the list.
        /// </summary>
        private void LoadPhotosFromFileSystem()
        {
            // Temporary records are those with RelatedId 0 and relation type "app_common_temp",
            // the values written by HandleFileSelectionFromDevice in all-attachments mode.
            var attachments = DBManager.GetInstance().All<RAttachment>().Where(arg =>
                arg.RelatedId == 0 &&
                arg.RelatedType == "app_common_temp");

            // The list is cleared only when records exist, so with no records the current list
            // entries stay.
            if (attachments.Any())
            {
                viewModel.AttachmentListItems.Clear();
                foreach (var item in attachments)
                {
                    viewModel.AddItemFromFolder(item.LocalPath, item.Title, 0, item.ObjectId);
                }
            }

            // Computed from the list contents, not from the query, so it also reflects items that
            // were kept.
            viewModel.AreAttachmentsAvailable = viewModel.AttachmentListItems.Any();
        }

        /// <summary>
        /// Sets the busy flag while the camera is open. A null result (for example, the user
        /// cancelled) adds nothing.
        /// </summary>
        private async Task DoPhoto()
        {
            viewModel.IsBusy = true;

            var takenPhoto = await CameraHelper.TakePhoto();

            if (takenPhoto != null)
            {
                HandleFileSelectionFromDevice(takenPhoto.Data, takenPhoto.FileName, takenPhoto.Extension);
            }

            viewModel.IsBusy = false;
        }

        /// <summary>
        /// Shows the chooser only if storage permission is granted; a denial does nothing.
        /// </summary>
        private void FileOpenSelected()
        {
            DependencyService.Get<Interfaces.IPermissionHelper>().RequestStoragePermission((granted, error) =>
            {
                if (granted)
                {
                    PerformFileOpenSelection();
                }
            });
        }

        /// <summary>
        /// Builds the chooser options. Photo mode never offers the generic file option, and
        /// addCameraOption appends "take photo". Example: photo mode with the camera option gives
        /// image and take photo.
        /// </summary>
        public void PerformFileOpenSelection(bool addCameraOption = false)
        {
            List<string> actionSheetOptions = new List<string>();

            if (addCameraOption)
            {
                actionSheetOptions.Add(Localize.GetString("common_label_image"));
                if (!viewModel.IsPhotoModeEnabled)
                {
                    actionSheetOptions.Add(Localize.GetString("common_label_file"));
                }
                actionSheetOptions.Add(Localize.GetString("quickstart_menu_take_photo"));
            }
            else
            {
                actionSheetOptions.Add(Localize.GetString("common_label_image"));
                if (!viewModel.IsPhotoModeEnabled)
                {
                    actionSheetOptions.Add(Localize.GetString("common_label_file"));
                }
            }

            // The chosen text comes back to OnOpenFileSelectionComplete, which compares it with
            // the same localized labels.
            DependencyService.Get<Core.IMessageHelper>().DisplayActionSheet(
                Localize.GetString("common_label_please_choose"),
                Localize.GetString("Cancel"),
                null,
                actionSheetOptions.ToArray(),
                OnOpenFileSelectionComplete
            );
        }

        /// <summary>
        /// Called when the user has selected an option from an <see cref="ActionSheet"/> that was displayed to select the type of file to attach.
        /// </summary>
        /// <param name="result">Result.</param>
        private async Task OnOpenFileSelectionComplete(string result)
        {
            // Cancel or any text that matches none of the three labels does nothing.
            if (result == Localize.GetString("common_label_image"))
            {
                await SelectImageFromDevice();
            }
            else if (result == Localize.GetString("common_label_file"))
            {
                await SelectFileFromDevice();
            }
            else if (result == Localize.GetString("quickstart_menu_take_photo"))
            {
                await DoPhoto();
            }
        }

        /// <summary>
        /// Picked files without data are ignored.
        /// </summary>
        private async Task SelectFileFromDevice()
        {
            FileInfoHolder filePicked = await DependencyService.Get<Interfaces.IFilePicker>().GetFileStreamAsync();
            if (filePicked?.Data != null)
            {
                HandleFileSelectionFromDevice(filePicked.Data, filePicked.FileName, filePicked.Extension);
            }
        }

        /// <summary>
        /// Same as SelectFileFromDevice, but using the image picker.
        /// </summary>
        private async Task SelectImageFromDevice()
        {
            FileInfoHolder filePicked = await DependencyService.Get<Interfaces.IFilePicker>().GetImageStreamAsync();
            if (filePicked?.Data != null)
            {
                HandleFileSelectionFromDevice(filePicked.Data, filePicked.FileName, filePicked.Extension);
            }
        }

        /// <summary>
        /// When the user selects a file from the Device this methods is called.
        /// Checks if the file exists, copies it to our private subfolder and
        /// also uses it when the user selects 'take photo' from the action sheet.
        /// Also checks whether the file wasn't selected/attached yet.
        /// </summary>
        /// <param name="bytes">File content.</param>
        private void HandleFileSelectionFromDevice(byte[] bytes, string filename, string extension)
        {
            // Stores the bytes under a name built from their MD5 hash, rejects a path already in
            // specificAttachments, writes a database record whose fields depend on the mode, and
            // adds the item to the list. Only IOException is caught and shown as a toast.
            try
            {
                // Without an extension nothing is stored, and a fixed message is shown instead.
                if (!string.IsNullOrWhiteSpace(extension))
                {
                    var fullPath = String.Empty;

                    // Naming by content hash means identical bytes always map to the same path,
                    // whatever the original file name.
                    var contentMD5 = RAttachment.MD5(bytes);

                    var prefixPath = CameraHelper.GetPictureFolderPath();
                    // Example with hash H: extension ".jpg" gives H.jpg, and "jpg" gives H + "." +
                    // "jpg", so both forms end up as H.jpg in the picture folder.
                    if (extension.StartsWith(".", StringComparison.Ordinal))
                    {
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            // On Android the prefix and name are joined by plain concatenation;
                            // other platforms use Path.Combine.
                            fullPath = prefixPath + contentMD5 + extension;
                        }
                        else
                        {
                            fullPath = Path.Combine(prefixPath, contentMD5 + extension);
                        }
                    }
                    else
                    {
                        fullPath = Path.Combine(prefixPath, contentMD5 + "." + extension);
                    }

                    // An existing file with the same hash is not rewritten, because it already
                    // holds the same content.
                    if (!File.Exists(fullPath))
                    {
                        File.WriteAllBytes(fullPath, bytes);
                    }

                    // This compares the full path before it is shortened on iOS below; a repeat
                    // pick shows a toast and adds no record.
                    if (specificAttachments.ContainsValue(fullPath))
                    {
                        DependencyService.Get<IMessageHelper>().DisplayToast(Localize.GetString("attachments_overview_page_file_already_selected"), true);
                        return;
                    }

                    // Save filepath inside the UI
                    string guid = Guid.NewGuid().ToString();

                    //File exists and wasn't added to the list yet
                    if (_currentMode == MODE_SHOW_SPECIFIC_ATTACHMENTS)
                    {
                        // Specific mode: the record gets the parent id and relation type, and in
                        // photo mode the related object id.
                        var realm = DBManager.GetInstance();
                        // On iOS only the file name is stored; DeleteFiles joins it with the
                        // documents path again when deleting.
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            fullPath = Path.GetFileName(fullPath);
                        }

                        // Add is called with true as its second argument, inside a write
                        // transaction, using a new GUID as ObjectId.
                        realm.Write(() =>
                        {
                            realm.Add<RAttachment>(new RAttachment
                            {
                                ObjectId = guid,
                                Title = filename,
                                Hash = contentMD5,
                                RelatedId = idOfParentObject,
                                RelatedType = relatedType,
                                RelatedObjectId = viewModel.IsPhotoModeEnabled ? viewModel.RelatedObjectId : null,
                                LocalPath = fullPath,
                                ExtensionUnsafe = extension
                            }, true);
                        });

                        // Clearing before the add keeps exactly one entry, which OnPhotoAccepted
                        // reads as the current photo.
                        if (viewModel.IsPhotoModeEnabled)
                        {
                            //Photo Mode only allows one attachment at a time.
                            specificAttachments.Clear();
                        }

                        // The key is the new GUID; the value is the stored path (only the file
                        // name on iOS).
                        specificAttachments.Add(guid, fullPath);
                        // Passes all current keys, so the accept button and related-object links
                        // reflect the full set after this add.
                        OnFilesSelectedOrChanged(specificAttachments.Select(p => p.Key).ToList());
                        // Reports true with the new id; the all-attachments branch below does not
                        // invoke this callback.
                        AttachmentChangedCallback?.Invoke(true, guid);
                    }
                    else
                    {
                        //In this case we have to add always at the same folder
                        //and also want to check for an available Attachment with
                        //the same path
                        var realm = DBManager.GetInstance();
                        // Same iOS shortening as in specific mode, so both modes store paths in
                        // the same form.
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            fullPath = Path.GetFileName(fullPath);
                        }

                        // All-attachments mode: RelatedId 0 and the temporary relation type make
                        // the record show up in LoadPhotosFromFileSystem.
                        realm.Write(() =>
                        {
                            realm.Add<RAttachment>(new RAttachment
                            {
                                ObjectId = guid,
                                Title = filename,
                                Hash = contentMD5,
                                RelatedId = 0,
                                RelatedType = relatedType,
                                LocalPath = fullPath,
                                ExtensionUnsafe = extension
                            }, true);
                        });
                    }

                    // Android list items get the full path, other platforms only the file name;
                    // the final true argument is passed only for newly added files.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        viewModel.AddItemFromFolder(fullPath, filename, 0, guid, true);
                    }
                    else
                    {
                        viewModel.AddItemFromFolder(Path.GetFileName(fullPath), filename, 0, guid, true);
                    }
                }
                else
                {
                    DependencyService.Get<IMessageHelper>().DisplayToast("Could not get file extension", true);
                }
            }
            catch (IOException ex)
            {
                // The exception is logged in full, and only its message is shown to the user.
                Logger.WriteLine($"copy to private folder: {ex}");
                DependencyService.Get<IMessageHelper>().DisplayToast(ex.Message, true);
            }
        }

        /// <summary>
        /// Looks up the single current photo's record, resolves its file path, passes that path to
        /// the callback, marks the photo as accepted and pops the page. With no photo or no record
        /// it does nothing.
        /// </summary>
        private void OnPhotoAccepted()
        {
            // Takes the record of the photo currently held in specificAttachments, which in photo
            // mode is the most recently taken one.
            var photoId = specificAttachments.Keys.FirstOrDefault();
            var photoAttachment = photoId == null ? null : DBManager.GetInstance().Find<RAttachment>(photoId);
            if (photoAttachment != null)
            {
                string directory = AttachmentManager.Instance.GetAttachmentFilePath(photoAttachment);

                onPhotoAccepted?.Invoke(directory);
                // Set before the page is popped, so OnDisappearing sees it and keeps the photo.
                wasPhotoAccepted = true;
                Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Method to handle the different selection scenarios?
        ///     - Single attachment info selected/tapped
        ///     - OR selection mode active and currently select/deselect only specified attachment
        /// </summary>
        /// <param name="sender">default callback param</param>
        /// <param name="e">default callback param</param>
        private void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // While selection mode is active, a tap toggles the item's selection; otherwise it
            // opens the single-item action sheet.
            if (e.Item is AttachmentOverviewViewModel.AttachmentItem item)
            {
                // ignore single touch selection if selection mode is active
                //      perform selection and trigger state change
                if (item.IsSelectionModeActive)
                {
                    item.IsSelected = !item.IsSelected;
                }
                else
                {
                    // since only one item has been touched, show action sheet for single selection mode.
                    ShowOptionsActionSheetForSingleSelection(item);
                }
            }
        }

        /// <summary>
        /// Builds options from the shared mode, user rights, license settings and item state. It
        /// then shows a sheet whose chosen text is matched against the same localized labels to run
        /// download, open, delete, forward or rename.
        /// </summary>
        private void ShowOptionsActionSheetForSingleSelection(AttachmentOverviewViewModel.AttachmentItem item)
        {
            // Callback invoked when the file has been downloaded.
            Action<Dictionary<string, string>> onDownloadedAction = null;

            var actionSheetOptions = new List<string>();
            string deleteActionLabel;

            // All-attachments mode offers open, open-with on iOS for non-links, and forwarding to
            // a measure, quick entry or suggestion.
            if (_currentMode == MODE_ALL_ATTACHMENTS)
            {
                actionSheetOptions.Add(Localize.GetString("attachments_overview_page_action_sheet_open_file"));

                if (Device.RuntimePlatform == Device.iOS && !item.IsLink)
                {
                    // Add the "open with" only to iOS devices and don't show it for links.
                    actionSheetOptions.Add(Localize.GetString("attachments_overview_page_action_sheet_open_file_in"));
                }

                // Measure creation requires the "urEditMeasure" right.
                if (UserRightManager.HasRight("urEditMeasure", false))
                {
                    actionSheetOptions.Add(Localize.GetString("attachments_overview_page_action_sheet_create_measure"));
                }

                // Quick entry requires the accident license setting to be exactly "true" and both
                // IncidentManagementManager checks to pass.
                if (SettingManager.GetValue("accidentLicense", "").Equals("true") &&
                    IncidentManagementManager.Instance.IsQuickEntryAllowed() &&
                    IncidentManagementManager.Instance.AreQuickEntryAttachmentsAllowed()
                )
                {
                    actionSheetOptions.Add(LabelManager.Instance.GetLabel<RIncidentLabels>("accFastEntryWindowTitle", false));
                }

                if(SettingManager.GetValue("suggestionLicense", "").Equals("true") && SuggestionManager.Instance.IsSuggestionAccessEnabled())
                {
                    actionSheetOptions.Add(LabelManager.Instance.GetLabel<RSuggestionLabels>("UserCenterQSNewSuggestion", false));
                }
            }
            else if (_currentMode == MODE_SHOW_SPECIFIC_ATTACHMENTS)
            {
                // A missing, non-link file can only be downloaded, and only when forced offline
                // mode is off; offline, only cancel and delete remain.
                if (!item.IsLink && item.NotFound)
                {
                    if(!QueueManager.IsForcedOfflineModeOn())
                        actionSheetOptions.Add(Localize.GetString("common_label_download"));
                }
                else
                {
                    actionSheetOptions.Add(Localize.GetString("attachments_overview_page_action_sheet_open_file"));

                    // Terminal mode also hides open-with in specific mode.
                    if (Device.RuntimePlatform == Device.iOS && !item.IsLink && !GlobalSettings.Instance.IsTerminalModeOn)
                    {
                        // Add the "open with" only to iOS devices and don't show it for links.
                        actionSheetOptions.Add(Localize.GetString("attachments_overview_page_action_sheet_open_file_in"));
                    }
                }
            }

            deleteActionLabel = Localize.GetString("attachments_overview_page_action_sheet_delete_file");

            // For measure relation types, a user without the edit right gets no delete button.
            if (AttachmentManager.MeasureAttachmentRelationTypes.ContainsValue(relatedType)
             && !UserRightManager.HasRight("urEditMeasure", false))
            {
                deleteActionLabel = null;

                actionSheetOptions.Remove(Localize.GetString("attachments_overview_page_action_sheet_rename_file"));
            }

            // The delete label goes in the destructive-button slot, which is null when read-only
            // or when the right is missing.
            DependencyService.Get<IMessageHelper>().DisplayActionSheet(
                item.FileNameLabel,
                Localize.GetString("Cancel"),
                isReadOnlyModeEnabled ? null : deleteActionLabel,
                actionSheetOptions.ToArray(),
                async (actionSheetSelection) =>
                {
                    // Every branch below compares against a freshly localized string, so labels
                    // must resolve to the same text as when the sheet was built.
                    if (actionSheetSelection != Localize.GetString("Cancel"))
                    {
                        if (actionSheetSelection == Localize.GetString("common_label_download"))
                        {
                            // The callback is created once and stored in onDownloadedAction. If
                            // the downloaded paths contain this item's id, the old list entry is
                            // replaced by one built from the downloaded local path.
                            AttachmentManager.Instance.DownloadAttachments(new[] { item.ObjectId }, gridOverlay, onDownloadedAction ??= new Action<Dictionary<string, string>>((localPaths) =>
                            {
                                if (localPaths.ContainsKey(item.ObjectId))
                                {
                                    viewModel.AttachmentListItems.Remove(item);
                                    viewModel.AddItemFromFolder(localPaths[item.ObjectId], item.FileNameLabel, item.Id, item.ObjectId);
                                }
                            }));
                        }
                        else if (actionSheetSelection.Equals(Localize.GetString("attachments_overview_page_action_sheet_open_file")))
                        {
                            // The last argument is false for a plain open and true for open-with.
                            await AttachmentManager.Instance.ShowAttachment(this, item.Path, item.MimeType, false);
                        }
                        else if (actionSheetSelection.Equals(Localize.GetString("attachments_overview_page_action_sheet_open_file_in")))
                        {
                            await AttachmentManager.Instance.ShowAttachment(this, item.Path, item.MimeType, true);
                        }
                        else if (actionSheetSelection.Equals(Localize.GetString("attachments_overview_page_action_sheet_delete_file")))
                        {
                            DeleteFiles(new List<AttachmentOverviewViewModel.AttachmentItem> { item });
                        }
                        else if (actionSheetSelection.Equals(Localize.GetString("attachments_overview_page_action_sheet_create_measure")))
                        {
                            await AddAttachmentsToMeasure(new List<AttachmentOverviewViewModel.AttachmentItem> { item });
                        }
                        else if (actionSheetSelection == LabelManager.Instance.GetLabel<RIncidentLabels>("accFastEntryWindowTitle", false))
                        {
                            await AddAttachmentsToQuickEntry(new List<AttachmentOverviewViewModel.AttachmentItem> { item });
                        }
                        else if (actionSheetSelection == LabelManager.Instance.GetLabel<RSuggestionLabels>("UserCenterQSNewSuggestion", false))
                        {
                            await AddAttachmentsToSuggestion(new List<AttachmentOverviewViewModel.AttachmentItem> { item });
                        }
                        else if (actionSheetSelection.Equals(Localize.GetString("attachments_overview_page_action_sheet_rename_file")))
                        {
                            // Awaits the overlay from ShowInputBox; Cancel returns null and is
                            // ignored, like a blank title.
                            var newTitle = await ShowInputBox(item.FileNameLabel);

                            if (!string.IsNullOrWhiteSpace(newTitle))
                            {
                                // Example: "report_2" passes; "report.pdf" or "my file" fail and
                                // show a toast.
                                if (CheckFileNameRestrictions(newTitle))
                                {
                                    var realm = DBManager.GetInstance();

                                    // The list is rebuilt only when the view model reports a
                                    // successful rename.
                                    if (await viewModel.RenameAttachment(realm, newTitle, item))
                                    {
                                        if (_currentMode == MODE_ALL_ATTACHMENTS)
                                        {
                                            // All-attachments mode reloads the temporary records
                                            // from the database.
                                            LoadPhotosFromFileSystem();
                                        }
                                        else if (_currentMode == MODE_SHOW_SPECIFIC_ATTACHMENTS)
                                        {
                                            // Specific mode rebuilds from the constructor's
                                            // records, which are passed to AddItemFromFolder the
                                            // same way as in the constructors.
                                            viewModel.AttachmentListItems.Clear();
                                            foreach (var attachment in attachments)
                                            {

                                                viewModel.AddItemFromFolder(attachment.LocalPath, attachment.Title, attachment.GaId, attachment.ObjectId);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    DependencyService.Get<IMessageHelper>().DisplayToast(Localize.GetString("attachments_overview_page_filename_not_allowed"), true);
                                }
                            }
                        }
                    }
                }
            );
        }

        /// <summary>
        /// Multi-selection sheet. With exactly one item it shows the single-item sheet instead, so
        /// open and rename stay available.
        /// </summary>
        private void ShowOptionsActionSheetForMultiSelection(List<AttachmentOverviewViewModel.AttachmentItem> items)
        {
            // If only one attachment is selected, just show the options for the single one
            if (items != null && items.Count() == 1)
            {
                ShowOptionsActionSheetForSingleSelection(items.FirstOrDefault());
                return;
            }

            var actionSheetOptions = new List<string>();

            // All-attachments mode offers only the forwarding actions, with the same right and
            // license checks as a single item.
            if (_currentMode == MODE_ALL_ATTACHMENTS)
            {
                if (UserRightManager.HasRight("urEditMeasure", false))
                {
                    actionSheetOptions.Add(Localize.GetString("attachments_overview_page_action_sheet_create_measure"));
                }

                if (SettingManager.GetValue("accidentLicense", "").Equals("true") &&
                    IncidentManagementManager.Instance.IsQuickEntryAllowed() &&
                    IncidentManagementManager.Instance.AreQuickEntryAttachmentsAllowed()
                )
                {
                    actionSheetOptions.Add(LabelManager.Instance.GetLabel<RIncidentLabels>("accFastEntryWindowTitle", false));
                }

                if (SettingManager.GetValue("suggestionLicense", "").Equals("true") && SuggestionManager.Instance.IsSuggestionAccessEnabled())
                {
                    actionSheetOptions.Add(LabelManager.Instance.GetLabel<RSuggestionLabels>("UserCenterQSNewSuggestion", false));
                }
            }
            else
            {
                // In specific mode, download is offered only online, and only if no selected item
                // is a link and every selected item's Comment equals the localized "file not
                // found" text.
                if (!QueueManager.IsForcedOfflineModeOn())
                {
                    if (!items.Any(i => i.IsLink || i.Comment != Localize.GetString("attachments_overview_page_file_not_found")))
                    {
                        actionSheetOptions.Add(Localize.GetString("common_label_download"));
                    }
                }
            }

            string title = Localize.GetString("Select");
            string deleteActionLabel = Localize.GetString("attachments_overview_page_action_sheet_delete_file");

            // Without the edit right on measure types, delete is hidden and the title reports the
            // missing permission.
            if (AttachmentManager.MeasureAttachmentRelationTypes.ContainsValue(relatedType)
             && !UserRightManager.HasRight("urEditMeasure", false))
            {
                deleteActionLabel = null;
                title = Localize.GetString("common_label_no_permission");
            }

            // Same dispatch as the single-item sheet; open and rename are not offered for several
            // items.
            DependencyService.Get<IMessageHelper>().DisplayActionSheet(
                title,
                Localize.GetString("Cancel"),
                isReadOnlyModeEnabled ? null : deleteActionLabel,
                actionSheetOptions.ToArray(),
                async (actionSheetSelection) =>
                {
                    // Cancel or a null list does nothing.
                    if (actionSheetSelection != Localize.GetString("Cancel") && items != null)
                    {
                        if (actionSheetSelection == Localize.GetString("common_label_download"))
                        {
                            // All selected ids are downloaded in one request; each item whose id
                            // comes back is replaced by an entry with its local path.
                            AttachmentManager.Instance.DownloadAttachments(items.Select(i => i.ObjectId).ToArray(), gridOverlay, (localPaths) =>
                            {
                                foreach (var item in items)
                                {
                                    if (localPaths.ContainsKey(item.ObjectId))
                                    {
                                        viewModel.AttachmentListItems.Remove(item);
                                        viewModel.AddItemFromFolder(localPaths[item.ObjectId], item.FileNameLabel, item.Id, item.ObjectId);
                                    }
                                }
                            });
                        }
                        else if (actionSheetSelection.Equals(Localize.GetString("attachments_overview_page_action_sheet_delete_file")))
                        {
                            DeleteFiles(items);
                        }
                        else if (actionSheetSelection.Equals(Localize.GetString("attachments_overview_page_action_sheet_create_measure")))
                        {
                            await AddAttachmentsToMeasure(items);
                        }
                        else if (actionSheetSelection == (LabelManager.Instance.GetLabel<RIncidentLabels>("accFastEntryWindowTitle", false)))
                        {
                            await AddAttachmentsToQuickEntry(items);
                        }
                        else if (actionSheetSelection == LabelManager.Instance.GetLabel<RSuggestionLabels>("UserCenterQSNewSuggestion", false))
                        {
                            await AddAttachmentsToSuggestion(items);
                        }
                    }
                }
            );
        }

        /// <summary>
        /// Asks for confirmation, then on the main thread shows a wait overlay. It removes local
        /// files and list entries first, runs remote deletes afterwards, refreshes the selection
        /// state and removes the overlay.
        /// </summary>
        private void DeleteFiles(List<AttachmentOverviewViewModel.AttachmentItem> items)
        {
            DependencyService.Get<IMessageHelper>().DisplayAlert(
                Localize.GetString("common_label_warning"),
                Localize.GetString("common_label_delete_confirmation_alert_title"),
                Localize.GetString("Yes"),
                Localize.GetString("No"),
                (confirmed) =>
                {
                    if (confirmed)
                    {
                        // The alert callback may not be on the UI thread, and the steps below
                        // change views.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            var alert = new InfoOverlayView();
                            alert.ViewModel.InfoText = Localize.GetString("common_message_please_wait");

                            viewModel.IsBusy = true;
                            gridOverlay.InputTransparent = false;
                            gridOverlay.Children.Add(alert);

                            // Awaiting here gives control back to the UI loop, so the overlay
                            // added above can be drawn before the deletion loop runs.
                            await Task.Delay(100);

                            // First pass: local work only, for every item, before any remote call.
                            foreach (var item in items)
                            {
                                if (!String.IsNullOrWhiteSpace(item.Path))
                                {
                                    string path = item.Path;
                                    // iOS items store only a file name, so the documents path is
                                    // added back before checking for the file.
                                    if (Device.RuntimePlatform == Device.iOS)
                                    {
                                        path = Path.Combine(FilePathManager.GetiOSDocumentsPath(), item.Path);
                                    }

                                    if (File.Exists(path))
                                    {
                                        // A failed delete (IOException) is ignored; the item is
                                        // still removed from the list and the callback is still
                                        // invoked.
                                        TryToDeleteFile(path);
                                    }
                                }

                                // Only specific mode keeps specificAttachments, so only there is
                                // the item's entry dropped.
                                if (_currentMode == MODE_SHOW_SPECIFIC_ATTACHMENTS)
                                {
                                    try
                                    {
                                        if (specificAttachments != null && specificAttachments.Any() && specificAttachments.ContainsKey(item.ObjectId))
                                        {
                                            Console.WriteLine("Remove from specific");
                                            specificAttachments.Remove(item.ObjectId);
                                        }
                                    }
                                    catch (ArgumentNullException ex)
                                    {
                                        Logger.WriteLine($"DeleteFiles: {ex}");
                                    }
                                }

                                // The removal is wrapped in BeginRefresh and EndRefresh on the
                                // list view.
                                listview_attachments.BeginRefresh();
                                viewModel.AttachmentListItems.Remove(item);
                                listview_attachments.EndRefresh();
                                // Reports false and the id once per deleted item.
                                AttachmentChangedCallback?.Invoke(false, item.ObjectId);
                            }

                            // Second pass: remote deletes, one after another, each awaited.
                            foreach (var item in items)
                            {
                                await HandleRemoteDelete(item);
                            }

                            // Passes the remaining ids; in photo mode an empty set disables the
                            // accept button again.
                            OnFilesSelectedOrChanged(specificAttachments?.Select(p => p.Key).ToList());
                            viewModel.IsBusy = false;

                            // The overlay is removed only if it is still present; then the grid
                            // stops taking input again.
                            if (gridOverlay.Children.Contains(alert))
                            {
                                gridOverlay.Children.Remove(alert);
                            }
                            gridOverlay.InputTransparent = true;
                        });
                    }
                }
            );
        }

        /// <summary>
        /// Only used for relatedTypes specific attachment
        /// </summary>
        /// <param name="item"></param>
        /// <returns>true when performing a delete request with server</returns>
        private async Task<bool> HandleRemoteDelete(AttachmentOverviewViewModel.AttachmentItem item)
        {
            // Returns true only when the attachment type is RAttachment and the view model reports
            // a server delete; every other type returns false without calling it.
            bool deletForServerPerformed = false;

            if (typeOfAttachment == typeof(RAttachment))
            {
                deletForServerPerformed = await viewModel.DeleteAttachment(item);
            }

            return deletForServerPerformed;
        }

        /// <summary>
        /// Collects the database records for the items, skipping ids with no record, and opens a
        /// new measure page with them.
        /// </summary>
        private async Task AddAttachmentsToMeasure(List<AttachmentOverviewViewModel.AttachmentItem> items)
        {
            List<RAttachment> tmpMeasureAttachments = new List<RAttachment>();

            var realm = DBManager.GetInstance();

            foreach (AttachmentOverviewViewModel.AttachmentItem item in items)
            {
                var attach = realm.Find<RAttachment>(item.ObjectId);
                if (attach != null)
                {
                    tmpMeasureAttachments.Add(attach);
                }
            }

            // The new page is pushed first; this page is then removed from the stack, so going
            // back skips the list.
            await Navigation.PushAsync(new MeasurePage("", tmpMeasureAttachments, "common", 1));
            Navigation.RemovePage(this);
        }

        /// <summary>
        /// Same pattern as for measures, but it opens a terminal suggestion page.
        /// </summary>
        private async Task AddAttachmentsToSuggestion(List<AttachmentOverviewViewModel.AttachmentItem> items)
        {
            List<RAttachment> tmpSuggestionAttachments = new List<RAttachment>();

            var realm = DBManager.GetInstance();

            foreach (var item in items)
            {
                var attachment = realm.Find<RAttachment>(item.ObjectId);
                if (attachment != null)
                {
                    // Each found record is written back with Add(..., true) inside a write
                    // transaction before it is handed over.
                    realm.Write(() =>
                    {
                        realm.Add(attachment, true);
                    });

                    tmpSuggestionAttachments.Add(attachment);
                }
            }

            // A fresh view model is created for each forwarding.
            var suggestionViewModel = new TerminalSuggestionViewModel();
            await Navigation.PushAsync(new TerminalSuggestionPage(suggestionViewModel, tmpSuggestionAttachments));

            // Removed after the push, so back navigation from the suggestion page skips this list.
            Navigation.RemovePage(this);
        }

        /// <summary>
        /// Same pattern as for suggestions, but for the incident quick entry page.
        /// </summary>
        private async Task AddAttachmentsToQuickEntry(List<AttachmentOverviewViewModel.AttachmentItem> items)
        {
            List<RAttachment> tmpQuickEntryAttachments = new List<RAttachment>();

            var realm = DBManager.GetInstance();

            foreach (var item in items)
            {
                var attachment = realm.Find<RAttachment>(item.ObjectId);
                if (attachment != null)
                {
                    realm.Write(() =>
                    {
                        realm.Add(attachment, true);
                    });

                    tmpQuickEntryAttachments.Add(attachment);
                }
            }

            // Incident data is loaded before the quick entry page is created.
            await IncidentManagementManager.Instance.Load(true, false);
            await Navigation.PushAsync(new IncidentManagementQuickEntryPage(tmpQuickEntryAttachments));

            // Removed after the push, as for the other forwarding targets.
            Navigation.RemovePage(this);
        }

        /// <summary>
        /// Accepts only ASCII letters, digits, underscore and hyphen. The pattern also matches an
        /// empty string, but the caller has already rejected blank titles.
        /// </summary>
        private bool CheckFileNameRestrictions(string selectedFileName)
        {
            Regex regex = new Regex(@"^[a-zA-Z0-9_-]*$");
            return regex.IsMatch(selectedFileName);
        }

        /// <summary>
        /// Returns false instead of throwing when the deletion raises an IOException; other
        /// exceptions are not caught.
        /// </summary>
        private bool TryToDeleteFile(string path)
        {
            try
            {
                File.Delete(path);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Shows an in-page dialog over grid_root and returns a task. The task completes with the
        /// entry text when OK is pressed, or null on Cancel, and the dialog is removed either way.
        /// </summary>
        private Task<string> ShowInputBox(string text)
        {
            // Button handlers complete this source; the caller's await resumes then.
            var tcs = new TaskCompletionSource<string>();

            // Full-size background at 50% black opacity that covers the page behind the dialog.
            StackLayout slBackground = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromRgba(0, 0, 0, 0.5),
            };

            StackLayout slContent = new StackLayout { BackgroundColor = Color.White, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.CenterAndExpand, Orientation = StackOrientation.Vertical };

            var lblTitle = new Label { Text = Localize.GetString("common_label_new_title"), HorizontalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold };
            var txtInput = new Entry { Text = text };

            int buttonWidth = DependencyService.Get<Interfaces.IScreenSizeHelper>().GetDisplayWidthPx() / 2;

            Button OkButton = new Button()
            {
                Text = Localize.GetString("Ok"),
                TextColor = Color.White,
                BackgroundColor = quaveTix.Helper.Colors.SAM_CDC,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Takes the text as it is when OK is pressed; it is checked by the caller, not here.
            OkButton.Clicked += (s, e) =>
            {
                var txt = txtInput.Text;
                tcs.SetResult(txt);

                grid_root.Children.Remove(slBackground);
            };

            Button CancelButton = new Button()
            {
                Text = Localize.GetString("Cancel"),
                TextColor = Color.White,
                BackgroundColor = quaveTix.Helper.Colors.SAM_CDC,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Null tells the caller that nothing should be renamed.
            CancelButton.Clicked += (s, e) =>
            {
                tcs.SetResult(null);
                grid_root.Children.Remove(slBackground);
            };

            // OK stays in column 0 and Cancel moves to column 1, with both columns sized 50 star.
            CancelButton.SetValue(Grid.ColumnProperty, 1);

            ColumnDefinition coldef = new ColumnDefinition() { Width = new GridLength(50, GridUnitType.Star) };
            var innerGrid = new Grid();
            innerGrid.Children.Add(OkButton);
            innerGrid.Children.Add(CancelButton);
            innerGrid.ColumnDefinitions.Add(coldef);
            innerGrid.ColumnDefinitions.Add(coldef);

            slContent.Children.Add(lblTitle);
            slContent.Children.Add(txtInput);
            slContent.Children.Add(innerGrid);

            var contentFrame = new Frame
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BorderColor = Color.Black,
                BackgroundColor = Color.White,
                Margin = new Thickness(20),
                CornerRadius = 20,
                Content = slContent
            };

            slBackground.Children.Add(contentFrame);

            // Adds the dialog on top of the page content inside the root grid.
            grid_root.Children.Add(slBackground);

            // Focuses the entry and puts the cursor after the current name, so the user can edit
            // its end right away.
            txtInput.Focus();
            txtInput.CursorPosition = txtInput.Text.Length;

            return tcs.Task;
        }

        /// <summary>
        /// Toggles multi-selection on every item. The toolbar text holds the state: "select"
        /// switches to "ready"; pressing "ready" switches back and opens the multi-item sheet for
        /// the selected items, if there are any.
        /// </summary>
        private void ToggleMultiSelectionHandler()
        {
            if (viewModel != null && viewModel.AttachmentListItems != null)
            {
                // Each non-null item flips its own flag, so the items and the toolbar text must
                // start in the same state.
                foreach (var item in viewModel.AttachmentListItems)
                {
                    if (item != null)
                    {
                        item.IsSelectionModeActive = !item.IsSelectionModeActive;
                    }
                }
            }

            // Comparing with the localized "select" text decides which way the toggle goes.
            if (multiSelectionToolbarItem.Text.Equals(Localize.GetString("common_label_select")))
            {
                multiSelectionToolbarItem.Text = Localize.GetString("common_label_ready");
                _isSelectionModeEnabled = true;
            }
            else
            {
                multiSelectionToolbarItem.Text = Localize.GetString("common_label_select");

                // Selected items are gathered when leaving selection mode; with none selected, no
                // sheet is shown.
                List<AttachmentOverviewViewModel.AttachmentItem> selectedItems = viewModel?.AttachmentListItems?.Where(arg => arg.IsSelected)?.ToList();

                if (selectedItems != null && selectedItems.Count > 0)
                {
                    ShowOptionsActionSheetForMultiSelection(selectedItems);
                }

                // The shared flag is cleared after the sheet is requested, matching the toolbar
                // text that was reset above.
                _isSelectionModeEnabled = false;
            }
        }

        /// <summary>
        /// Clears the list view's selection right after it is set, so items do not stay
        /// highlighted; taps are handled in Handle_ItemTapped.
        /// </summary>
        private void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ListView theListView = sender as ListView;
            if (theListView != null)
            {
                // Setting SelectedItem to null fires this handler again, with a null selection.
                theListView.SelectedItem = null;
            }
        }
    }
}
