using Xamarin.Forms;

namespace quaveTix.UI.ViewModel
{
    /// <summary>
    /// Texts of the busy overlay: a main message and an optional detail line below the spinner.
    /// </summary>
    public class InfoOverlayViewModel : BaseViewModel
    {
        private string _infoText;
        private string _detailText;
        private Color _textColor = Color.Black;

        public string InfoText
        {
            get => _infoText;
            set
            {
                _infoText = value;
                RaisePropertyChanged(nameof(InfoText));
            }
        }

        /// <summary>
        /// The detail line is shown only while this holds text.
        /// </summary>
        public string DetailText
        {
            get => _detailText;
            set
            {
                _detailText = value;
                RaisePropertyChanged(nameof(DetailText));
                RaisePropertyChanged(nameof(IsDetailTextVisible));
            }
        }

        public bool IsDetailTextVisible => !string.IsNullOrWhiteSpace(DetailText);

        public Color TextColor
        {
            get => _textColor;
            set
            {
                _textColor = value;
                RaisePropertyChanged(nameof(TextColor));
            }
        }
    }
}
