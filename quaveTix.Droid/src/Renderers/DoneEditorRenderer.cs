/*
 * Styles the native text field for a DoneEditor when an element attaches: an optional rounded
 * border, an optional minimum line count, text and hint colors, and a Done keyboard action. It
 * copies the placeholder into the native hint. Text equal to either of two localized placeholder
 * strings is cleared, so the hint shows instead of that text.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views.InputMethods;
using Android.Widget;
using LocalizationPortableLib;
using quaveTix.UI.Views.CustomViews;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;

namespace quaveTix.Droid.Renderers
{
    /// <summary>
    /// override the editor renderer
    /// </summary>
    public class DoneEditorRenderer : EditorRenderer
    {
        #region Constructors

        /// <summary>
        /// (c)tor
        /// </summary>
        /// <param name="context">Context</param>
        public DoneEditorRenderer(Context context) : base(context)
        {
        }

        #endregion

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Editor> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                // A direct cast, so an element that is not a DoneEditor throws here instead of
                // skipping the styling.
                DoneEditor doneEditor = (DoneEditor)Element;
                if (doneEditor != null)
                {
                    if (doneEditor.HasRoundedCorner)
                    {
                        // Replaces the control's background, so the default background is gone
                        // whenever a rounded border is used.
                        ApplyBorder(doneEditor.BorderColor.ToAndroid(), doneEditor.BorderCornerRadius, doneEditor.BorderStrenght);
                    }

                    if (doneEditor.HasMinLines)
                    {
                        Control.SetMinLines(doneEditor.MinLines);
                    }
					Control.SetTextColor(doneEditor.TextColor.ToAndroid());
					Control.SetHintTextColor(doneEditor.PlaceholderColor.ToAndroid());
				}

                Control.ImeOptions = ImeAction.Done;
                Control.Hint = e.NewElement.Placeholder;
                if (e.NewElement.Text == Localize.GetString("comment_view_editor_placeholder_subject") ||
                    e.NewElement.Text == Localize.GetString("comment_view_editor_placeholder_comment"))
                    Control.Text = "";
                else
                    Control.Text = e.NewElement.Text;
            }
        }

        private void ApplyBorder(Android.Graphics.Color borderColor, int cornerRadius, int borderStrength)
        {
            var gradientDrawable = new GradientDrawable();

            gradientDrawable.SetCornerRadius(cornerRadius);
            // Stroke width and corner radius are passed as raw pixels, with no density conversion.
            gradientDrawable.SetStroke(borderStrength, borderColor);

            Control.Background = gradientDrawable;
        }
    }
}
