using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows.Input;
using Realms;
using Xamarin.Forms;

namespace quaveTix.UI.ViewModel
{
    /// <summary>
    /// Default <see cref="DefaultCollectionViewViewModel" /> for collection visualisation
    /// </summary>
    public class DefaultCollectionViewViewModel : BaseViewModel
    {
        #region Commands

        /// <summary>
        /// Action invoked with the id of a tapped element
        /// </summary>
        public System.Action<string> OnTapped { get; set; }

        /// <summary>
        /// Asynchronous function invoked with the id of a tapped element
        /// </summary>
        public System.Func<string, System.Threading.Tasks.Task> OnTappedAsync { get; set; }

        /// <summary>
        /// Reload function which is triggered by pull down
        /// </summary>
        public System.Func<System.Threading.Tasks.Task> Reload { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// Spacing between list items; changes are raised to the bound view.
        /// </summary>
        private double itemSpace;
        public double ItemSpace
        {
            get => itemSpace;
            set
            {
                itemSpace = value;
                RaisePropertyChanged(nameof(ItemSpace));
            }
        }

        private ObservableCollection<RealmObject> items = null;

        /// <summary>
        /// Gets or sets all items to display
        /// </summary>
        public ObservableCollection<RealmObject> Items
        {
            get { return items; }
            set
            {
                items = value;
                RaisePropertyChanged(nameof(Items));
            }
        }

        private Color loadingSpinnerColor;

        public Color LoadingSpinnerColor
        {
            get => loadingSpinnerColor;
            set
            {
                loadingSpinnerColor = value;
                RaisePropertyChanged(nameof(LoadingSpinnerColor));
            }
        }

        bool isRefreshEnabled = false;

        /// <summary>
        /// Gets or sets a value indicating whether [can refresh].
        /// </summary>
        public bool IsRefreshEnabled
        {
            get
            {
                return isRefreshEnabled;
            }

            set
            {
                isRefreshEnabled = value;
                RaisePropertyChanged(nameof(IsRefreshEnabled));
                refreshCommand?.ChangeCanExecute();
            }
        }

        bool isRefreshing = false;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is refreshing.
        /// </summary>
        public bool IsRefreshing
        {
            get
            {
                return isRefreshing;
            }

            set
            {
                isRefreshing = value;
                RaisePropertyChanged(nameof(IsRefreshing));
                refreshCommand?.ChangeCanExecute();
            }
        }

        Command refreshCommand = null;

        /// <summary>
        /// Refresh Command <see cref="RefreshCommand" />
        /// </summary>
        public System.Windows.Input.ICommand RefreshCommand
        {
            get
            {
                // Created once on first read and reused. It can execute only while refresh is
                // enabled and no refresh is in progress.
                return refreshCommand ?? (refreshCommand = new Command(() =>
                {
                    //clear list
                    Items = new ObservableCollection<RealmObject>();
                    // The list is emptied before the reload so old rows disappear at once.
                    // IsRefreshing stays true until something sets it back, which also blocks
                    // another refresh.
                    IsRefreshing = true;

                    //call reload action
                    Reload?.Invoke();
                },
                () => !IsRefreshing && IsRefreshEnabled));
            }
        }

        Command elementTapped = null;

        /// <summary>
        /// Element tapped <see cref="elementTapped" />
        /// </summary>
        /// <value>The element tapped.</value>
        public System.Windows.Input.ICommand ElementTapped
        {
            get
            {
                return elementTapped ?? (elementTapped = new Command(
                    (x) =>
                    {
                        // Ignored when the parameter is not a RealmObject, when the object is no
                        // longer valid (for example deleted or its realm closed), or when
                        // UserMayTapToStart is false.
                        if (x is RealmObject item)
                        {
                            if (item.IsValid == true
                                && UserMayTapToStart == true)
                            {
                                //getting id
                                var type = item.GetType();
                                // The id comes by reflection from a property named exactly
                                // "ObjectId". Types without it, null values and non-string values
                                // are all ignored.
                                var idValue = type.GetProperty("ObjectId")?.GetValue(item);

                                if (idValue != null)
                                {
                                    if (idValue is string guid)
                                    {
                                        //call Action
                                        OnTapped?.Invoke(guid);
                                        OnTappedAsync?.Invoke(guid);
                                    }
                                }
                            }
                        }

                    }));
            }
        }

        /// <summary>
        /// Tapping is allowed by default.
        /// </summary>
        public bool UserMayTapToStart { get; set; } = true;

        #endregion

        public DefaultCollectionViewViewModel()
        {
            // Items starts as an empty collection, not null.
            Items = new ObservableCollection<RealmObject>();
        }
    }
}
