using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using quaveTix.Manager.data;
using quaveTix.UI.Helper;
using Version.Plugin;
using Xamarin.Forms;

namespace quaveTix.Core
{
    /// <summary>
    /// Settings of the running app session: the execution mode, the place the user picked as the
    /// default for the modules, the offline flag of the connectivity icon and the terminal mode.
    /// The single instance is the binding context of UserAndPlaceBar (Username,
    /// CurrentPlaceFullPath). The place and the offline flag live in memory only, so a restart or
    /// Logout() starts without a place.
    /// </summary>
    public class GlobalSettings : INotifyPropertyChanged
    {
        public const int MODE_DEV = EXECUTION_MODE.DEV;
        public const int MODE_PROD = EXECUTION_MODE.PROD;

        /// <summary>
        /// One of the EXECUTION_MODE values. Starts as MODE_DEV; the app sets it in its constructor
        /// and then replaces it with the mode remembered in the application properties.
        /// </summary>
        public static int CurrentMode { get; set; } = MODE_DEV;

        private static readonly object SyncRoot = new object();
        private static volatile GlobalSettings _instance;

        private string _currentPlaceObjectId;
        private string _currentPlaceId;
        private string _currentPlaceFullPath;

        private GlobalSettings()
        {
        }

        public static GlobalSettings Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new GlobalSettings();
                        }
                    }
                }

                return _instance;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Set when the device lost the connection (or the user chose to stay offline), so the
        /// next reconnect can offer the waiting queue items.
        /// </summary>
        public bool WasOffline { get; set; }

        /// <summary>
        /// The terminal mode switch of the login method page (application property
        /// AP_TerminalModeEnabled). False while no application is running.
        /// </summary>
        public bool IsTerminalModeOn
        {
            get
            {
                try
                {
                    return Application.Current != null &&
                           ApplicationPropertyManager.Instance.IsPropertyValueTrue(
                               APPLICATION_PROPERTY_KEY.AP_TerminalModeEnabled, false);
                }
                catch (Exception e)
                {
                    Logger.WriteLine("IsTerminalModeOn: " + e.Message);
                    return false;
                }
            }
        }

        public bool IsNotTerminalModeOn => !IsTerminalModeOn;

        /// <summary>
        /// The version of the installed app.
        /// </summary>
        public string AppVersion => CrossVersion.Current.Version;

        /// <summary>
        /// The signed-in user's full name, else the login name; empty when nobody is signed in.
        /// </summary>
        public string Username
        {
            get
            {
                try
                {
                    var user = DBManager.GetInstance()?.All<RUser>().FirstOrDefault();
                    if (user == null)
                    {
                        return string.Empty;
                    }

                    var fullName = $"{user.FirstName} {user.LastName}".Trim();
                    return string.IsNullOrWhiteSpace(fullName) ? user.LoginName ?? string.Empty : fullName;
                }
                catch (Exception e)
                {
                    Logger.WriteLine("Username: " + e.Message);
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// The object id (Realm key) of the selected place, or null.
        /// </summary>
        public string CurrentPlaceObjectId
        {
            get => _currentPlaceObjectId;
            private set => SetField(ref _currentPlaceObjectId, value);
        }

        /// <summary>
        /// The server id (pId) of the selected place, or null.
        /// </summary>
        public string CurrentPlaceId
        {
            get => _currentPlaceId;
            private set => SetField(ref _currentPlaceId, value);
        }

        /// <summary>
        /// The path of the selected place as shown in the bar (its name when no path is stored), or
        /// an empty string.
        /// </summary>
        public string CurrentPlaceFullPath
        {
            get => _currentPlaceFullPath ?? string.Empty;
            private set => SetField(ref _currentPlaceFullPath, value);
        }

        public bool IsCurrentlyAPlaceSelected => !string.IsNullOrWhiteSpace(CurrentPlaceObjectId);

        /// <summary>
        /// Makes the place the default of the modules. A null place (one that was not found)
        /// clears the selection. Only the ids and the path are kept, not the Realm object.
        /// </summary>
        public void SetPlace(RPlace place)
        {
            if (place == null || !place.IsValid)
            {
                ResetPlace();
                return;
            }

            CurrentPlaceObjectId = place.objectId;
            CurrentPlaceId = place.pId;
            CurrentPlaceFullPath = string.IsNullOrWhiteSpace(place.FullPath) ? place.pName : place.FullPath;
            OnPropertyChanged(nameof(IsCurrentlyAPlaceSelected));
        }

        public void ResetPlace()
        {
            CurrentPlaceObjectId = null;
            CurrentPlaceId = null;
            CurrentPlaceFullPath = null;
            OnPropertyChanged(nameof(IsCurrentlyAPlaceSelected));
        }

        /// <summary>
        /// Forgets the session state: the selected place and the offline flag.
        /// </summary>
        public void Logout()
        {
            ResetPlace();
            WasOffline = false;
            OnPropertyChanged(nameof(Username));
        }

        private void SetField(ref string field, string value, [CallerMemberName] string propertyName = null)
        {
            if (field == value)
            {
                return;
            }

            field = value;
            OnPropertyChanged(propertyName);
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
