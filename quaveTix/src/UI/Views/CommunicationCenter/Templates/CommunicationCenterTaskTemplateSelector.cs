/*
 * Picks the view that renders each communication-center task row. Group-training tasks get one
 * view, other tasks get the checkup view, and anything else gets an empty view. The three
 * templates are built once in the constructor and reused for every row.
 */
using Xamarin.Forms;
using quaveTix.UI.Models;

namespace quaveTix.UI.Views.CommunicationCenter.Templates
{
	public class CommunicationCenterTaskTemplateSelector : DataTemplateSelector
	{
		DataTemplate GroupTrainingTemplate { get; }
		DataTemplate CheckupTemplate { get; }
		DataTemplate EmptyTemplate { get; }

		public CommunicationCenterTaskTemplateSelector()
		{
			GroupTrainingTemplate = new DataTemplate(typeof(CommunicationCenterGroupTrainingTemplate));
			CheckupTemplate = new DataTemplate(typeof(CommunicationCenterCheckupTemplate));
			EmptyTemplate = new DataTemplate(typeof(CommunicationCenterEmptyTemplate));
		}

		#region Override methods.

		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
			// Items of another type, or with a null Task, skip to the empty view.
			if (item is CommunicationCenterTaskItem taskItem && taskItem.Task != null)
			{
				// Any task whose IsGroupTraining is false uses the checkup view.
				return taskItem.Task.IsGroupTraining ? GroupTrainingTemplate : CheckupTemplate;
			}

			return EmptyTemplate; // Fail safe
		}

		#endregion
	}
}
