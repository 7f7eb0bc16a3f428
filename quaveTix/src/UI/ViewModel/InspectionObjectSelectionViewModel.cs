/*
 * Backs an overlay that lists inspection objects, driven by two delegates from its host: one hides
 * the overlay, the other reloads the list. A tap on an object raises ItemSelectedEvent with that
 * object and its position in InspectionObjects, and hides the overlay when AutoHide is set. Close
 * hides first and then raises CancelEvent. Refresh runs the loader with true and keeps
 * IsRefreshing set while it runs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.UI.Models;
using Xamarin.Forms;

namespace quaveTix.UI.ViewModel
{
    /// <summary>
    /// Backs the inspection object selection overlay, whose objects are grouped by category.
    /// </summary>
    public class InspectionObjectSelectionViewModel : BaseViewModel
    {
        /// <summary>
        /// Public delegate fields rather than events; a tap gives subscribers the tapped object and
        /// its index.
        /// </summary>
        public EventHandler<SelectedItemChangedEventArgs> ItemSelectedEvent;
        public EventHandler CancelEvent;

        private readonly Action _hideAction;
        /// <summary>
        /// Called with true only by RefreshCommand.
        /// </summary>
        private readonly Func<bool, Task> _initList;
        private List<RInspectionObject> _inspectionObjects;
        private bool _areEntriesAvailable;
        private bool _closeButtonVisible;
        private bool _isRefreshing;
        private Command _closeCommand;
        private Command _refreshCommand;
        private Command<RInspectionObject> _onObjectTapped;

        /// <summary>
        /// Static, so one list is shared by every instance; nothing in this class assigns it.
        /// </summary>
        public static List<InspectionObjectGroup> GroupedList { get; set; }

        /// <summary>
        /// Either delegate may be null, because every use goes through a null check.
        /// </summary>
        public InspectionObjectSelectionViewModel(Action hideAction, Func<bool, Task> initList)
        {
            _hideAction = hideAction;
            _initList = initList;
            _inspectionObjects = new List<RInspectionObject>();
            // Starts true; only a caller can set it to false.
            _areEntriesAvailable = true;
        }

        public List<RInspectionObject> InspectionObjects
        {
            get => _inspectionObjects;
            set
            {
                _inspectionObjects = value;
                RaisePropertyChanged(nameof(InspectionObjects));
            }
        }

        public bool AreEntriesAvailable
        {
            get => _areEntriesAvailable;
            set
            {
                _areEntriesAvailable = value;
                RaisePropertyChanged(nameof(AreEntriesAvailable));
            }
        }

        public bool CloseButtonVisible
        {
            get => _closeButtonVisible;
            set
            {
                _closeButtonVisible = value;
                RaisePropertyChanged(nameof(CloseButtonVisible));
            }
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                _isRefreshing = value;
                RaisePropertyChanged(nameof(IsRefreshing));
            }
        }

        public bool AutoHide { get; set; }

        public ICommand CloseCommand
        {
            get
            {
                // Created on first read and cached, so every binding gets the same Command
                // instance.
                return _closeCommand ?? (_closeCommand = new Command(() =>
                {
                    _hideAction?.Invoke();
                    CancelEvent?.Invoke(this, EventArgs.Empty);
                }));
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                // IsRefreshing stays true until the loader's task completes. Without a loader it
                // goes true and then straight back to false.
                return _refreshCommand ?? (_refreshCommand = new Command(async () =>
                {
                    IsRefreshing = true;
                    if (_initList != null)
                    {
                        await _initList(true);
                    }

                    IsRefreshing = false;
                }));
            }
        }

        public ICommand OnObjectTapped
        {
            get
            {
                return _onObjectTapped ?? (_onObjectTapped = new Command<RInspectionObject>(inspectionObject =>
                {
                    // Taps are ignored while the base class reports IsBusy, and when the command
                    // parameter is null.
                    if (IsBusy || inspectionObject == null)
                    {
                        return;
                    }

                    // -1 when the list is null or does not contain the object; for example, the
                    // third entry gives 2.
                    var index = InspectionObjects?.IndexOf(inspectionObject) ?? -1;
                    ItemSelectedEvent?.Invoke(this, new SelectedItemChangedEventArgs(inspectionObject, index));

                    // AutoHide is false unless the host sets it, so by default the overlay stays
                    // open after a selection.
                    if (AutoHide)
                    {
                        _hideAction?.Invoke();
                    }
                }));
            }
        }

        /// <summary>
        /// These texts are looked up again on every read.
        /// </summary>
        public string Title => Localize.GetString("common_label_inspection_object");

        public static string LoadingMessage => Localize.GetString("common_message_loading_data");

        public static string SearchNotingFoundHint => Localize.GetString("search_no_match_toast");
    }
}
