// Stand-in for the SegmentedControl.FormsPlugin package (assembly
// SegmentedControl.FormsPlugin.Abstractions): no registry here serves it. A row of segments
// (SegmentedControlOption, each with a text) of which one is selected; ValueChanged is raised
// whenever SelectedSegment changes. There is no renderer here: the host selects a segment by
// setting SelectedSegment.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace SegmentedControl.FormsPlugin.Abstractions
{
    [ContentProperty(nameof(Children))]
    public class SegmentedControl : View
    {
        public static readonly BindableProperty SelectedSegmentProperty =
            BindableProperty.Create(nameof(SelectedSegment), typeof(int), typeof(SegmentedControl), 0, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SegmentedControl)b).OnSelectedSegmentChanged((int)o, (int)n));

        public static readonly BindableProperty SelectedTextColorProperty =
            BindableProperty.Create(nameof(SelectedTextColor), typeof(Color), typeof(SegmentedControl), Color.White);

        public static readonly BindableProperty TintColorProperty =
            BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(SegmentedControl), Color.Blue);

        private IList<SegmentedControlOption> _children;

        public SegmentedControl()
        {
            Children = new ObservableCollection<SegmentedControlOption>();
        }

        /// <summary>Raised after <see cref="SelectedSegment"/> changed, with the control as sender.</summary>
        public event EventHandler<SegmentSelectedEventArgs> ValueChanged;

        /// <summary>The segments, in order; the XAML declares them as the control's content.</summary>
        public IList<SegmentedControlOption> Children
        {
            get => _children;
            set => _children = value ?? new ObservableCollection<SegmentedControlOption>();
        }

        /// <summary>The index of the selected segment in <see cref="Children"/>.</summary>
        public int SelectedSegment
        {
            get => (int)GetValue(SelectedSegmentProperty);
            set => SetValue(SelectedSegmentProperty, value);
        }

        public Color SelectedTextColor
        {
            get => (Color)GetValue(SelectedTextColorProperty);
            set => SetValue(SelectedTextColorProperty, value);
        }

        public Color TintColor
        {
            get => (Color)GetValue(TintColorProperty);
            set => SetValue(TintColorProperty, value);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var option in Children)
            {
                if (option != null)
                {
                    SetInheritedBindingContext(option, BindingContext);
                }
            }
        }

        private void OnSelectedSegmentChanged(int oldValue, int newValue)
        {
            ValueChanged?.Invoke(this, new SegmentSelectedEventArgs(oldValue, newValue));
        }
    }

    /// <summary>One segment of a <see cref="SegmentedControl"/>.</summary>
    public class SegmentedControlOption : View
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SegmentedControlOption), string.Empty);

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }

    /// <summary>
    /// The arguments of <see cref="SegmentedControl.ValueChanged"/>. Named apart from
    /// Xamarin.Forms.ValueChangedEventArgs so a file importing both namespaces stays unambiguous.
    /// </summary>
    public class SegmentSelectedEventArgs : EventArgs
    {
        public SegmentSelectedEventArgs(int oldValue, int newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public int OldValue { get; }

        public int NewValue { get; }
    }
}
