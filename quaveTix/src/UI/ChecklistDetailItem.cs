/*
 * Plain item for checklist detail lists, with a title and a headline. Neither property raises
 * change notifications.
 */
namespace quaveTix.UI
{
    public class ChecklistDetailItem
    {
        public ChecklistDetailItem()
        {
        }

        public ChecklistDetailItem(string title)
        {
            // Only ItemHeadline receives the argument, so Title stays null.
            this.ItemHeadline = title;
        }

        public string Title { get; set; }

        private string itemHeadline;

        public string ItemHeadline   
        {
            get{return itemHeadline;}
            set{itemHeadline = value;}
        }
    }
}
