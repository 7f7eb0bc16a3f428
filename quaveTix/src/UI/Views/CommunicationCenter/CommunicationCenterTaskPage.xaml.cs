/*
 * Shows one communication-center task: a view model is built from the message object id and bound
 * to the page, then the task's title, description and text fill the page title and two entry
 * grids.
 */
using quaveTix.UI.ViewModel.CommunicationCenter;
using quaveTix.UI.Views.CustomViews;

namespace quaveTix.UI.Views.CommunicationCenter
{
    public partial class CommunicationCenterTaskPage : SEContentPage
    {
        CommunicationCenterTaskViewModel viewModel;

        public CommunicationCenterTaskPage(string messageObjectId) : base(true, true)
        {
            InitializeComponent();
            viewModel = new CommunicationCenterTaskViewModel(messageObjectId);
            BindingContext = viewModel;
            // Must follow the view model's construction, since Task is read from it.
            Title = viewModel.Task.title;

            // The description is added as an HtmlLabel into the entry's top grid.
            entryDescription.TopEntryGrid.Children.Add(new HtmlLabel(){Text = viewModel.Task.description});
            entryInvitation.TopEntryGrid.Children.Add(new HtmlLabel(){Text = viewModel.Task.text});
        }
    }
}
