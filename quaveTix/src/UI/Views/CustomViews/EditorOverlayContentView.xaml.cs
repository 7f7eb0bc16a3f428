/*
 * An editor overlay that sits inside a parent layout, hidden until shown, and hands finished input
 * back to callers. Show and Hide switch visibility and touch handling for both the overlay and its
 * parent. Hide also empties the editor. The Init overloads preload text and store a source string
 * with an optional completion callback, or a destination view. A click raises TextInputFinished
 * with the stored source, and typed text is mirrored into a static property.
 */
using System;
using quaveTix.UI.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.CustomViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditorOverlayContentView : ContentView
    {
        Layout<View> parent;

        public string source { get; set; }

        public object SourceClass { get; set; }

        public View DestinationView { get; set; }

        /// <summary>
        /// Static, so every instance writes to the same value, and the last text typed anywhere
        /// wins.
        /// </summary>
        public static string TypedText { get; set; }

        EventHandler<string> textInputFinished;

        public event EventHandler<string> TextInputFinished
        {
            add => textInputFinished += value;
            remove => textInputFinished -= value;
        }

        EventHandler<TextChangedEventArgs> onCompleted;

        public void OnTextInputFinished(string source)
        {
            textInputFinished?.Invoke(this, source);
        }

        public EditorOverlayContentView(Layout<View> parent)
        {
            InitializeComponent();

            BindingContext = new EditorOverlayViewModel();
            
            this.parent = parent;
            // The overlay is added to the parent before Hide runs. It therefore starts invisible,
            // and the parent ignores touches until Show.
            this.parent.Children.Add(this);

            Hide();
        }

        public EditorOverlayContentView()
        {
            InitializeComponent();
            BindingContext = new EditorOverlayViewModel();
        }

        public void Show()
        {
            IsVisible = true;

            InputTransparent = false;

            if (parent != null)
            {
                parent.InputTransparent = false;
            }

            editor.Focus();
        }

        public void Hide()
        {
            editor.Unfocus();

            IsVisible = false;

            InputTransparent = true;

            if (parent != null)
            {
                parent.InputTransparent = true;
            }

            // Clearing here means the next Show starts empty unless an Init overload sets text
            // first.
            editor.Text = string.Empty;
        }

        protected override void OnChildMeasureInvalidated()
        {
            base.OnChildMeasureInvalidated();
        }

        /// <summary>
        /// The add flag is not read. A null callback leaves onCompleted null, so a click raises the
        /// event but does not hide the overlay.
        /// </summary>
        public void Init(bool add, string source, string text, EventHandler<TextChangedEventArgs> onCompleted = null)
        {
            editor.Text = text;
            this.source = source;
            this.onCompleted = onCompleted;
        }

        public void InitializeAndShow(string text, EventHandler<TextChangedEventArgs> onCompleted = null)
        {
            Init(false, null, text, onCompleted);
            Show();
        }

        public void Init(View destinationLabel, string text)
        {
            editor.Text = text;
            DestinationView = destinationLabel;
        }

        public void InitWithSourceClass(object sourceClass, View destinationLabel, string text)
        {
            editor.Text = text;
            DestinationView = destinationLabel;
            SourceClass = sourceClass;
        }

        void Handle_Clicked(object sender, EventArgs e)
        {
            OnTextInputFinished(source);

            if (onCompleted != null)
            {
                // The old text is passed as null and the new text is the editor contents.
                onCompleted(this, new TextChangedEventArgs(null, editor.Text));
                Hide();
            }
        }

        void Handle_Completed(object sender, System.EventArgs e)
        {
            TypedText = (sender as DoneEditor).Text;
        }

        void Handle_TextChanged(object sender, TextChangedEventArgs e)
        {
            TypedText = e.NewTextValue;
        }
    }
}
