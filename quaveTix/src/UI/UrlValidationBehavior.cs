using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using quaveTix.Manager.data;
using quaveTix.UI.Helper;
using Xamarin.Forms;

namespace quaveTix.UI
{
    /// <summary>
    /// Checks a server address with the server (URL check, then the login labels) and reports the
    /// result; attached to an entry, it hides the last error while the address is edited.
    /// </summary>
    public class UrlValidationBehavior : Behavior<Entry>
    {
        private bool _isBusy;
        private bool _isValid;
        private bool _isNotValid;
        private string _isNotValidText;

        /// <summary>
        /// Raised after every check: Key is true when the address is valid, Value when the privacy
        /// notice can be shown; the message describes a failure and is empty on success.
        /// </summary>
        public event Action<KeyValuePair<bool, bool>, string> UrlCheckDone;

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                _isBusy = value;
                OnPropertyChanged();
            }
        }

        public bool IsValid
        {
            get => _isValid;
            private set
            {
                _isValid = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True only after a check that failed, so no error is shown before the first check.
        /// </summary>
        public bool IsNotValid
        {
            get => _isNotValid;
            private set
            {
                _isNotValid = value;
                OnPropertyChanged();
            }
        }

        public string IsNotValidText
        {
            get => _isNotValidText;
            private set
            {
                _isNotValidText = value;
                OnPropertyChanged();
            }
        }

        public async Task CheckUrl(string url)
        {
            IsBusy = true;

            bool isValid = false;
            bool isPrivacyNoticeAvailable = false;
            string message = string.Empty;

            try
            {
                string convertedUrl = DataConverter.ConvertUrl(url);

                if (convertedUrl == DataConverter.INVALID_URL)
                {
                    message = Localize.GetString("common_message_invalid_url");
                }
                else
                {
                    // After a certificate decision the check runs again with the same address.
                    SamResponse response = await RequestFactory.Create(RequestType.Authenticate)
                        .HandleUrlValidation(() => CheckUrl(url), convertedUrl);

                    if (response != null && response.Success)
                    {
                        isValid = true;
                        // The login labels are stored by now, so the privacy notice can be read.
                        isPrivacyNoticeAvailable = LegalNoticeManager.ShouldShowLegalNoticeButton();
                    }
                    else
                    {
                        message = string.IsNullOrWhiteSpace(response?.Message)
                            ? Localize.GetString("api_response_unknown_error")
                            : response.Message;
                    }
                }
            }
            catch (UriFormatException e)
            {
                Logger.WriteLine(e.Message);
                message = Localize.GetString("common_message_invalid_url");
            }
            catch (Exception e)
            {
                Logger.WriteLine(e.Message);
                message = e.Message;
            }

            IsValid = isValid;
            IsNotValid = !isValid;
            IsNotValidText = message;
            IsBusy = false;

            UrlCheckDone?.Invoke(new KeyValuePair<bool, bool>(isValid, isPrivacyNoticeAvailable), message);
        }

        protected override void OnAttachedTo(Entry entry)
        {
            base.OnAttachedTo(entry);
            entry.TextChanged += OnEntryTextChanged;
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        private void OnEntryTextChanged(object sender, TextChangedEventArgs eventArgs)
        {
            IsNotValid = false;
        }
    }
}
