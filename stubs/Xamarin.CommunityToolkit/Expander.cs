// Stand-in for the Xamarin.CommunityToolkit package: no registry here serves it. The app uses only
// the XAML control Expander (xmlns http://xamarin.com/schemas/2020/toolkit): a header that is
// always shown and a content (given directly or made from ContentTemplate) that is shown only
// while IsExpanded is true. A tap on the header toggles IsExpanded. There is no animation.
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.UI.Views")]

namespace Xamarin.CommunityToolkit.UI.Views
{
    /// <summary>
    /// Lays out its header above its content. The content sits in an inner holder whose IsVisible
    /// follows <see cref="IsExpanded"/>, so the content keeps its own IsVisible (which the app
    /// binds) and stays parented to the expander (RelativeSource AncestorType bindings resolve).
    /// </summary>
    [ContentProperty(nameof(Content))]
    public class Expander : StackLayout
    {
        public static readonly BindableProperty HeaderProperty =
            BindableProperty.Create(nameof(Header), typeof(View), typeof(Expander), default(View),
                propertyChanged: (b, o, n) => ((Expander)b).OnHeaderChanged((View)o, (View)n));

        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(Expander), default(View),
                propertyChanged: (b, o, n) => ((Expander)b).OnContentChanged((View)n));

        public static readonly BindableProperty ContentTemplateProperty =
            BindableProperty.Create(nameof(ContentTemplate), typeof(DataTemplate), typeof(Expander), default(DataTemplate),
                propertyChanged: (b, o, n) => ((Expander)b).UpdateContent());

        public static readonly BindableProperty IsExpandedProperty =
            BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((Expander)b).UpdateContent());

        private readonly ContentView _contentHolder;
        private readonly TapGestureRecognizer _headerTap;

        public Expander()
        {
            Spacing = 0;
            _contentHolder = new ContentView { IsVisible = false };
            Children.Add(_contentHolder);
            _headerTap = new TapGestureRecognizer();
            _headerTap.Tapped += (sender, e) => IsExpanded = !IsExpanded;
        }

        /// <summary>Always shown; tapping it toggles <see cref="IsExpanded"/>.</summary>
        public View Header
        {
            get => (View)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        /// <summary>Shown only while <see cref="IsExpanded"/> is true.</summary>
        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        /// <summary>Makes <see cref="Content"/> on the first expansion when no content was given.</summary>
        public DataTemplate ContentTemplate
        {
            get => (DataTemplate)GetValue(ContentTemplateProperty);
            set => SetValue(ContentTemplateProperty, value);
        }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        private void OnHeaderChanged(View oldHeader, View newHeader)
        {
            if (oldHeader != null)
            {
                oldHeader.GestureRecognizers.Remove(_headerTap);
                Children.Remove(oldHeader);
            }

            if (newHeader != null)
            {
                newHeader.GestureRecognizers.Add(_headerTap);
                Children.Insert(0, newHeader);
            }
        }

        private void OnContentChanged(View newContent)
        {
            _contentHolder.Content = newContent;
            UpdateContent();
        }

        private void UpdateContent()
        {
            if (IsExpanded && Content == null && ContentTemplate != null)
            {
                var template = ContentTemplate is DataTemplateSelector selector
                    ? selector.SelectTemplate(BindingContext, this)
                    : ContentTemplate;
                Content = template?.CreateContent() as View;
            }

            _contentHolder.IsVisible = IsExpanded && Content != null;
        }
    }
}
