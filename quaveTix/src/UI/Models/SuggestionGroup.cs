/*
 * Observable group of not-yet-submitted suggestions whose title shows the item count.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;

using quaveTix.Core;
using quaveTix.UI.Helper;

namespace quaveTix.UI.Models
{
    public class SuggestionGroup : ObservableCollection<SuggestionItem>, INotifyPropertyChanged
    {
        protected override event PropertyChangedEventHandler PropertyChanged;

        public SuggestionGroup() : base()
        {
            // Restarts SuggestionItem's shared numbering, so items created after this group are
            // numbered from 1; items created before it keep their numbers.
            SuggestionItem.ResetCounter();
        }

        protected void OnPropertyChanged(String propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
            // Count changes arrive through this override, so the title is re-announced with them.
            // For example, after three adds it ends in "(3)".
            if (e.PropertyName == nameof(Count))
            {
                OnPropertyChanged(nameof(GroupNameAndCount));
            }
        }
        public String GroupNameAndCount => LocalizationPortableLib.Localize.GetString ("suggestion_not_yet_submitted") + " (" + Count.ToString() + ")";
    }
}
