// Stand-in for the Com.Airbnb.Xamarin.Forms.Lottie package (assembly Lottie.Forms): no registry
// here serves it. AnimationView keeps the properties the app's XAML sets (the animation file name,
// where it is loaded from, how it repeats) as bindable properties; there is no renderer here, so
// nothing is drawn or played.
using Xamarin.Forms;

namespace Lottie.Forms
{
    /// <summary>Where <see cref="AnimationView.Animation"/> is loaded from.</summary>
    public enum AnimationSource
    {
        AssetOrBundle,
        Url,
        Json,
        EmbeddedResource,
        Stream
    }

    /// <summary>What happens when the animation reaches its end.</summary>
    public enum RepeatMode
    {
        Restart,
        Reverse
    }

    public class AnimationView : View
    {
        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(string), typeof(AnimationView), default(string));

        public static readonly BindableProperty AnimationSourceProperty =
            BindableProperty.Create(nameof(AnimationSource), typeof(AnimationSource), typeof(AnimationView), AnimationSource.AssetOrBundle);

        public static readonly BindableProperty RepeatModeProperty =
            BindableProperty.Create(nameof(RepeatMode), typeof(RepeatMode), typeof(AnimationView), RepeatMode.Restart);

        /// <summary>The animation's name, e.g. a JSON file among the app's assets.</summary>
        public string Animation
        {
            get => (string)GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }

        public AnimationSource AnimationSource
        {
            get => (AnimationSource)GetValue(AnimationSourceProperty);
            set => SetValue(AnimationSourceProperty, value);
        }

        public RepeatMode RepeatMode
        {
            get => (RepeatMode)GetValue(RepeatModeProperty);
            set => SetValue(RepeatModeProperty, value);
        }
    }
}
