using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LocalizationPortableLib;
using quaveTix.Manager.data;
using quaveTix.UI.Models;

namespace quaveTix.UI.ViewModel.CommunicationCenter
{
    /// <summary>
    /// The communication center task list and the state of the feedback step that a confirmed
    /// check-up offer asks for.
    /// </summary>
    public class CommunicationCenterTaskOverviewViewModel : BaseViewModel
    {
        private List<CommunicationCenterTaskItem> _items;
        private CommunicationCenterTaskItem _item;
        private bool _isTaskConfirmed;
        private bool _isFeedbackGridVisible;
        private string _feedbackMessage1;
        private string _feedbackMessage2;

        public CommunicationCenterTaskOverviewViewModel()
        {
            _items = new List<CommunicationCenterTaskItem>();
        }

        /// <summary>
        /// Refreshes the tasks from the server and rebuilds the list; onConfirmTask receives each
        /// confirm or decline tap of a row.
        /// </summary>
        public async Task LoadTasks(Action<CommunicationCenterTaskItem, bool> onConfirmTask)
        {
            IsBusy = true;

            CommunicationCenterManager.Instance.InitializeCustomLabels();
            await CommunicationCenterManager.Instance.UpdateCommunicationCenter(ignoreTaskOverviewPageCheck: true);

            Items = CommunicationCenterManager.Instance.GetTasks()
                                              .ToList()
                                              .Select(task => new CommunicationCenterTaskItem(task, onConfirmTask))
                                              .ToList();

            IsBusy = false;
        }

        /// <summary>
        /// Sends the answer, or queues it when offline; the manager shows any error itself and
        /// marks the task answered on success.
        /// </summary>
        public async Task UploadTask(CommunicationCenterTaskItem item, bool confirmed, bool feedbackConfirmed)
        {
            if (item?.Task == null || !item.Task.IsValid)
            {
                return;
            }

            item.IsBusy = true;
            await CommunicationCenterManager.Instance.UploadConfirmTask(item.Task.ObjectId, confirmed, feedbackConfirmed);
            item.IsBusy = false;
        }

        public List<CommunicationCenterTaskItem> Items
        {
            get => _items;
            private set
            {
                _items = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The task waiting for the feedback step.
        /// </summary>
        public CommunicationCenterTaskItem Item
        {
            get => _item;
            set
            {
                _item = value;
                RaisePropertyChanged();
            }
        }

        public bool IsTaskConfirmed
        {
            get => _isTaskConfirmed;
            set
            {
                _isTaskConfirmed = value;
                RaisePropertyChanged();
            }
        }

        public bool IsFeedbackGridVisible
        {
            get => _isFeedbackGridVisible;
            set
            {
                _isFeedbackGridVisible = value;
                RaisePropertyChanged();
            }
        }

        public string FeedbackMessage1
        {
            get => _feedbackMessage1;
            set
            {
                _feedbackMessage1 = value;
                RaisePropertyChanged();
            }
        }

        public string FeedbackMessage2
        {
            get => _feedbackMessage2;
            set
            {
                _feedbackMessage2 = value;
                RaisePropertyChanged();
            }
        }

        public string LabelTasks => Localize.GetString("common_label_task");

        public string LabelError => Localize.GetString("Error");

        public string LabelOk => Localize.GetString("Ok");

        public string MessageErrorWhileLoadingData => Localize.GetString("common_label_error_while_loading_data");
    }
}
