/*
 * Wraps a CollectionView (CollectionViewRoot) in a Grid and gives it its own
 * DefaultCollectionViewViewModel as binding context. Callers set items, template, selection mode
 * and tap or reload callbacks through setter methods, which write straight to the inner view or to
 * the view model. The three bindable properties reach the view model only through their change
 * handlers. SetLoadingView shows or hides an overlay grid holding a localized "loading"
 * InfoOverlayView and sets the view model's IsRefreshing flag.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Realms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using quaveTix.UI.ViewModel;

namespace quaveTix.UI.Views.CustomViews.CollectionViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DefaultCollectionViewContainer : Grid
    {
        /// <summary>
        /// Because propertyChanged only fires when a value differs from the current one, the view
        /// model keeps its own ItemSpace until a value other than 0.0 is set.
        /// </summary>
        public static readonly BindableProperty ItemSpaceProperty = BindableProperty.Create(nameof(ItemSpace), typeof(double), 
            typeof(DefaultCollectionViewContainer), 0.0, BindingMode.TwoWay, propertyChanged: OnItemSpacePropertyChanged);  

        public static readonly BindableProperty IsRefreshEnabledProperty = BindableProperty.Create(nameof(IsRefreshEnabled), typeof(bool),
            typeof(RefreshView), false, BindingMode.TwoWay, propertyChanged: OnRefreshEnabledChanged);
        
        public static readonly BindableProperty LoadingSpinnerColorProperty = BindableProperty.Create(nameof(LoadingSpinnerColor), typeof(Xamarin.Forms.Color),
            typeof(RefreshView), Xamarin.Forms.Color.Black, BindingMode.TwoWay, propertyChanged: OnLoadingSpinnerColorChanged);

        /// <summary>
        /// Set as BindingContext in the constructor, so child views declared in XAML inherit it and
        /// bind against it.
        /// </summary>
        private readonly DefaultCollectionViewViewModel viewModel;
        private readonly InfoOverlayView infoOverlayView;
        /// <summary>
        /// Created once and reused. It is only in the visual tree while the loading view is shown,
        /// and it hosts infoOverlayView.
        /// </summary>
        private readonly Grid gridContainerLoadingView;

        public DefaultCollectionViewContainer()
        {
            InitializeComponent();
            viewModel = new DefaultCollectionViewViewModel();
            BindingContext = viewModel;
            // Starts input-transparent so that, even if attached, it does not swallow taps until
            // SetLoadingView(true) turns this off.
            gridContainerLoadingView = new Grid { InputTransparent = true };
            infoOverlayView = new InfoOverlayView("#ffffff");
            // The loading text is set once here from the localization key and is not changed when
            // the overlay is shown again.
            infoOverlayView.ViewModel.InfoText = LocalizationPortableLib.Localize.GetString("common_message_loading_data"); 

        }

        /// <summary>
        /// The collection is assigned as is. Later additions to or removals from it appear in the
        /// list without calling this again, because CollectionView tracks CollectionChanged.
        /// </summary>
        public void SetItemSource<T>(ObservableCollection<T> realmObjects) where T : RealmObject
        {
            CollectionViewRoot.ItemsSource = realmObjects;
        }

        /// <summary>
        /// This returns the same collection only when the source's runtime type is exactly
        /// ObservableCollection&lt;RealmObject&gt;. A collection of a derived type, as set by
        /// SetItemSource&lt;T&gt;, is returned as a new collection holding the same items.
        /// </summary>
        public ObservableCollection<RealmObject> GetItemSource()
        {
            if (CollectionViewRoot.ItemsSource is ObservableCollection<RealmObject> items)
            {
                return items;
            }

            if (CollectionViewRoot.ItemsSource is System.Collections.Generic.IEnumerable<RealmObject> derivedItems)
            {
                return new ObservableCollection<RealmObject>(derivedItems);
            }

            return new ObservableCollection<RealmObject>();
        }

        public void SetSelectionMode(SelectionMode selectionMode)
        {
            CollectionViewRoot.SelectionMode = selectionMode;
        }

        /// <summary>
        /// Gives callers direct access for anything the setter methods here do not cover.
        /// </summary>
        public Xamarin.Forms.CollectionView GetRootCollectionView => CollectionViewRoot;

        /// <summary>
        /// Both this and the async variant are only stored on the view model, which decides when to
        /// call them.
        /// </summary>
        public void SetTapCallback(Action<string> itemTapped)
        {
            viewModel.OnTapped = itemTapped;
        }

        public void SetAsyncTapCallback(Func<string, Task> itemTapped)
        {
            viewModel.OnTappedAsync = itemTapped;
        }

        public void SetReloadCallback(Func<Task> reload)
        {
            viewModel.Reload = reload;
        }

        public void SetUserMayTap(bool mayTap)
        {
            viewModel.UserMayTapToStart = mayTap;
        }

        public void SetDataTemplate(DataTemplate dataTemplate)
        {
            CollectionViewRoot.ItemTemplate = dataTemplate;
        }
        
        public double ItemSpace
        {
            get => (double)GetValue(ItemSpaceProperty); 
            set => SetValue(ItemSpaceProperty, value);
        }        
        
        public bool IsRefreshEnabled
        {
            get => (bool)GetValue(IsRefreshEnabledProperty); 
            set => SetValue(IsRefreshEnabledProperty, value);
        }
        public Color LoadingSpinnerColor
        {
            get => (Color)GetValue(LoadingSpinnerColorProperty); 
            set => SetValue(LoadingSpinnerColorProperty, value);
        }

        /// <summary>
        /// A null value, a non-double value or a target that is not this container is ignored. For
        /// example, setting ItemSpace = 8 writes 8 to viewModel.ItemSpace.
        /// </summary>
        private static void OnItemSpacePropertyChanged(BindableObject bindableObject, object oldValue, object newValue)
        {
            if (newValue == null)
            {
                return;
            }

            if (newValue is double number)
            {
                if (bindableObject is DefaultCollectionViewContainer defaultCollectionViewContainer)
                {
                    defaultCollectionViewContainer.viewModel.ItemSpace = number;
                }
            }
        }
        
        /// <summary>
        /// Same pattern as the item-space handler: only a bool on this container type reaches
        /// viewModel.IsRefreshEnabled.
        /// </summary>
        private static void OnRefreshEnabledChanged(BindableObject bindableObject, object oldValue, object newValue)
        {
            if (newValue == null)
            {
                return;
            }

            if (newValue is bool isEnabled)
            {
                if (bindableObject is DefaultCollectionViewContainer defaultCollectionViewContainer)
                {
                    defaultCollectionViewContainer.viewModel.IsRefreshEnabled = isEnabled;
                }
            }
        }
        
        private static void OnLoadingSpinnerColorChanged(BindableObject bindableObject, object oldValue, object newValue)
        {
            if (newValue == null)
            {
                return;
            }

            if (newValue is Xamarin.Forms.Color color)
            {
                if (bindableObject is DefaultCollectionViewContainer defaultCollectionViewContainer)
                {
                    defaultCollectionViewContainer.viewModel.LoadingSpinnerColor = color;
                }
            }
        }

        /// <summary>
        /// The work is posted to the main thread, so calls from background tasks are safe, but it
        /// runs after this method returns. Calling with true twice in a row adds the grid only once.
        /// </summary>
        public void SetLoadingView(bool show)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (show)
                {
                    viewModel.IsRefreshing = true;
                    gridContainerLoadingView.InputTransparent = false;
                    // The overlay is added in the same branch as the grid, so it is attached once
                    // together with it.
                    if (!DefaultCollectionViewContainerRoot.Children.Contains(gridContainerLoadingView))
                    {
                        DefaultCollectionViewContainerRoot.Children.Add(gridContainerLoadingView);
                        gridContainerLoadingView.Children.Add(infoOverlayView);
                    }
                }
                else
                {
                    viewModel.IsRefreshing = false;
                    gridContainerLoadingView.InputTransparent = true;
                    // Removing a child that is not present just returns false. Hiding twice, or
                    // hiding before ever showing, does nothing extra.
                    DefaultCollectionViewContainerRoot.Children.Remove(gridContainerLoadingView);
                    gridContainerLoadingView.Children.Remove(infoOverlayView);
                }
            });
        }

        private void CollectionViewRoot_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        public void ScrollToItem(int itemIndex, int groupIndex, bool animated = true)
        {
            // The item is scrolled to the start of the visible area. For an ungrouped list, pass
            // -1 as groupIndex, the value Xamarin.Forms itself defaults to.
            CollectionViewRoot.ScrollTo(itemIndex, groupIndex, ScrollToPosition.Start, animated);
        }
    }
}
