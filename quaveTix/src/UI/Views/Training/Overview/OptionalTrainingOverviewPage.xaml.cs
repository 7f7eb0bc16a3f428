using System;
using System.Linq;
using System.Threading.Tasks;
using quaveTix.Core;
using quaveTix.Models.Training;
using quaveTix.UI.Helper;
using quaveTix.UI.ViewModel;
using quaveTix.UI.Views.CustomViews;
using quaveTix.UI.Views.Training.Templates;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Training.Overview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OptionalTrainingOverviewPage : SEContentPage, ICustomSearchBar
    {
        private readonly OptionalTrainingOverviewViewModel viewModel;
        private readonly ListSelectionOverlayContentView folderListSelectionOverlayContentView;
        private bool pageAlreadyAppeared;

        private string InstructionId { get; set; }
        private string InstructionName { get; set; }

        public OptionalTrainingOverviewPage(string instructionId = null, string instructionName = null) : base(true, true)
        {
            InitializeComponent();

            viewModel = new OptionalTrainingOverviewViewModel();
            BindingContext = viewModel;

            InstructionId = instructionId;
            InstructionName = instructionName;

            var itemTemplate = new DataTemplate(typeof(OptionalTrainingOverviewFolderTemplate));
            var collectionViewItemTemplate = new OptionalTrainingOverviewDataTemplate();

            DefaultCollectionViewContainer.SetDataTemplate(collectionViewItemTemplate);
            DefaultCollectionViewContainer.SetTapCallback(OnInstructionSelected);

            Title = viewModel.LabelOptionalTrainingCourses;
            // Starts busy, so taps on folders, headers and courses are ignored until the first
            // folder load ends.
            viewModel.IsBusy = true;
            
            folderListSelectionOverlayContentView = new ListSelectionOverlayContentView(gridFolderList);
            folderListSelectionOverlayContentView.ShowBorders(false);
            folderListSelectionOverlayContentView.ShowToolbar(false);
            folderListSelectionOverlayContentView.ShowSearchBar(false);
            folderListSelectionOverlayContentView.SetItemTemplate(ref itemTemplate);
            folderListSelectionOverlayContentView.EnableAutoHide(false);
            // Built with no items so the overlay exists before any folders load. It is filled
            // again after each folder load.
            folderListSelectionOverlayContentView.InitializeAndShow("", null, null);
            
            customSearchBar.SetCancelButtonVisibility(false);
            customSearchBar.SetListener(this);
            customSearchBar.SetCornerRadius(0f);
            customSearchBar.SetEntryHint(viewModel.LabelSearchHint);
            customSearchBar.Show();

            HideConnectivityStatusToolbarItem();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Only the first appearance loads the root folders. Returning to the page keeps the
            // current folder or search result.
            if (pageAlreadyAppeared)
            {
                return;
            }

            // Load root folders when page appears.
            OnFolderSelected(null, new SelectedItemChangedEventArgs(null, 0));
            pageAlreadyAppeared = true;
        }

        /// <summary>
        /// This function is getting called if the user has selected a folder from the overlay OR when he clicks on the folder header in order to
        /// go back to the last folder.
        /// In both cases, the selected or previous folder object is passed as parameter.
        /// If no folder is passed, we check if the folder queue has exactly one entry - if so, we load this folder object from the queue.
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="eventArgs">SelectedItemChangedEventArgs with the selected folder(if any) as object</param>
        private void OnFolderSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            // The constructor sets IsBusy to true, so this guard must let the first load through
            // before the page has appeared. Otherwise the root folders would never load.
            if (viewModel.IsBusy && pageAlreadyAppeared)
            {
                return;
            }

            // This is not awaited, so callers return before loading finishes. IsBusy is what
            // blocks overlapping loads.
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // Save the selected folder object to a temp variable.
                RInstructionFolder selectedFolder = null;

                if (eventArgs.SelectedItem is RInstructionFolder tempSelectedFolder)
                {
                    selectedFolder = tempSelectedFolder;
                }
                else
                {
                    // Callers that pass no folder (the first load and the search reset) rely on
                    // PreviousFolders holding exactly one entry. With zero or several entries, the
                    // error alert below is shown and nothing loads.
                    if (viewModel.PreviousFolders.Count == 1)
                    {
                        selectedFolder = viewModel.PreviousFolders.FirstOrDefault();
                    }
                }
                
                if (selectedFolder == null)
                {
                    DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.LabelError, viewModel.MessageError, viewModel.LabelOk);
                    return;
                }

                var folderId = selectedFolder.fId;
                var folderName = selectedFolder.fName;
                var parentFolderId = selectedFolder.fpid;

                // Hide folder selection overlay
                folderListSelectionOverlayContentView.Hide();

                // Show loading spinner
                viewModel.IsBusy = true;
                // Gives the spinner a moment to show before the database loads start.
                await Task.Delay(100);

                // Load folder and instructions from database for given folderId
                await viewModel.LoadFolders(folderId, parentFolderId, folderName);
                // Folders are loaded before the instructions for the same folderId. The overlay
                // and list are refreshed only after both have finished.
                await viewModel.LoadInstructions(folderId);
                
                // Reinitialize folder list selection overlay with new folders.
                folderListSelectionOverlayContentView.InitializeAndShow("", viewModel.FolderListItems, OnFolderSelected);

                // Show instructions as item source of the collection view container.
                DefaultCollectionViewContainer.SetItemSource(viewModel.InstructionListItems);

                // Hide loading spinner
                viewModel.IsBusy = false;

                // If instructionId and instructionName are set, e.g. the user has opened this view through a deeplink, we select the instruction in the collection view.
                await SelectInstruction(InstructionId);
            });
        }

        /// <summary>
        /// Selects an instruction by the given utTid.
        /// </summary>
        /// <param name="id">The utTid of the instruction.</param>
        private async Task SelectInstruction(string id)
        {
            // If utTid is present, select instruction from list.
            if (string.IsNullOrWhiteSpace(InstructionId) || string.IsNullOrWhiteSpace(InstructionName))
            {
                // Both the id and the name are required. The name is used as the search text and
                // the id picks the result.
                return;
            }
            
            // Emulate keyboard enter so that page is in search mode.
            await OnKeyboardEnterClicked(InstructionName);
                
            // Update search bar text to instruction name
            customSearchBar.SetText(InstructionName);

            // Select instruction and display it in collection view container
            var instruction = viewModel.InstructionListItems.Cast<RInstructionOptional>().FirstOrDefault(i => i.utTid.ToString() == id);
            if (instruction != null)
            {
                instruction.IsSelected = true;
                // The list is replaced by a one-item collection, so the opened course is shown on
                // its own instead of the full search result.
                viewModel.InstructionListItems = new System.Collections.ObjectModel.ObservableCollection<Realms.RealmObject>(new System.Collections.Generic.List<Realms.RealmObject> { instruction });
                DefaultCollectionViewContainer.SetItemSource(viewModel.InstructionListItems);
            }
            else
            {
                // Show an error dialog if the instruction is not in the search result or the user does not have the permission for the instruction.
                DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.LabelError, viewModel.LabelInstructionErrorOrNoPermission, viewModel.LabelOk);
            }

            // Unset instructionid and instructionname attributes.
            InstructionId = null;
            // Clearing these makes the link selection run once. Later folder loads still call
            // SelectInstruction, but it returns at its first check.
            InstructionName = null;
        }

        /// <summary>
        /// This function is getting called when the user taps on the folder header.
        /// If the folder queue has at least two entries, we remove the latest entry from the folder queue,
        /// set IsRootFolder to true if less than two folders are left and call OnFolderSelected() with the previous folder as parameter.
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="eventArgs">EventArgs</param>
        private void OnFolderHeaderTapped(object sender, EventArgs eventArgs)
        {
            if (viewModel.IsBusy || viewModel.PreviousFolders.Count < 2)
            {
                return;
            }

            // Needs at least two entries, so the root entry is never removed. Example: with root,
            // A and B, a tap removes B and loads A. A second tap removes A and loads root, which
            // sets IsRootFolder.
            viewModel.PreviousFolders.Pop();

            // Only the root entry is left when fewer than two remain.
            viewModel.IsRootFolder = viewModel.PreviousFolders.Count < 2;

            // Get item before the latest entry -> previous folder.
            // Call OnFolderSelected() with the previous folder as SelectedItem.
            OnFolderSelected(null, new SelectedItemChangedEventArgs(viewModel.PreviousFolders.FirstOrDefault(), 0));
        }

        /// <summary>
        /// This function is getting called if a user taps on an instruction.
        /// We find the RInstructionOptional object by the given object id, convert it to a RInstruction object and handle the rest in the Instruction Manager.
        /// </summary>
        /// <param name="objectId">The object id of the collection view item</param>
        private void OnInstructionSelected(string objectId)
        {
            if (viewModel.IsBusy)
            {
                return;
            }

            // If there is no database instance or the id is not found, the tap does nothing.
            var instruction = DBManager.GetInstance()?.Find<RInstructionOptional>(objectId);

            if (instruction != null)
            {
                var optionalTrainingInstruction = instruction.ToInstruction();

                InstructionManager.Instance.HandleOptionalTrainingStart(Navigation, optionalTrainingInstruction);
            }
        }

        /// <summary>
        /// This function is getting called if the keyboard enter button is being clicked.
        /// </summary>
        /// <param name="searchText">searchText</param>
        public async Task<bool> OnKeyboardEnterClicked(string searchText)
        {
            // SelectInstruction calls this after OnFolderSelected has cleared IsBusy. If IsBusy
            // were still true here, the link search would be skipped silently.
            if (viewModel.IsBusy)
            {
                return false;
            }

            // Reset search mode if search text is empty and search mode is enabled.
            if (string.IsNullOrWhiteSpace(searchText) && viewModel.IsSearchModeEnabled)
            {
                // Clearing the text while searching returns to the root folders through the
                // no-folder path of OnFolderSelected.
                viewModel.IsSearchModeEnabled = false;
                viewModel.ResetFolders();
                OnFolderSelected(null, new SelectedItemChangedEventArgs(null, 0));
                return true;
            }

            // Only start search if search text has at least 3 characters.
            if (string.IsNullOrWhiteSpace(searchText) || searchText.Length < 3)
            {
                // Example: "ab" is ignored and returns false, while "abc" starts a search.
                return false;
            }

            // Clear folder and instruction lists and show loading indicator
            viewModel.FolderListItems = new System.Collections.Generic.List<RInstructionFolder>();
            viewModel.InstructionListItems = new System.Collections.ObjectModel.ObservableCollection<Realms.RealmObject>();
            viewModel.IsSearchModeEnabled = true;
            // Set after the lists are cleared, so the empty lists stay hidden behind the spinner.
            viewModel.IsBusy = true;
            await Task.Delay(100);

            // Search for courses
            await viewModel.FindInstructions(searchText);
            
            // Add search results to collection view container and scroll to top
            DefaultCollectionViewContainer.SetItemSource(viewModel.InstructionListItems);
            // A new search result always starts at its first item.
            DefaultCollectionViewContainer.ScrollToItem(0, 0, false);

            // Hide loading indicator
            viewModel.IsBusy = false;

            return true;
        }

        /// <summary>
        /// Typing alone never searches; only the enter key does.
        /// </summary>
        public Task<bool> OnKeyboardInput(string searchText)
        {
            return Task.FromResult(true);
        }

        public void OnSearchCanceled()
        {
        }
    }
}
