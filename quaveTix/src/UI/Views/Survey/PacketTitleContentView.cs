/*
 * Shows packet titles as a stack of bordered label frames inside one outer card that the view
 * places into a caller-supplied root stack. The constructor builds the card and appends the view
 * to that root at once. AddTitles appends one inner frame per title, rebuilding and re-attaching
 * the card first if it was torn down. Removing titles one at a time detaches the view and drops
 * the card once the last title goes, while RemoveAllPacketTitles only empties the list and leaves
 * the card attached.
 */
using System.Linq;
using quaveTix.Helper;
using Xamarin.Forms;

namespace quaveTix.UI.Views.Survey
{
    public class PacketTitleContentView : ContentView
    {
        /// <summary>
        /// The same value is assigned to both the view and its outer frame.
        /// </summary>
        public const string PACKET_TITLE_FRAME_CLASS_ID = "packet_title_frame";
        const int FONT_SIZE_PACKET_FRAME_TITLE = 22;

        Frame packetTitleFrameContainer;

        public PacketTitleContentView(StackLayout surveyRootStackContainer)
        {
            ClassId = PACKET_TITLE_FRAME_CLASS_ID;
            InitPacketTitleFrame(surveyRootStackContainer);
        }

        /// <summary>
        /// Builds a new card whose inner StackLayout starts empty and holds the title frames, then
        /// appends this view to the end of the root stack; calling it again re-attaches the view
        /// after it was removed.
        /// </summary>
        void InitPacketTitleFrame(StackLayout surveyRootStackContainer)
        {
            packetTitleFrameContainer = new Frame
            {
                ClassId = PACKET_TITLE_FRAME_CLASS_ID,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                BorderColor = Colors.FrameOutlineColor,
                BackgroundColor = Color.White,
                HasShadow = true,
                Margin = new Thickness(5, 5),
                CornerRadius = 3f,
                Content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.White
                }
            };

            Content = packetTitleFrameContainer;
            surveyRootStackContainer.Children.Add(this);
        }

        public void AddTitles(System.Collections.Generic.IEnumerable<string> titles, StackLayout surveyRootStackContainer)
        {
            // Null only after RemoveLastPacketTitle removed the final title and detached the view,
            // so the card is rebuilt and re-added before titles go in.
            if (packetTitleFrameContainer == null)
            {
                InitPacketTitleFrame(surveyRootStackContainer);
            }

            foreach (var title in titles)
            {
                // If Content is not a StackLayout the match fails and the title is skipped without
                // error.
                if (packetTitleFrameContainer?.Content is StackLayout scr)
                {
                    var childs = scr.Children;

                    childs.Add(new Frame
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BorderColor = Colors.SAM_CDC,
                        BackgroundColor = Color.White,
                        HasShadow = false,
                        CornerRadius = 1f,
                        Content = new Label
                        {
                            FontSize = FONT_SIZE_PACKET_FRAME_TITLE,
                            Text = title
                        }
                    });
                }
            }
        }

        public void RemoveLastPacketTitle(StackLayout surveyRootStackContainer)
        {
            if (packetTitleFrameContainer?.Content is StackLayout scr)
            {
                if (!scr.Children.Any())
                {
                    return;
                }

                // With three titles two remain and the method returns below; with one title the
                // list is now empty and teardown follows.
                scr.Children.RemoveAt(scr.Children.Count - 1);

                if (scr.Children.Any())
                {
                    return;
                }

                // The card is dropped only when the view is still in the root; otherwise it stays
                // with an empty list and AddTitles reuses it without re-attaching.
                if (surveyRootStackContainer.Children.Contains(this))
                {
                    packetTitleFrameContainer = null;
                    surveyRootStackContainer.Children.Remove(this);
                }
            }
        }

        /// <summary>
        /// Unlike removing titles one by one, this keeps the card and the view attached even when
        /// the list ends up empty.
        /// </summary>
        public void RemoveAllPacketTitles()
        {
            if (packetTitleFrameContainer?.Content is StackLayout scr && scr.Children.Any())
            {
                scr.Children.Clear();
            }
        }
    }
}
