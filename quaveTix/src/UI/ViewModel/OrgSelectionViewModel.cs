namespace quaveTix.UI.ViewModel
{
    #region --Usings--

    using LocalizationPortableLib;
    using quaveTix.Core;
    using quaveTix.Manager.data;
    using quaveTix.Models;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Forms;
    #endregion

    /// <summary>
    /// Drill-down organisation selector. Each visited level is pushed on a stack so the user can
    /// step back to the root level.
    /// </summary>
    public class OrgSelectionViewModel : BaseViewModel
    {
        #region --events--
        public EventHandler<SelectedItemChangedEventArgs> ItemSelectedEvent;
        public EventHandler CancelEvent;
        public EventHandler OkEvent;
        public Action OnHide;
        #endregion

        #region --Fields--
        private readonly Action<bool> loadingStatusCallback;
        /// <summary>
        /// Each entry holds exactly one pair. The key is the back button text for that level, empty
        /// at the root. The value is the list shown at that level. The root level sits at the
        /// bottom.
        /// </summary>
        private readonly Stack<Dictionary<string, List<ROrganisation>>> navigationStack;
        #endregion

        #region --Constructor--
        public OrgSelectionViewModel(string title, Action<bool> loadingStatus)
        {
            // Assigned through the property, so AreEntriesAvailable starts false for the empty
            // list.
            this.Organisations = new List<ROrganisation>();
            this.navigationStack = new Stack<Dictionary<string, List<ROrganisation>>>();
            this.OnOrgTapped = new Command<ROrganisation>(this.OrgTapped);
            this.OnSubOrgTapped = new Command<ROrganisation>(async (o) => await this.SubOrgTapped(o));
            this.loadingStatusCallback = loadingStatus;
            // Only null falls back to the localized default; an empty title is kept.
            this.Title = title ?? Localize.GetString("common_label_select_organisation");
        }
        #endregion



        #region --Properties--

        /// <summary>
        /// The command which will be performed when an org root element item is being tapped
        /// </summary>
        public ICommand OnOrgTapped { get; set; }

        /// <summary>
        /// The command which will be performed when an org sub element item is being tapped
        /// </summary>
        public ICommand OnSubOrgTapped { get; set; }

        /// <summary>
        /// The object that has called up this organisation selection tree. Events will be sent over this sender object
        /// </summary>
        public object Sender { get; set; }

        /// <summary>
        /// A boolean determining if specific organisations should be loaded
        /// </summary>
        public bool LoadSpecificOrganisations { get; set; }

        /// <summary>
        /// A boolean determining if the deselection button should be shown
        /// </summary>
        public bool IsDeselectionButtonVisible { get; set; }

        /// <summary>
        /// A boolean determining if the multi selection should be enabled
        /// </summary>
        public bool IsMultiSelectionEnabled { get; set; }

        /// <summary>
        /// A boolean determining if the org selection will be closed (hide visibility of org wheel) when the user has tapped an item
        /// </summary>
        public bool AutoHide { get; set; }


        private bool areSubOrgsEnabled;
        /// <summary>
        /// A boolean property determining if sub orgs have further child elements to be shown
        /// </summary>
        public bool AreSubOrgsEnabled
        {
            get
            {
                return this.areSubOrgsEnabled;
            }
            set
            {
                this.areSubOrgsEnabled = value;
                this.RaisePropertyChanged(nameof(this.AreSubOrgsEnabled));
            }
        }

        private bool areEntriesAvailable;

        /// <summary>
        /// A boolean property determining if the elements collection contain entries or is empty
        /// </summary>
        public bool AreEntriesAvailable
        {
            get
            {
                return this.areEntriesAvailable;
            }
            set
            {
                this.areEntriesAvailable = value;
                this.RaisePropertyChanged(nameof(this.AreEntriesAvailable));
            }
        }

        private bool showSelectedOrgsOnly;

        /// <summary>
        /// A boolean property determining if the org tree will be shown with its nodes expanded 
        /// so that only the selected organisations will be visible
        /// </summary>
        public bool ShowSelectedOrgsOnlyProperty
        {
            get
            {
                return this.showSelectedOrgsOnly;
            }
            set
            {
                this.showSelectedOrgsOnly = value;
                this.RaisePropertyChanged(nameof(this.ShowSelectedOrgsOnlyProperty));
            }
        }

        private bool isPreviousOrgButtonVisible;

        /// <summary>
        /// A boolean property determining if the button, that goes to the previous organisation button, is visible
        /// </summary>
        public bool IsPreviousOrgButtonVisible
        {
            get
            {
                return this.isPreviousOrgButtonVisible;
            }
            set
            {
                this.isPreviousOrgButtonVisible = value;
                this.RaisePropertyChanged(nameof(this.IsPreviousOrgButtonVisible));
            }
        }

        private string backButtonText;

        /// <summary>
        /// A string property that contains the button text of the button to previous organisation.
        /// used in this case to get text which represents the currently loaded organisation
        /// </summary>
        public string BackButtonText
        {
            get
            {
                return this.backButtonText;
            }
            set
            {
                this.backButtonText = value;
                this.RaisePropertyChanged(nameof(this.BackButtonText));
            }
        }

        private string title;

        /// <summary>
        /// A string property that represents the title text above the main org selection table view
        /// </summary>
        public string Title
        {
            get
            {
                return this.title;
            }
            set
            {
                this.title = value;
                this.RaisePropertyChanged(nameof(this.Title));
            }
        }

        private List<ROrganisation> organisations;

        /// <summary>
        /// A list property which contains all organisations that avaiable to list from the org tree
        /// </summary>
        public List<ROrganisation> Organisations
        {
            get
            {
                return this.organisations;
            }
            set
            {
                this.organisations = value;
                this.RaisePropertyChanged(nameof(this.Organisations));
                // The value must not be null, because Any() throws on a null source. Observers see
                // the new list before AreEntriesAvailable changes.
                this.AreEntriesAvailable = organisations.Any();
            }
        }

        /// <summary>
        /// A list property which exclusive contains a specified number of organisations.
        /// Only those should be visible.
        /// </summary>
        public List<ROrganisation> SpecificOrganisations { get; set; }

        /// <summary>
        /// A boolean property determining if the list, which shows organisations to choose from, is visible
        /// </summary>
        public bool IsListVisible { get; set; } = true;
        #endregion

        #region --Commands-Events--
        private void OrgTapped(ROrganisation org)
        {
            // The tap carries no list position, so -1 is passed as the index.
            SelectedItemChangedEventArgs args = new SelectedItemChangedEventArgs(org, -1);
            // Handlers receive the caller given in Sender, or this view model when none is set.
            this.ItemSelectedEvent?.Invoke(Sender ?? this, args);

            // Auto hide when an item has been selected
            if (this.AutoHide)
                this.OnHide?.Invoke();
        }

        private async Task SubOrgTapped(ROrganisation org)
        {
            // The indicator is switched on first. The short delay yields so it can be drawn before
            // the loading work starts.
            this.loadingStatusCallback?.Invoke(true);
            await Task.Delay(10);
            if (this.LoadSpecificOrganisations)
            {
                try
                {
                    this.Organisations = await OrganisationTreeManager.Instance.GetCustomSubOrgElements(org, this.SpecificOrganisations);
                }
                catch (Exception ex)
                {
                    // On failure the method returns before anything is pushed or the back button
                    // changes, so the current level and list stay as they were.
                    DependencyService.Get<IMessageHelper>().DisplayToast(ex.Message, true);
                    this.loadingStatusCallback?.Invoke(false);
                    await Task.Delay(10);
                    return;
                }
            }
            else
            {
                // Get all sub org items
                this.Organisations = OrganisationTreeManager.Instance.GetOrganisations(org.oId).ToList();

                // Check which organisations have children
                OrganisationTreeManager.Instance.CheckSubOrgsAvailable(this.Organisations);
            }

            // After any drill-down there is a level to return to.
            this.IsPreviousOrgButtonVisible = true;
            // The level is pushed only after Organisations holds the new list. This lets a later
            // Peek restore both the list and this name.
            this.BackButtonText = org.oName;
            // Add these organisations to the stack, so we can go back to the previous organisations 
            this.navigationStack.Push(new Dictionary<string, List<ROrganisation>> { { org.oName, this.Organisations } });
            this.loadingStatusCallback?.Invoke(false);
        }


        #endregion

        #region --Methods--

        /// <summary>
        /// Load the organisation root elements
        /// </summary>
        public void LoadOrganisations()
        {
            // Both branches push the root level with an empty key. LoadPreviousOrganisations never
            // pops the last entry, so it stays at the bottom.
            if (this.LoadSpecificOrganisations)
            {
                // Only get root elements of these specific organisations
                this.Organisations = OrganisationTreeManager.Instance.GetOrganisationRootElementsByCustomSurveyOrgRelations(this.SpecificOrganisations);
                // Fewer roots than specific organisations means some of them lie below a root. For
                // example, 5 specific organisations under 2 roots gives 2 < 5, so sub levels are
                // enabled. 3 roots for 3 organisations leaves them disabled. SpecificOrganisations
                // must be non-null here.
                this.AreSubOrgsEnabled = this.Organisations.Count < this.SpecificOrganisations.Count;
                if (this.AreSubOrgsEnabled)
                {
                    OrganisationTreeManager.Instance.CheckSubOrgsForCustomSurveyOrgRelations(this.Organisations, this.SpecificOrganisations);
                }

                // Add these organisations to the stack, so we can go back to the previous organisations
                this.navigationStack.Push(new Dictionary<string, List<ROrganisation>> { { string.Empty, this.Organisations } });
            }
            else
            {
                // Get all organisation root elements
                this.Organisations = OrganisationTreeManager.Instance.GetRootOrganisations();

                // Check which organisations have children
                this.AreSubOrgsEnabled = this.Organisations.FirstOrDefault(o => o.hasChildren) != null;
                if (this.AreSubOrgsEnabled)
                {
                    OrganisationTreeManager.Instance.CheckSubOrgsAvailable(this.Organisations);    
                }

                // Add these organisations to the stack, so we can go back to the previous organisations
                this.navigationStack.Push(new Dictionary<string, List<ROrganisation>> { { string.Empty, this.Organisations } });
            }

            // This method only hides the indicator; it never switches it on itself.
            this.loadingStatusCallback?.Invoke(false);
        }

        /// <summary>
        /// Load sub organisation items
        /// </summary>
        public async Task LoadPreviousOrganisations()
        {
            // At least two levels are required: the current one and one to return to. The root
            // level is never popped.
            if (this.navigationStack != null && this.navigationStack.Count > 1)
            {
                this.loadingStatusCallback?.Invoke(true);
                await Task.Delay(10);

                // Pop discards the current level, and Peek keeps the previous one on the stack as
                // the new current level. For example, the stack [root, A, B] pops B and shows A's
                // list with A's name.
                this.navigationStack.Pop();
                Dictionary<string, List<ROrganisation>> item = this.navigationStack.Peek();

                // Each entry holds a single pair, so index 0 reads the whole level.
                this.Organisations = item.Values.ElementAt(0);
                this.BackButtonText = item.Keys.ElementAt(0);

                // If we only have one entry in the collection, then we
                // have arrived the entry point into the collection hierachy
                // -> Go back to the root elements what means no "back" button must be shown
                if (this.navigationStack.Count == 1)
                {
                    // Back at the root, the button is hidden and its text cleared.
                    this.IsPreviousOrgButtonVisible = false;
                    this.BackButtonText = string.Empty;
                }

                this.loadingStatusCallback?.Invoke(false);
            }
        }

        /// <summary>
        /// Enables the visibility property to show only the selected organisations from the organisations list
        /// </summary>
        public void ShowSelectedOrgsOnly(bool enable = true)
        {
            this.ShowSelectedOrgsOnlyProperty = enable;
        }
        #endregion

        #region --I18N--
        public string SingleSelectionTitle
        {
            get { return Localize.GetString("common_select_place"); }
        }

        public string MultiSelectionTitle
        {
            get { return Localize.GetString("common_select_places"); }
        }

        public string Cancel
        {
            get { return Localize.GetString("Cancel"); }
        }

        public string PlaceholderFind
        {
            get { return Localize.GetString("placeholder_find"); }
        }

        public string Find
        {
            get { return Localize.GetString("common_label_find") + ":"; }
        }

        public string NoEntriesFound
        {
            get { return Localize.GetString("inspection_overview_no_items_found_hint"); }
        }

        public string Deselect
        {
            get { return Localize.GetString("common_label_deselect"); }
        }

        public string DeselectAll
        {
            get { return Localize.GetString("common_deselect_places"); }
        }

        public string LabelId
        {
            get { return Localize.GetString("common_label_id") + ":"; }
        }
        #endregion
    }
}
