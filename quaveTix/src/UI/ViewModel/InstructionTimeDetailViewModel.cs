using Xamarin.Forms;

namespace quaveTix.UI.ViewModel
{
    /// <summary>
    /// The countdown of a training with a time limit, shown by InstructionTimeDetailView.
    /// </summary>
    public class InstructionTimeDetailViewModel : BaseViewModel
    {
        private int _maxSeconds;
        private int _ticks;
        private string _timeLeft = string.Empty;
        private double _progressBarWidth = 300;

        /// <summary>
        /// The whole time allowed for the training, in seconds.
        /// </summary>
        public int MaxSeconds
        {
            get => _maxSeconds;
            set
            {
                _maxSeconds = value;
                NotifyOnMainThread(nameof(MaxSeconds), nameof(Progress));
            }
        }

        /// <summary>
        /// Seconds used so far. The page's timer counts them up once per second from a pool
        /// thread, so the notifications are passed to the main thread.
        /// </summary>
        public int Ticks
        {
            get => _ticks;
            set
            {
                _ticks = value;
                NotifyOnMainThread(nameof(Ticks), nameof(Progress));
            }
        }

        public string TimeLeft
        {
            get => _timeLeft;
            set
            {
                _timeLeft = value;
                NotifyOnMainThread(nameof(TimeLeft));
            }
        }

        public double ProgressBarWidth
        {
            get => _progressBarWidth;
            set
            {
                _progressBarWidth = value;
                NotifyOnMainThread(nameof(ProgressBarWidth));
            }
        }

        /// <summary>
        /// Share of the allowed time already used, 0 to 100.
        /// </summary>
        public double Progress
        {
            get
            {
                if (_maxSeconds <= 0)
                {
                    return 0;
                }

                var progress = (double)_ticks / _maxSeconds * 100;
                return progress > 100 ? 100 : progress < 0 ? 0 : progress;
            }
        }

        private void NotifyOnMainThread(params string[] propertyNames)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                foreach (var propertyName in propertyNames)
                {
                    RaisePropertyChanged(propertyName);
                }
            });
        }
    }
}
