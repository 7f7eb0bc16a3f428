/*
 * Backs the measures section of a survey: an observable list of measure entries, plus fixed icon
 * names and a localized heading. Read-only mode hides the add icon by making it fully transparent
 * and exposes IsNotReadonly for bindings. The list starts empty in the constructor and can be
 * replaced only inside the class. Anyone holding the list can still add or remove entries.
 */
using LocalizationPortableLib;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace quaveTix.UI.ViewModel.Survey {
    public class SurveyMeasureViewModel : BaseViewModel {
        private ObservableCollection<MeasureEntry> measureListSource;
        private bool isReadonly;

        public string MeasureIcon { get { return "ic_modul_massnahmenv"; } }
        public string AddMeasureIcon { get { return "ic_add_circle_outline_black_24dp"; } }
        public string AddMeasureLabel { get { return Localize.GetString("dashboard_headline_measure"); } }


        public ObservableCollection<MeasureEntry> MeasureListSource {
            get { return measureListSource; }
            private set {
                measureListSource = value;
                RaisePropertyChanged("MeasureListSource");
            }
        }

        public bool IsReadonly {
            get { return isReadonly; }
            set {
                isReadonly = value;
                // IsNotReadonly and AddIconOpacity are derived from this value, so their change
                // notifications are raised here too.
                RaisePropertyChanged("IsReadonly");
                RaisePropertyChanged("IsNotReadonly");
                RaisePropertyChanged("AddIconOpacity");
            }
        }

        public bool IsNotReadonly { get { return !IsReadonly; } }

        public double AddIconOpacity {
            get {
                if (IsReadonly) {
                    return 0;
                }
                return 1;
            }
        }

        public SurveyMeasureViewModel(bool isReadonly) {
            MeasureListSource = new ObservableCollection<MeasureEntry>();
            IsReadonly = isReadonly;
        }

        /// <summary>
        /// One measure row; only Title notifies bound views of changes, and the two id properties
        /// do not.
        /// </summary>
        public class MeasureEntry : INotifyPropertyChanged {
            private string title;

            public event PropertyChangedEventHandler PropertyChanged;

            public string MeasureObjectId { get; set; }
            public string MeasureSamId { get; set; }

            public string Title {
                get { return title; }
                set {
                    title = value;
                    OnPropertyChanged("Title");
                }
            }

            protected void OnPropertyChanged(string name) {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
