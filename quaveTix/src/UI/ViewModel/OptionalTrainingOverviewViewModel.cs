using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Manager.data;
using quaveTix.Models.Labels;
using quaveTix.Models.Training;
using quaveTix.UI.Helper;
using Realms;
using Xamarin.Forms;

namespace quaveTix.UI.ViewModel
{
    /// <summary>
    /// Optional trainings: the folder tree the user may see, the trainings of the open folder and
    /// the search over all of them (InstructionManager, Training_Optional).
    /// </summary>
    public class OptionalTrainingOverviewViewModel : BaseViewModel
    {
        /// <summary>
        /// The server's root folder of the optional trainings.
        /// </summary>
        public const int ROOT_FOLDER_ID = 1;

        private List<RInstructionFolder> _folderListItems = new List<RInstructionFolder>();
        private ObservableCollection<RealmObject> _instructionListItems = new ObservableCollection<RealmObject>();
        private bool _isRootFolder = true;
        private bool _isSearchModeEnabled;

        public OptionalTrainingOverviewViewModel()
        {
            ResetFolders();
        }

        #region Labels

        public string LabelOptionalTrainingCourses => LabelManager.Instance.GetLabel<REditorLabels>("dlgTitleTopicOptional");
        public string LabelSearchHint => Localize.GetString("search_bar_entry_hint_3_characters");
        public string LabelError => Localize.GetString("Error");
        public string LabelOk => Localize.GetString("Ok");
        public string MessageError => Localize.GetString("common_label_error_while_loading_data");
        public string LabelInstructionErrorOrNoPermission => Localize.GetString("instruction_error_or_no_permission");

        public string MessageNoEntriesFound => IsSearchModeEnabled
            ? Localize.GetString("search_no_match_toast")
            : Localize.GetString("manager_load_for_ui_no_elements");

        #endregion

        /// <summary>
        /// The folders opened so far, the open one on top; the root folder is always at the bottom.
        /// </summary>
        public Stack<RInstructionFolder> PreviousFolders { get; } = new Stack<RInstructionFolder>();

        /// <summary>
        /// Sub folders of the open folder.
        /// </summary>
        public List<RInstructionFolder> FolderListItems
        {
            get => _folderListItems;
            set
            {
                _folderListItems = value ?? new List<RInstructionFolder>();
                RaisePropertyChanged(nameof(FolderListItems));
                RaiseListStateChanged();
            }
        }

        /// <summary>
        /// Trainings (RInstructionOptional) of the open folder or of the search.
        /// </summary>
        public ObservableCollection<RealmObject> InstructionListItems
        {
            get => _instructionListItems;
            set
            {
                _instructionListItems = value ?? new ObservableCollection<RealmObject>();
                RaisePropertyChanged(nameof(InstructionListItems));
                RaiseListStateChanged();
            }
        }

        public bool IsRootFolder
        {
            get => _isRootFolder;
            set
            {
                _isRootFolder = value;
                RaisePropertyChanged(nameof(IsRootFolder));
                RaisePropertyChanged(nameof(PreviousFolderName));
                RaisePropertyChanged(nameof(IsTopHeaderVisible));
            }
        }

        public bool IsSearchModeEnabled
        {
            get => _isSearchModeEnabled;
            set
            {
                _isSearchModeEnabled = value;
                RaisePropertyChanged(nameof(IsSearchModeEnabled));
                RaisePropertyChanged(nameof(MessageNoEntriesFound));
                RaiseListStateChanged();
            }
        }

        /// <summary>
        /// Name of the open folder; tapping the header goes back to the folder before it.
        /// </summary>
        public string PreviousFolderName
        {
            get
            {
                var folderName = PreviousFolders.Count > 0 ? PreviousFolders.Peek().fName : string.Empty;
                return IsRootFolder ? folderName : "\u2039 " + folderName;
            }
        }

        public bool IsFolderListVisible => !IsSearchModeEnabled && FolderListItems.Count > 0;

        public bool IsInstructionListVisible => InstructionListItems.Count > 0;

        public bool AreListsEmpty => !IsFolderListVisible && !IsInstructionListVisible;

