/*
 * Holds bindable state for an info view: an image and a description that notify on change, plus
 * button text and colour fixed at construction.
 */
using LocalizationPortableLib;
using Xamarin.Forms;

namespace quaveTix.UI.ViewModel
{
    public class SammyInfoViewModel : BaseViewModel
    {
        private string sammyImage;

        private string descriptionText;

        public string SammyImage
        {
            get => sammyImage;
            set
            {
                sammyImage = value;
                RaisePropertyChanged(nameof(SammyImage));
            }
        }

        public string DescriptionText
        {
            get => descriptionText;
            set
            {
                descriptionText = value;
                RaisePropertyChanged(nameof(DescriptionText));
            }
        }

        public string ButtonText { get; set; }

        public Color TextColor { get; set; }

        /// <summary>
        /// ButtonText and TextColor are plain auto-properties, so reassigning them later raises no
        /// change notification.
        /// </summary>
        public SammyInfoViewModel(Color textColor)
        {
            ButtonText = Localize.GetString("common_label_refresh");
            this.TextColor = textColor;
        }
    }
}
