/*
 * Builds styled text as an ordered list of Xamarin.Forms spans, each holding a piece of text and
 * its color, and renders them into a FormattedString for labels. The indexed getters and setter
 * read or recolor single spans. For an index past the end they return an empty string or black, or
 * do nothing.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace quaveTix.UI.Helper
{
    public class ColoredText
    {
        private List<Span> spanList;

        public ColoredText()
        {
            spanList = new List<Span>();
        }

        public ColoredText(params Xamarin.Forms.Span[] spans)
        {
            spanList = new List<Span>(spans);
        }

        /// <summary>
        /// The given list is kept by reference rather than copied, so later changes to it show up
        /// here; a null list is what the null checks in the indexed accessors cover.
        /// </summary>
        public ColoredText(List<Span> spanList)
        {
            this.spanList = spanList;
        }

        public ColoredText(string text, Xamarin.Forms.Color color)
        {
            spanList = new List<Span>();

            AddText(text, color);
        }

        public void AddText(string text, Xamarin.Forms.Color color)
        {
            var span = new Span
            {
                Text = text,
                ForegroundColor = color
            };
            spanList.Add(span);
        }

        /// <summary>
        /// Returns two spans: the text in the given color followed by a red " *", so "Name" renders
        /// as "Name *" with a red asterisk.
        /// </summary>
        public static ColoredText GetTextWithRedMarker(string text, Color color)
        {
           
            var coloredText1 = new ColoredText(new List<Span>
            {
                new Xamarin.Forms.Span
                {
                    Text = text,
                    ForegroundColor = color
                },
                new Xamarin.Forms.Span
                {
                    Text = " *",
                    ForegroundColor = Xamarin.Forms.Color.Red
                }
            });

            return coloredText1;
        }

        public string GetTextValueAt(int index)
        {
            if (spanList != null && spanList.Count > index)
            {
                return spanList[index].Text;
            }

            return string.Empty;
        }

        public Color GetColorValueAt(int index)
        {
            if (spanList != null && spanList.Count > index)
            {
                return spanList[index].ForegroundColor;
            }

            return Color.Black;
        }

        public void SetColorAt(int index, Color color)
        {
            if (spanList != null && spanList.Count > index)
            {
                spanList[index].ForegroundColor = color;
            }
        }

        public string GetFirstTextValue()
        {
            return GetTextValueAt(0);
        }

        public string FirstTextValue => GetFirstTextValue();

        /// <summary>
        /// Builds a new FormattedString on every call, and so on every read of the FormattedString
        /// property, adding the same Span instances held here.
        /// </summary>
        public FormattedString ToFormattedString()
        {
            var formattedText = new FormattedString();

            foreach (var span in spanList)
            {
                formattedText.Spans.Add(span);
            }

            return formattedText;
        }

        public FormattedString FormattedString => ToFormattedString();
    }
}