        /// <summary>
        /// Without trainings the folder list takes the whole area.
        /// </summary>
        public int FolderListRowSpan => IsInstructionListVisible ? 1 : 3;

        /// <summary>
        /// The back header above the lists, needed in a sub folder whose folder list (which has
        /// its own header) is not shown.
        /// </summary>
        public bool IsTopHeaderVisible => !IsRootFolder && !IsSearchModeEnabled && !IsFolderListVisible;

        public Color FolderHeaderColor => Colors.CellGroupColor;

        public Color InstructionHeaderColor => Colors.ModuleTraining;

        /// <summary>
        /// Back to the root folder only, e.g. when the search is left.
        /// </summary>
        public void ResetFolders()
        {
            PreviousFolders.Clear();
            PreviousFolders.Push(new RInstructionFolder
            {
                fId = ROOT_FOLDER_ID,
                fpid = 0,
                fName = LabelOptionalTrainingCourses
            });
            IsRootFolder = true;
        }

        /// <summary>
        /// Opens the folder: it becomes the top of PreviousFolders (unless it is already), and its
        /// sub folders are downloaded; offline the folders downloaded before are shown.
        /// </summary>
        public async Task LoadFolders(int folderId, int parentFolderId, string folderName)
        {
            if (PreviousFolders.Count == 0 || PreviousFolders.Peek().fId != folderId)
            {
                // A copy, since the next folder download replaces the stored folders.
                PreviousFolders.Push(new RInstructionFolder
                {
                    fId = folderId,
                    fpid = parentFolderId,
                    fName = folderName
                });
            }

            IsRootFolder = PreviousFolders.Count < 2;

            var response = await InstructionManager.Instance.LoadRelevantFolders(folderId);
            if (!response.Success)
            {
                Logger.WriteLine($"optional training folders of {folderId} not loaded: {response.Message}");
            }

            var realm = DBManager.GetInstance();
            FolderListItems = realm.All<RInstructionFolder>()
                                   .Where(f => f.fpid == folderId && f.fId != folderId)
                                   .ToList()
                                   .OrderBy(f => f.fName)
                                   .ToList();
        }

        /// <summary>
        /// Downloads the trainings of the folder; offline those downloaded before are shown.
        /// </summary>
        public async Task LoadInstructions(int folderId)
        {
            var response = await InstructionManager.Instance.LoadOptionalTopicsByFolder(folderId);
            if (!response.Success)
            {
                Logger.WriteLine($"optional trainings of folder {folderId} not loaded: {response.Message}");
            }

            var realm = DBManager.GetInstance();
            var instructions = realm.All<RInstructionOptional>()
                                    .Where(i => i.FolderId == folderId)
                                    .ToList()
                                    .OrderBy(i => i.utHeadline);

            InstructionListItems = new ObservableCollection<RealmObject>(instructions);
        }

        /// <summary>
        /// Searches all optional trainings the user may see.
        /// </summary>
        public async Task FindInstructions(string searchText)
        {
            var response = await InstructionManager.Instance.FindOptionalTopics(searchText);
            if (!response.Success)
            {
                // Offline the results of an earlier search are still stored; they do not answer
                // this one.
                Logger.WriteLine($"optional training search failed: {response.Message}");
                InstructionListItems = new ObservableCollection<RealmObject>();
                return;
            }

            var realm = DBManager.GetInstance();
            var instructions = realm.All<RInstructionOptional>()
                                    .Where(i => i.FolderId < 1)
                                    .ToList()
                                    .OrderBy(i => i.utHeadline);

            InstructionListItems = new ObservableCollection<RealmObject>(instructions);
        }

        private void RaiseListStateChanged()
        {
            RaisePropertyChanged(nameof(IsFolderListVisible));
            RaisePropertyChanged(nameof(IsInstructionListVisible));
            RaisePropertyChanged(nameof(AreListsEmpty));
            RaisePropertyChanged(nameof(FolderListRowSpan));
            RaisePropertyChanged(nameof(IsTopHeaderVisible));
            RaisePropertyChanged(nameof(MessageNoEntriesFound));
        }
    }
}
