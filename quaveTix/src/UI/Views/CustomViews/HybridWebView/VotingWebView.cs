/*
 * Declares a Xamarin.Forms view that holds a voting page Url as a bindable property and exposes
 * loading, vote-end and certificate callbacks as settable actions. Nothing in this class invokes
 * them.
 */
using System;
using Xamarin.Forms;

namespace quaveTix.UI.Views.CustomViews.HybridWebView
{
    ///////////// CROSS-PLATFORM / SCREEN-SIZE AGNOSTIC VIEW /////////////
    public class VotingWebView : View
    {
        // sent by webview when voting ended
        public const string JS_EVENT_VOTE_END = "voteEnd";

        //// all properties
        public static readonly BindableProperty UrlProperty = BindableProperty.Create(nameof(Url), typeof(string), typeof(HybridWebViewV2), null, BindingMode.OneWay);

        public string Url
        {
            get => (string)GetValue(UrlProperty);
            set => SetValue(UrlProperty, value);
        }

        #region callbacks
        // functions to execute on loading
        public Action StartLoading { get; set; }
        public Action FinishedLoading { get; set; }

        /// <summary>
        /// The bool tells whether voting is done. The string carries the missing information when
        /// it is false.
        /// </summary>
        public Action<bool,string> VoteEnded { get; set; } // done, missinInfo(if done == false)

        public Action DoReloadDueToManualSSLTrust { get; set; }

        public Action<bool> InvalidServerCertificateReceivedCallback { get; set; }

        #endregion

        /// <summary>
        /// Only DoReloadDueToManualSSLTrust is cleared here. The other callbacks stay assigned.
        /// </summary>
        public void Cleanup()
        {
            DoReloadDueToManualSSLTrust = null;
        }

    }
}
