/*
 * A StackLayout subclass that stores appearance settings: a gradient color list and direction, a
 * fill color, a corner radius, a circle flag and a border color and width. It does no drawing
 * itself; it only holds these values for whatever code renders the layout. FillColor,
 * RoundedCornerRadius, MakeCircle, BorderColor and BorderWidth are bindable properties with
 * defaults. GradientColors and GradientMode are plain properties.
 */
using System;
using Xamarin.Forms;

namespace quaveTix.UI.Views.CustomViews
{
    public class GradientStackLayout : StackLayout
    {
        /// <summary>
        /// This is a comma-separated list of hex colors. It is a plain property, so changing it
        /// raises no property-changed notification. It must be set before Colors is read.
        /// </summary>
        public string GradientColors { get; set; }

        /// <summary>
        /// The list is parsed again on every read: the string is split on commas, each part is
        /// trimmed, and each part is passed to Color.FromHex. For example, "#FF0000, #0000FF" gives
        /// two colors, red then blue, in that order.
        /// </summary>
        public Color[] Colors
        {
            get
            {
                var ret = new Color[this.GradientColors.Split(',').Length];

                var colors = this.GradientColors.Split(',');

                for (int i = 0; i < colors.Length; i++) { ret[i] = Color.FromHex(colors[i].Trim()); }

                return ret;
            }
        }

        public GradientColorStackMode GradientMode { get; set; }


        public static readonly BindableProperty FillColorProperty = BindableProperty.Create(nameof(FillColor), typeof(Color), typeof(GradientStackLayout), Color.White);
        public Color FillColor
        {
            get { return (Color)(GetValue(FillColorProperty)); }
            set { SetValue(FillColorProperty, value); }
        }

        public static readonly BindableProperty RoundedCornerRadiusProperty = BindableProperty.Create(nameof(RoundedCornerRadius), typeof(double), typeof(GradientStackLayout), 3.0);
        public double RoundedCornerRadius
        {
            get { return (double)(GetValue(RoundedCornerRadiusProperty)); }
            set { SetValue(RoundedCornerRadiusProperty, value); }
        }

        public static readonly BindableProperty MakeCircleProperty = BindableProperty.Create(nameof(MakeCircle), typeof(bool), typeof(GradientStackLayout), false);
        public bool MakeCircle
        {
            get { return (bool)(GetValue(MakeCircleProperty)); }
            set { SetValue(MakeCircleProperty, value); }
        }

        /// <summary>
        /// The border defaults to transparent with width 1, so no border shows until BorderColor is
        /// set.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(GradientStackLayout), Color.Transparent);
        public Color BorderColor
        {
            get { return (Color)(GetValue(BorderColorProperty)); }
            set { SetValue(BorderColorProperty, value); }
        }

        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(int), typeof(GradientStackLayout), 1);
        public int BorderWidth
        {
            get { return (int)(GetValue(BorderWidthProperty)); }
            set { SetValue(BorderWidthProperty, value); }
        }

        /// <summary>
        /// The member order fixes the underlying values, from ToRight = 0 through ToBottomRight =
        /// 7.
        /// </summary>
        public enum GradientColorStackMode
        {
            ToRight,
            ToLeft,
            ToTop,
            ToBottom,
            ToTopLeft,
            ToTopRight,
            ToBottomLeft,
            ToBottomRight
        }
    }
}
