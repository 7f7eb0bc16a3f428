/*
 * A selectable survey answer whose selection state is also written into the stored RSurveyAnswer
 * inside a DBManager write.
 */
using System;

using quaveTix.Core;
using quaveTix.Models.survey;

namespace quaveTix.UI.Models
{
    public class SurveyAnswerTypeItem : BaseViewModel, ICloneable
    {
        private RSurveyAnswer surveyAnswer;
        private bool isSelected;
        public System.Windows.Input.ICommand OnAnswerSelectedCommand { get; set; }

        public SurveyAnswerTypeItem()
        {
            // The command toggles the item passed as its parameter, not necessarily this instance.
            this.OnAnswerSelectedCommand = new Xamarin.Forms.Command<SurveyAnswerTypeItem>(this.OnAnswerSelected);
        }

        public void OnAnswerSelected(Object sender)
        {
            SurveyAnswerTypeItem item = sender as SurveyAnswerTypeItem;
            if (item != null)
            {
                item.IsSelected = !item.IsSelected;
            }
        }

        public object Clone()
        {
            // Shallow copy: the clone shares the same RSurveyAnswer and command object with the
            // original.
            return MemberwiseClone();
        }

        public RSurveyAnswer SurveyAnswer
        {
            get => surveyAnswer;
            set
            {
                surveyAnswer = value;
                RaisePropertyChanged("SurveyAnswer");
            }
        }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                isSelected = value;
                // When DBManager.GetInstance returns null the write is skipped, but the local flag
                // and notification still change. surveyAnswer must be set before the item is
                // selected.
                DBManager.GetInstance()?.Write(() =>
                {
                    this.surveyAnswer.IsSelected = value;
                });
                RaisePropertyChanged("IsSelected");
            }
        }
    }
}
