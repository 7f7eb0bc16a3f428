/*
 * Shows the safety ID cards stored in the Realm database in a tappable list and opens a card's
 * file on request. The list starts empty and is filled from the database each time the page
 * appears. A tap passes the card's object ID to ItemSelected, which asks for confirmation before
 * pushing AttachmentDisplayPage. A separate button triggers Skia-based PDF generation.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;
using RestSharp;
using Sentry;
using quaveTix.UI.Helper.Pdf;
using quaveTix.Core;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Newtonsoft.Json;
using Realms;
using quaveTix.Models.SafetyPass;
using quaveTix.UI.Views.CustomViews.CollectionViews;

namespace quaveTix.UI.Views.Testpages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SkiaPdfTestPage : ContentPage
    {
        private byte[] imgBytes;
        public SkiaPdfTestPage()
        {
            InitializeComponent();
            var template = new SkiaPdfListTemplate();
            DefaultCollectionViewContainer.SetDataTemplate(template);
            DefaultCollectionViewContainer.SetAsyncTapCallback(ItemSelected);
            // The list stays empty until OnAppearing fills it.
            DefaultCollectionViewContainer.SetItemSource(new ObservableCollection<RealmObject>());
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            AnimationViewLoading.IsVisible = true;
            AnimationViewLoading.InputTransparent = false;
            // The loading overlay blocks input for half a second before the cards are loaded.
            await Task.Delay(500);
            AnimationViewLoading.IsVisible = false;
            AnimationViewLoading.InputTransparent = true;
            var safetyCards = DBManager.GetInstance().All<RSafetyIdCard>();
            foreach (var card in safetyCards)
            {
                var itemSource = DefaultCollectionViewContainer.GetItemSource();
                // Every appearance re-queries all cards, so cards already in the collection are
                // skipped to avoid duplicates.
                if (!itemSource.Contains(card))
                {
                    itemSource.Add(card);
                }
            }
        }


        private async Task ItemSelected(string objectId)
        {
            Realm realm = DBManager.GetInstance();
            RSafetyIdCard safetyCardData = realm.Find<RSafetyIdCard>(objectId);
            // If the ID matches no card, Find yields null and the tap does nothing.
            if (safetyCardData != null)
            {
                bool result = await DisplayAlert("Open pdf",$"Open {safetyCardData.Name}" ,"Ok", "Cancel");
                if (result)
                {
                    
                    // The trailing slash joins the directory and file name into one path.
                    string folderPath = $"{FileSystem.AppDataDirectory}/";
                    string filename = safetyCardData.FileName;
                    await Navigation.PushAsync(new AttachmentDisplayPage(folderPath + filename, false));
                }
            }
        }
        
        private async void Button_OnClicked(object sender, EventArgs e)
        {

            PdfGenerator pdfGenerator = new PdfGenerator();
        }

        private void Button_ScreenshotToPdf_Clicked(object sender, EventArgs e)
        {
                // The call is not awaited, so the handler returns before generation finishes.
                MainThread.InvokeOnMainThreadAsync(async () =>
                {
                     await new PdfGenerator().SkiaGenerate();
                });
        }
    }
}
