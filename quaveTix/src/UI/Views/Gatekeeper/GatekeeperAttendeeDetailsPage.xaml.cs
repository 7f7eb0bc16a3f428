/*
 * Shows one attendee's personal data, photo and training status on a page whose view model is
 * built from the attendee id and oId and is also the binding context. On the first OnAppearing
 * only, the page awaits LoadAttendeeDetails and then DownloadPhoto. It then builds one card per
 * needed training in slTopicStatusList. Tapping the photo either opens a download prompt or shows
 * the downloaded file, with different handling on iOS and Android. IsBusy is set on construction
 * and on disappearing, and it is cleared once loading ends or when the page reappears.
 */
using System;
using System.Threading.Tasks;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Models.Gatekeeper;
using quaveTix.UI.ViewModel.Gatekeeper;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Gatekeeper
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GatekeeperAttendeeDetailsPage : SEContentPage
    {
        /// <summary>
        /// Created once in the constructor and used as BindingContext, so XAML bindings and the
        /// code below read the same attendee state.
        /// </summary>
        private GatekeeperAttendeeDetailsViewModel viewModel;
        
        /// <summary>
        /// Keeps the details load, photo download and card build to the first appearance. Later
        /// appearances, such as returning from AttachmentDisplayPage, only clear the busy state.
        /// </summary>
        bool pageAlreadyAppeared;

        /// <summary>
        /// IsBusy starts true so the page shows as busy before OnAppearing schedules the load.
        /// </summary>
        public GatekeeperAttendeeDetailsPage(int attendeeId, int oId) : base(true, true)
        {
            InitializeComponent();
            HideConnectivityStatusToolbarItem();

            viewModel = new GatekeeperAttendeeDetailsViewModel(attendeeId, oId);
            BindingContext = viewModel;

            Title = viewModel.LabelPersonalData;
            viewModel.IsBusy = true;
        }

        /// <summary>
        /// The checks go in order: a new photo prompts a download first, even if an older one was
        /// downloaded. Only a downloaded photo is opened. If neither flag is set, the tap does
        /// nothing.
        /// </summary>
        void OnPhotoTapped(object sender, EventArgs eventArgs)
        {
            if (viewModel.IsNewPhotoAvailable)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // gridRoot is passed so the prompt can be shown over this page's root layout.
                    await viewModel.ShowDownloadPhotoPrompt(gridRoot);
                });
            }
            else if (viewModel.WasPhotoDownloaded)
            {
                // The iOS path marks the page busy before navigating. OnDisappearing sets busy
                // again, and the else branch of OnAppearing clears it when the user comes back.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        viewModel.IsBusy = true;
                        // Awaiting the delay gives up the main thread for 100 ms, so the busy
                        // state set just before can be drawn before the push begins.
                        await Task.Delay(100);
                        await Navigation.PushAsync(new AttachmentDisplayPage(viewModel.PhotoPath, false));
                    });
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    // Android opens the photo through the platform file-intent service, using the
                    // attendee's stored MIME type, with no navigation and no busy change.
                    DependencyService.Get<IHandleFileIntent>().OpenExternalAppByMimeType(viewModel.Attendee.imageMimeType, viewModel.PhotoPath);
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!pageAlreadyAppeared)
            {
                pageAlreadyAppeared = true;

                // The order matters: SetupTopicStates reads Attendee.neededTrainings, so the
                // details must be loaded first. IsBusy is cleared only after the photo download
                // and the card build have both finished.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    viewModel.IsBusy = true;
                    await Task.Delay(100);
                    await viewModel.LoadAttendeeDetails();
                    await viewModel.DownloadPhoto();
                    SetupTopicStates();
                    viewModel.IsBusy = false;
                });

            }
            else
            {
                // Clears the busy state that OnDisappearing set while another page was on top.
                viewModel.IsBusy = false;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The page stays marked busy while hidden, until OnAppearing clears it again.
            viewModel.IsBusy = true;
        }

        /// <summary>
        /// Rebuilds the card list from scratch, and clearing it first means a repeat call does not
        /// duplicate cards. An empty neededTrainings list leaves slTopicStatusList empty.
        /// </summary>
        void SetupTopicStates()
        {
            // Counts the cards built so far to alternate their background colours.
            int i = 0;
            slTopicStatusList.Children.Clear();
            foreach (var topic in viewModel.Attendee.neededTrainings)
            {
                // Only a status of exactly "done" shows ic_done. Any other value, including null
                // or a different case, shows ic_declined.
                Image statusIndicator = new Image
                {
                    WidthRequest = 30,
                    HeightRequest = 30,
                    Margin = new Thickness(10, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.End,
                    Source = topic.utStatus == "done" ? "ic_done" : "ic_declined"
                };

                // Each value label gets the topic as its own BindingContext, so its path resolves
                // against that training entry rather than the page's view model.
                Label titleLabel = new Label
                {
                    BindingContext = topic,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Bold
                };
                titleLabel.SetBinding(Label.TextProperty, "utTitle");

                StackLayout titleLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Children = { titleLabel, statusIndicator }
                };

                // Each row pairs a caption, taken from the view model's label text with ":" added,
                // with a value label bound to a property of the topic.
                Label expiresLabel = new Label
                {
                    FontSize = (double)(new FontSizeConverter().ConvertFromInvariantString("Small")),
                    TextColor = Color.SlateGray,
                    Text = viewModel.LabelExpires + ":"
                };
                Label dateValidToLabel = new Label
                {
                    BindingContext = topic,
                    FontSize = (double)(new FontSizeConverter().ConvertFromInvariantString("Small")),
                    TextColor = Color.SlateGray
                };
                // Binds by path name, so a topic without a DateValidTo property leaves this label
                // empty rather than failing to build.
                dateValidToLabel.SetBinding(Label.TextProperty, "DateValidTo");

                StackLayout expiresLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center,
                    Children = { expiresLabel, dateValidToLabel }
                };

                Label lastConductedLabel = new Label
                {
                    FontSize = (double)(new FontSizeConverter().ConvertFromInvariantString("Small")),
                    TextColor = Color.SlateGray,
                    Text = viewModel.LabelLastConducted + ":"
                };
                Label dateLastConductedLabel = new Label
                {
                    BindingContext = topic,
                    FontSize = (double)(new FontSizeConverter().ConvertFromInvariantString("Small")),
                    TextColor = Color.SlateGray
                };
                dateLastConductedLabel.SetBinding(Label.TextProperty, "DateLastConducted");

                StackLayout lastConductedLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center,
                    Children = { lastConductedLabel, dateLastConductedLabel }
                };

                Label certNumberLabel = new Label
                {
                    FontSize = (double)(new FontSizeConverter().ConvertFromInvariantString("Small")),
                    TextColor = Color.SlateGray,
                    Text = viewModel.LabelCertificateNumber + ":"
                };
                Label certNumberValueLabel = new Label
                {
                    BindingContext = topic,
                    FontSize = (double)(new FontSizeConverter().ConvertFromInvariantString("Small")),
                    TextColor = Color.SlateGray
                };
                certNumberValueLabel.SetBinding(Label.TextProperty, "utCertNr");

                StackLayout certNumberLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center,
                    Children = { certNumberLabel, certNumberValueLabel }
                };

                Label jobProfileLabel = new Label
                {
                    FontSize = (double)(new FontSizeConverter().ConvertFromInvariantString("Small")),
                    TextColor = Color.SlateGray,
                    Text = viewModel.LabelJobProfile + ":"
                };
                Label jobProfileValueLabel = new Label
                {
                    BindingContext = topic,
                    FontSize = (double)(new FontSizeConverter().ConvertFromInvariantString("Small")),
                    TextColor = Color.SlateGray
                };
                jobProfileValueLabel.SetBinding(Label.TextProperty, "utProfile");

                StackLayout jobProfileLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center,
                    Children = { jobProfileLabel, jobProfileValueLabel }
                };

                // Stacks the rows top to bottom: title with status icon, expiry, last conducted,
                // certificate number and job profile.
                StackLayout frameContent = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Children = { titleLayout, expiresLayout, lastConductedLayout, certNumberLayout, jobProfileLayout }
                };

                // i++ is post-increment, so the first card (i=0) gets CellColorStraight, the
                // second (1) CellColorOdd and the third (2) CellColorStraight again.
                Frame topicFrame = new Frame
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HasShadow = false,
                    BorderColor = Colors.CellBorderColor,
                    CornerRadius = 0f,
                    Margin = 0,
                    Padding = 10,
                    BackgroundColor = i++ % 2 == 0 ? Colors.CellColorStraight : Colors.CellColorOdd,
                    Content = frameContent
                };

                // Cards are added in the same order as neededTrainings.
                slTopicStatusList.Children.Add(topicFrame);
            }
        }
    }
}
