/*
 * Implements a reusable form field that shows a label row above a single value, and picks the
 * editor from the runtime type of the bound Entry: text or formatted text in a label, a numeric
 * entry, a date picker, a time picker or a switch. Most bindable properties accept either a typed
 * value or a XAML string, store a private flag, and then re-run OnEntryPropertyChanged so the
 * matching editor is shown and the others are hidden. Taps go through OnTapped to one of several
 * places: numeric focus, a text-expand toggle, the static shared overlays (which SetOverlayParent
 * must create first), or the Tapped event and command. Edits write back to Entry and run
 * ValidateEntry, which can bind a validation method by name from the hosting page through
 * reflection and can cascade to dependent views. They then execute EntryCompleted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using quaveTix.Helper;
using quaveTix.Interfaces;
using quaveTix.UI.Helper;
using System.Reflection;
using LocalizationPortableLib;

namespace quaveTix.UI.Views.CustomViews
{

    /// <summary>
    /// ContentView with several kinds of entries
    /// </summary>
    public partial class EntryContentView : ContentView
    {

        #region BindableProperties

        /// <summary>
        /// Label text shown in the label row; each change rebuilds the colored label and adds the
        /// required marker when isRequired is set.
        /// </summary>
        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(nameof(Label), typeof(string), typeof(EntryContentView), string.Empty, BindingMode.OneWay,
            propertyChanged: OnLabelPropertyChanged);

        /// <summary>
        /// The displayed value. Its runtime type, together with the numeric and forced-date flags,
        /// decides which editor is visible (see OnEntryPropertyChanged).
        /// </summary>
        public static readonly BindableProperty EntryProperty =
            BindableProperty.Create(nameof(Entry), typeof(object), typeof(EntryContentView), null, BindingMode.OneWay,
            propertyChanged: OnEntryPropertyChanged);

        /// <summary>
        /// Optional list of choices. Only values that implement IEnumerable&lt;object&gt; are kept,
        /// and a non-null list makes a tap open a selection overlay instead of the text editor.
        /// </summary>
        public static readonly BindableProperty EntryItemSourceProperty =
            BindableProperty.Create(nameof(EntryItemSource), typeof(object), typeof(EntryContentView), null, BindingMode.OneWay,
            propertyChanged: OnEntryItemSourcePropertyChanged);

        /// <summary>
        /// Maximum visible lines of the value label. It accepts an int or a numeric string; other
        /// values are ignored.
        /// </summary>
        public static readonly BindableProperty EntryMaxLinesProperty =
            BindableProperty.Create(nameof(EntryMaxLines), typeof(object), typeof(EntryContentView), null, BindingMode.OneWay,
            propertyChanged: OnEntryMaxLinesPropertyChanged);

        /// <summary>
        /// Image source or text glyph for the label row. A string with any character above code 255
        /// is shown as text in lblUnicode rather than as an image.
        /// </summary>
        public static readonly BindableProperty LabelImageProperty =
            BindableProperty.Create(nameof(LabelImage), typeof(string), typeof(EntryContentView), null, BindingMode.OneWay,
            propertyChanged: OnLabelImagePropertyChanged);

        /// <summary>
        /// The changed callback only runs when the stored value changes, so setting true on a fresh
        /// view, where the default is already true, leaves the grid columns untouched.
        /// </summary>
        public static readonly BindableProperty LabelImageVisibleProperty =
           BindableProperty.Create(nameof(LabelImageVisible), typeof(bool), typeof(EntryContentView), true, BindingMode.OneWay,
           propertyChanged: OnLabelImageVisiblePropertyChanged);

        /// <summary>
        /// Text color of the value label. It takes a Color or a color string parsed by
        /// ColorTypeConverter, and falls back to black for null, blank or other types.
        /// </summary>
        public static readonly BindableProperty EntryColorProperty =
            BindableProperty.Create(nameof(EntryColor), typeof(object), typeof(EntryContentView), null, BindingMode.OneWay,
            propertyChanged: OnEntryColorPropertyChanged);

        /// <summary>
        /// Line break mode of the value label; accepts the enum value or its name as a string.
        /// </summary>
        public static readonly BindableProperty EntryLineBreakModeProperty =
            BindableProperty.Create(nameof(EntryLineBreakMode), typeof(object), typeof(EntryContentView), null, BindingMode.OneWay,
            propertyChanged: OnEntryLineBreakModePropertyChanged);

        /// <summary>
        /// Whether the field must be filled. It drives the red label marker, the empty-value check
        /// in ValidateEntry, the ancestor visibility walk, and the last argument passed to the
        /// single-selection overlay.
        /// </summary>
        public static readonly BindableProperty IsRequiredProperty =
            BindableProperty.Create(nameof(IsRequired), typeof(object), typeof(EntryContentView), null, BindingMode.OneWay,
            propertyChanged: OnIsRequiredPropertyChanged);

        /// <summary>
        /// Written by ValidateEntry as the inverse of the validation result; it recolors the first
        /// part of the colored label.
        /// </summary>
        public static readonly BindableProperty IsHighlightedProperty =
            BindableProperty.Create(nameof(IsHighlighted), typeof(object), typeof(EntryContentView), null, BindingMode.OneWay,
            propertyChanged: OnIsHighlightedPropertyChanged);

        /// <summary>
        /// Name of a method on the hosting page to use as validator. FindValidationMethod resolves
        /// it lazily on the next validation, not when the property is set.
        /// </summary>
        public static readonly BindableProperty ValidateProperty =
            BindableProperty.Create(nameof(Validate), typeof(object), typeof(EntryContentView), null, BindingMode.OneWay,
            propertyChanged: OnValidatePropertyChanged);

        /// <summary>
        /// Whether a localized Yes/No text is shown beside a switch entry.
        /// </summary>
        public static readonly BindableProperty IsSwitchTextVisibleProperty =
            BindableProperty.Create(nameof(IsSwitchTextVisible), typeof(object), typeof(EntryContentView), null, BindingMode.OneWay,
            propertyChanged: OnIsSwitchTextVisiblePropertyChanged);

        /// <summary>
        /// In read-only mode the entry grid is disabled, the numeric entry is read-only, the
        /// clear-date control is hidden and imgEntry is shown; taps then toggle text expansion.
        /// </summary>
        public static readonly BindableProperty IsReadOnlyProperty =
            BindableProperty.Create(nameof(IsReadOnly), typeof(object), typeof(EntryContentView), null, BindingMode.OneWay,
            propertyChanged:OnIsReadOnlyPropertyChanged);

        /// <summary>
        /// Shows or hides the label row. A null value, the default, leaves the row as it is.
        /// </summary>
        public static readonly BindableProperty ShowLabelRowProperty =
            BindableProperty.Create(nameof(ShowLabelRow), typeof(object), typeof(EntryContentView), null, BindingMode.OneWay,
            propertyChanged: OnShowLabelRowPropertyChanged);

        /// <summary>
        /// Forces the numeric editor whatever the Entry type is. The Entry's runtime type still
        /// decides how the text is converted back in OnNumericEntryCompleted.
        /// </summary>
        public static readonly BindableProperty IsNumericProperty =
            BindableProperty.Create(nameof(IsNumeric), typeof(object), typeof(EntryContentView), null, BindingMode.OneWay,
            propertyChanged: OnNumericEntryPropertyChanged);

        /// <summary>
        /// Forwarded straight to entryNumeric; non-bool values are ignored.
        /// </summary>
        public static readonly BindableProperty IsIntegerNumericProperty =
            BindableProperty.Create(nameof(IsIntegerNumeric), typeof(bool), typeof(EntryContentView), false, BindingMode.OneWay,
            propertyChanged: IsIntegerNumericPropertyChanged);

        /// <summary>
        /// Forwarded to entryNumeric, and also turns the sign buttons off on every change.
        /// </summary>
        public static readonly BindableProperty IsUnsignedIntegerNumericProperty =
            BindableProperty.Create(nameof(IsUnsignedIntegerNumeric), typeof(bool), typeof(EntryContentView), false, BindingMode.OneWay,
            propertyChanged: IsUnsignedIntegerNumericPropertyChanged);

        /// <summary>
        /// Forwarded straight to entryNumeric; non-bool values are ignored.
        /// </summary>
        public static readonly BindableProperty IsUnsignedFloatNumericProperty =
            BindableProperty.Create(nameof(IsUnsignedFloatNumeric), typeof(bool), typeof(EntryContentView), false, BindingMode.OneWay,
            propertyChanged: IsUnsignedFloatNumericPropertyChanged);

        /// <summary>
        /// Forces the date editor even when Entry is null or not a DateTime, so an empty date can
        /// be shown and checked for the required rule.
        /// </summary>
        public static readonly BindableProperty ForceDateEntryProperty =
            BindableProperty.Create(nameof(ForceDateEntry), typeof(object), typeof(EntryContentView), null, BindingMode.OneWay,
            propertyChanged: OnForceDateEntryPropertyChanged);

        /// <summary>
        /// Shows lblHeightPlaceholder. The default is string.Empty, which is neither bool nor
        /// "true", so the label keeps its XAML visibility until a value is set.
        /// </summary>
        public static readonly BindableProperty IsHeightPlaceholderEnabledProperty =
            BindableProperty.Create(nameof(IsHeightPlaceholderEnabled), typeof(object), typeof(EntryContentView), string.Empty, BindingMode.OneWay,
            propertyChanged: OnIsHeightPlaceholderEnabledPropertyChanged);

        /// <summary>
        /// Whether cvClearDate is offered for date entries.
        /// </summary>
        public static readonly BindableProperty IsClearDateEnabledProperty =
            BindableProperty.Create(nameof(IsRequired), typeof(object), typeof(EntryContentView), null, BindingMode.OneWay,
            propertyChanged: OnIsClearDateEnabledPropertyChanged);

        /// <summary>
        /// Shows or hides GridLeftIcon; non-bool values are ignored.
        /// </summary>
        public static readonly BindableProperty LeftIconVisibleProperty =
            BindableProperty.Create(nameof(LeftIconVisible), typeof(bool), typeof(EntryContentView), true, BindingMode.OneWay,
            propertyChanged: OnLeftIconVisiblePropertyChanged);

        /// <summary>
        /// Chooses the multi-selection overlay over the single-selection one when a tap opens the
        /// item source.
        /// </summary>
        public static readonly BindableProperty IsMultiSelectionEnabledProperty =
            BindableProperty.Create(nameof(IsMultiSelectionEnabled), typeof(object), typeof(EntryContentView), null, BindingMode.OneWay,
            propertyChanged: OnIsMultiSelectionEnabledPropertyChanged);

        /// <summary>
        /// Command run after the Tapped event when a tap is not handled by an editor or overlay;
        /// see InvokeTappedEvent for its parameter.
        /// </summary>
        public static readonly BindableProperty TappedCommandProperty =
            BindableProperty.Create(nameof(TappedCommand), typeof(ICommand), typeof(EntryContentView), null, BindingMode.TwoWay);

        public static readonly BindableProperty TappedParameterProperty =
            BindableProperty.Create(nameof(TappedParameter), typeof(object), typeof(EntryContentView), null, BindingMode.TwoWay);

        /// <summary>
        /// Run after a value is committed. Numeric and date commits pass this view and run only
        /// when validation passes; text, item, time and switch commits pass null and run
        /// regardless.
        /// </summary>
        public static readonly BindableProperty EntryCompletedProperty =
            BindableProperty.Create(nameof(EntryCompleted), typeof(ICommand), typeof(EntryContentView), null, BindingMode.TwoWay);
        #endregion

        /// <summary>
        /// Editor kinds chosen by OnEntryPropertyChanged. Only the matching editor is enabled and
        /// visible, except that lblText is left alone for Switch because UpdateSwitchText uses it
        /// for the Yes/No text.
        /// </summary>
        public enum EntryType
        {
            Text,
            FormattedText,
            Numeric,
            Date,
            Time,
            Switch
        }

        /// <summary>
        /// Validator signature: receives the current value and returns true when valid. Page
        /// methods found by name must match it exactly, as bool Name(object).
        /// </summary>
        public delegate bool ValidateDelegate(object value);

        /// <summary>
        /// Plain text longer than this many characters shows the expand button, whatever its line
        /// count.
        /// </summary>
        public static readonly int MaxTextLength = 150;

        /// <summary>
        /// The overlays are static and shared by every instance. They stay null until
        /// SetOverlayParent is called, and OnTapped opens the text editor overlay only when it is
        /// not null.
        /// </summary>
        private static EditorOverlayContentView editorOverlayContentView;
        private static ListSelectionOverlayContentView listSelectionOverlayContentView;
        private static ListMultiSelectionOverlayContentView listMultiSelectionOverlayContentView;

        private bool isRequired;
        /// <summary>
        /// Result of the last ValidateEntry call. IsValid returns it without validating again, so
        /// it is false until validation has run once.
        /// </summary>
        private bool isEntryValid;
        /// <summary>
        /// Set through IsNumeric. It takes priority over every other editor choice, both in
        /// OnEntryPropertyChanged and in OnTapped.
        /// </summary>
        private bool isNumericEntry;
        /// <summary>
        /// The label's colored text, kept so OnIsHighlightedPropertyChanged can recolor it later;
        /// it is null until Label, IsRequired or Entry processing first builds it.
        /// </summary>
        private ColoredText coloredLabelText;
        /// <summary>
        /// Editor kind last chosen by OnEntryPropertyChanged; ValidateEntry, OnTapped and
        /// OnTextChanged read it.
        /// </summary>
        private EntryType entryType;
        /// <summary>
        /// Validator name waiting to be resolved. It is cleared when resolution finds a wrong
        /// parameter type or throws, which stops further lookups.
        /// </summary>
        private string validationMethodName;
        private bool isSwitchTextVisible;
        private bool isReadOnly;
        /// <summary>
        /// List behind the selection overlays; set only through EntryItemSource.
        /// </summary>
        private IEnumerable<object> itemSource;
        /// <summary>
        /// Views validated again after this one; ValidateEntry explains how cycles are stopped.
        /// </summary>
        private List<EntryContentView> validationDependencies;

        /// <summary>
        /// Expansion state of ToggleExpandedText. The two fields below hold the label settings from
        /// before expansion so that collapsing can restore them.
        /// </summary>
        private bool isCompleteTextVisible;
        private LineBreakMode previousLineBreakMode;
        private int previousMaxLines;

        /// <summary>
        /// Combined with isReadOnly when OnEntryPropertyChanged and OnIsReadOnlyPropertyChanged
        /// decide whether cvClearDate is visible.
        /// </summary>
        private bool isClearDateEnabled;

        /// <summary>
        /// Checked before the value type in OnEntryPropertyChanged and ValidateEntry, so a forced
        /// date is treated as a date even when Entry is null.
        /// </summary>
        private bool isDateFieldForced;

        /// <summary>
        /// Read only when a tap opens the item source, to choose between the two list overlays.
        /// </summary>
        private bool isMultiSelectionEnabled;

        /// <summary>
        /// with this event you could attach a validation method
        /// </summary>
        public ValidateDelegate OnValidate;

        /// <summary>
        /// instance of contained grid top entry
        /// </summary>
        public Grid TopEntryGrid
        {
            get
            {
                return gridTopEntry;
            }
        }

        /// <summary>
        /// instance of contained grid bottom entry
        /// </summary>
        public Grid BottomEntryGrid
        {
            get
            {
                return gridBottomEntry;
            }
        }

        /// <summary>
        /// Event, that is called when EntryContent was tapped
        /// </summary>
        public event EventHandler<EventArgs> Tapped;

        /// <summary>
        /// Event, that is called when Date was focused by Editor
        /// </summary>
        public event EventHandler<EventArgs> DateFocused;

        /// <summary>
        /// Text for expand button to show all additional text
        /// </summary>
        public string LabelShowAll
        {
            // Looked up through Localize on every read, so the text follows the current
            // localization.
            get
            {
                return Localize.GetString("common_label_show_all");
            }
        }

        /// <summary>
        /// Text for expand button to show less of additional text
        /// </summary>
        public string LabelShowLess
        {
            get
            {
                return Localize.GetString("common_label_show_less");
            }
        }

        /// <summary>
        /// Contructor
        /// </summary>
        public EntryContentView()
        {
            // Must run first, because every handler below attaches to controls it creates.
            InitializeComponent();

            lblText.PropertyChanged += OnTextChanged;
            // Done, unfocus and the focus-lost callback all commit the numeric text, so one edit
            // can reach OnNumericEntryCompleted through more than one of these paths.
            entryNumeric.Completed += OnNumericEntryCompleted;
            entryNumeric.Unfocused += OnNumericEntryCompleted;
            entryNumeric.OnFocusChanged += (sender, hasFocus) =>
            {
                if (!hasFocus)
                {
                    // Null sender and args are passed because OnNumericEntryCompleted reads
                    // neither.
                    OnNumericEntryCompleted(null, null);
                }
            };

            // Switch entries show their Yes/No text unless IsSwitchTextVisible turns it off.
            isSwitchTextVisible = true;
            // Seeds EntryMaxLines from the label's MaxLines set in XAML, as a string. The changed
            // callback parses it back, so the property starts equal to the label.
            EntryMaxLines = lblText.MaxLines.ToString();
            // Created here so that ValidateEntry can call Any() on the list without a null check.
            validationDependencies = new List<EntryContentView>();

            // The view starts collapsed, so the button offers to show all text.
            buttonExpand.Text = LabelShowAll;
            buttonExpand.TappedCommand = new Command(ToggleExpandedText);
        }

        /// <summary>
        /// Creates the three shared overlays inside the given layout. It must be called before any
        /// instance is tapped, and calling it again replaces the overlays for every instance.
        /// </summary>
        public static void SetOverlayParent(Layout<View> parent)
        {
            editorOverlayContentView = new EditorOverlayContentView(parent);
            listSelectionOverlayContentView = new ListSelectionOverlayContentView(parent);
            listMultiSelectionOverlayContentView = new ListMultiSelectionOverlayContentView(parent);
        }

        /// <summary>
        /// Hides the editor and single-selection overlays if they exist and leaves the
        /// multi-selection overlay as it is, then hides the keyboard through the IKeyboardHelper
        /// dependency service.
        /// </summary>
        public static void HideEntryOverlayViews() {
            if (editorOverlayContentView != null) {
                editorOverlayContentView.Hide();
            }

            if (listSelectionOverlayContentView != null) {
                listSelectionOverlayContentView.Hide();
            }

            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        /// <summary>
        /// Keeps visibility and enabled state in step for one control; a null view is ignored.
        /// </summary>
        private static void EnableView(View view, bool enable = true)
        {
            if (view != null)
            {
                view.IsVisible = enable;
                view.IsEnabled = enable;
            }
        }

        #region Label

        public string Label
        {
            get
            {
                return (string)GetValue(LabelProperty);
            }
            set
            {
                SetValue(LabelProperty, value);
            }
        }

        private static void OnLabelPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The cast assumes the callback is only registered on EntryContentView; the same holds
            // for the other callbacks that cast directly.
            EntryContentView entryContentView = (EntryContentView)bindable;
            // Null becomes an empty string, so clearing Label shows an empty label instead of
            // failing.
            string newValueString = newValue == null ? string.Empty : newValue.ToString();

            // A new ColoredText replaces the previous one, so a color set on the old instance by
            // OnIsHighlightedPropertyChanged does not carry over.
            entryContentView.coloredLabelText = entryContentView.isRequired ? ColoredText.GetTextWithRedMarker(newValueString, Colors.InputFieldLabelColor) : new ColoredText(newValueString, Colors.InputFieldLabelColor);
            entryContentView.lblLabel.FormattedText = entryContentView.coloredLabelText.FormattedString;
        }

        #endregion Label

        #region Entry

        public object Entry
        {
            get
            {
                return GetValue(EntryProperty);
            }
            set
            {
                SetValue(EntryProperty, value);
            }
        }

        private static void OnEntryPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Editor choice has a fixed priority: the numeric flag beats a forced date, which
            // beats the value's runtime type.
            EntryContentView entryContentView = (EntryContentView)bindable;

            // Set numeric entry
            if (entryContentView.isNumericEntry)
            {
                entryContentView.entryType = EntryType.Numeric;
                // The numeric editor receives ToString() of the value, which uses the current
                // culture, so a float 2.5 shows as "2,5" under a comma-decimal culture.
                entryContentView.entryNumeric.Text = newValue == null ? string.Empty : newValue.ToString();
            }

            // Set date entry
            else if (entryContentView.isDateFieldForced)
            {
                entryContentView.entryType = EntryType.Date;
                // For a forced date the clear control also needs the view to be editable; any
                // non-DateTime value, null included, sets NullDate to null.
                entryContentView.cvClearDate.IsVisible = entryContentView.isClearDateEnabled && !entryContentView.isReadOnly;
                if (newValue is DateTime)
                {
                    DateTime dateTime = (DateTime)newValue;
                    if (entryContentView.datePicker != null)
                    {
                        entryContentView.datePicker.NullDate = dateTime;
                    }
                }
                else
                {
                    if (entryContentView.datePicker != null)
                    {
                        entryContentView.datePicker.NullDate = null;
                    }
                }
            }

            // Set text/time/date  entry
            else
            {
                // Strings are checked first because a XAML-bound value often arrives as a string
                // even when it stands for a bool.
                if (newValue is string)
                {
                    // try to parse newValue as boolean
                    if (bool.TryParse((string)newValue, out bool newValueBoolean))
                    {
                        entryContentView.Entry = newValueBoolean;
                        OnEntryPropertyChanged(bindable, oldValue, newValueBoolean);

                        return;
                    }

                    entryContentView.entryType = EntryType.Text;
                    entryContentView.lblText.Text = (string)newValue;
                }
                else if (newValue is FormattedString)
                {
                    entryContentView.entryType = EntryType.FormattedText;
                    // Text is cleared first so the label carries only the formatted spans.
                    entryContentView.lblText.Text = null;
                    entryContentView.lblText.FormattedText = (FormattedString)newValue;
                }
                else if (newValue is DateTime)
                {
                    DateTime dateTime = (DateTime)newValue;
                    entryContentView.entryType = EntryType.Date;
                    entryContentView.cvClearDate.IsVisible = entryContentView.isClearDateEnabled;
                    if (entryContentView.datePicker != null)
                    {
                        entryContentView.datePicker.NullDate = dateTime;
                    }
                }
                else if (newValue is TimeSpan)
                {
                    TimeSpan timeSpan = (TimeSpan)newValue;
                    entryContentView.entryType = EntryType.Time;
                    entryContentView.timePicker.Time = timeSpan;
                }
                else if (newValue is bool)
                {
                    bool boolValue = (bool)newValue;
                    // Switches keep their Yes/No label in step with the toggle; UpdateSwitchText
                    // does nothing for other types.
                    entryContentView.entryType = EntryType.Switch;
                    entryContentView.swSwitch.IsToggled = boolValue;
                    entryContentView.UpdateSwitchText();
                }
                else
                {
                    // Any other type is shown through ToString(); for example, an int 42 shows
                    // "42" and null shows empty text.
                    entryContentView.entryType = EntryType.Text;
                    entryContentView.lblText.Text = newValue == null ? string.Empty : newValue.ToString();
                }
            }

            // Expand button
            bool showExpandButton = false;
            // Only plain text can show the expand button. With Multiline, "$" matches before each
            // newline and at the end, so the match count equals the line count. "a\nb\nc" gives 3
            // matches and shows the button when MaxLines is 2, and any text over 150 characters
            // also shows it.
            if (entryContentView.entryType == EntryType.Text)
            {
                string entryText = entryContentView.Entry?.ToString() ?? string.Empty;
                showExpandButton = entryText.Length > MaxTextLength || Regex.Matches(entryText, "$", RegexOptions.Multiline).Count > entryContentView.lblText.MaxLines;
            }

            entryContentView.buttonExpand.IsVisible = showExpandButton;

            // enable/disable text entries
            if (entryContentView.entryType != EntryType.Switch)
            {
                EnableView(entryContentView.lblText, entryContentView.entryType == EntryType.Text || entryContentView.entryType == EntryType.FormattedText);
            }

            EnableView(entryContentView.entryNumeric, entryContentView.entryType == EntryType.Numeric);

            EnableView(entryContentView.slDate, entryContentView.entryType == EntryType.Date);

            EnableView(entryContentView.timePicker, entryContentView.entryType == EntryType.Time);

            EnableView(entryContentView.swSwitch, entryContentView.entryType == EntryType.Switch);

            // imgEntry is shown only in read-only mode, whatever the editor is.
            EnableView(entryContentView.imgEntry, entryContentView.isReadOnly);

            // Reapplies label row visibility, which depends on Label and lblUnicode text. A null
            // ShowLabelRow returns early and changes nothing.
            OnShowLabelRowPropertyChanged(bindable, null, entryContentView.ShowLabelRow);

            // BottomLine
            if (Device.RuntimePlatform == Device.Android)
            {
                EnableView(entryContentView.bvSeparator, entryContentView.entryType != EntryType.Date && entryContentView.entryType != EntryType.Time && entryContentView.entryType != EntryType.Numeric);
            }

            // Align switch vertical center
            if (entryContentView.entryType == EntryType.Switch && entryContentView.gridEntry.Children.Contains(entryContentView.swSwitch))
            {
                var label = entryContentView.lblLabel;
                var switchButton  = entryContentView.swSwitch;

                // Row and column are read before the label leaves the grid so the stack can take
                // over its cell.
                var row = (int)label.GetValue(Grid.RowProperty);
                var column = (int)label.GetValue(Grid.ColumnProperty);
                entryContentView.gridEntry.RowDefinitions[4] = new RowDefinition { Height = 5 };
                entryContentView.gridEntry.Children.Remove(label);
                entryContentView.gridEntry.Children.Remove(switchButton);
                var stack = new StackLayout { Orientation = StackOrientation.Horizontal };
                stack.HorizontalOptions = LayoutOptions.FillAndExpand;

                stack.Children.Add(label);
                stack.Children.Add(switchButton);

                entryContentView.gridEntry.Children.Add(stack, column, row);
            }
        }

        #endregion Entry

        #region EntryItemSource

        public object EntryItemSource
        {
            get
            {
                return GetValue(EntryItemSourceProperty);
            }
            set
            {
                SetValue(EntryItemSourceProperty, value);
            }
        }

        private static void OnEntryItemSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            EntryContentView entryContentView = (EntryContentView)bindable;

            // Any other value, null included, keeps the previous list.
            if (newValue is IEnumerable<object>)
            {
                entryContentView.itemSource = (IEnumerable<object>)newValue;
            }
        }

        #endregion EntryItemSource

        #region EntryMaxLines

        public object EntryMaxLines
        {
            get
            {
                return GetValue(EntryMaxLinesProperty);
            }
            set
            {
                SetValue(EntryMaxLinesProperty, value);
            }
        }

        private static void OnEntryMaxLinesPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            EntryContentView entryContentView = (EntryContentView)bindable;
            int maxValue;

            // An int or a numeric string such as "3" sets MaxLines; unparseable strings and other
            // types leave it unchanged.
            if (newValue is int)
            {
                maxValue = (int)newValue;
                entryContentView.lblText.MaxLines = maxValue;
            }
            else if (newValue is string && int.TryParse((string)newValue, out maxValue))
            {
                    entryContentView.lblText.MaxLines = maxValue;
            }
        }

        #endregion

        #region LabelImage

        public string LabelImage
        {
            get
            {
                return GetValue(LabelImageProperty)?.ToString();
            }
            set
            {
                SetValue(LabelImageProperty, value);
            }
        }

        private static void OnLabelImagePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Null keeps the current image or glyph.
            if (newValue == null)
            {
                return;
            }

            EntryContentView entryContentView = (EntryContentView)bindable;
            bool newValueContainsUnicode = false;

            if (newValue is string newValueText)
            {
                // Any character outside Latin-1, such as one from an icon font, makes the string
                // render as text; a plain ASCII file name goes to imgLabel as an image source.
                newValueContainsUnicode = newValueText.Any(c => c > 255);
            }

            if (newValueContainsUnicode)
            {
                entryContentView.lblUnicode.Text = newValue.ToString();
            }
            else
            {
                entryContentView.imgLabel.Source = newValue.ToString();
            }

            // Exactly one of lblUnicode and imgLabel is made visible.
            entryContentView.lblUnicode.IsVisible = newValueContainsUnicode;
            entryContentView.imgLabel.IsVisible = !newValueContainsUnicode;
        }

        #endregion LabelImage

        #region LabelImageVisible

        public bool LabelImageVisible
        {
            get
            {
                return (bool)GetValue(LabelImageVisibleProperty);
            }
            set
            {
                SetValue(LabelImageVisibleProperty, value);
            }
        }

        private static void OnLabelImageVisiblePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue == null)
            {
                return;
            }

            if (newValue is bool newValueB)
            {
                EntryContentView entryContentView = (EntryContentView)bindable;
                // Any bool, true or false, replaces the grid columns with widths 0, star and 20,
                // so the first column is collapsed either way; only imgLabel's visibility follows
                // the value.
                entryContentView.gridEntry.ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width= new GridLength(0, GridUnitType.Absolute)},
                    new ColumnDefinition { Width= new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition { Width= new GridLength(20, GridUnitType.Absolute)},
                };

                entryContentView.imgLabel.IsVisible = newValueB;
            }
        }

        #endregion LabelImageVisible

        #region EntryColor

        public object EntryColor
        {
            get
            {
                return GetValue(EntryColorProperty);
            }
            set
            {
                SetValue(EntryColorProperty, value);
            }
        }

        /// <summary>
        /// Null, blank strings and other types all give black, so clearing the property resets the
        /// color.
        /// </summary>
        private static void OnEntryColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Default color
            Color color = Color.Black;

            // set shown value
            if (newValue is Color)
            {
                Color newValueColor = (Color)newValue;
                color = newValueColor;
            }
            else if (newValue is string newValueText)
            {
                if (!string.IsNullOrWhiteSpace(newValueText))
                {
                    // Color strings are parsed by the framework converter, for example "Red" or
                    // "#FF0000".
                    color = (Color)new ColorTypeConverter().ConvertFromInvariantString(newValueText);
                }
            }

            EntryContentView entryContentView = (EntryContentView)bindable;
            entryContentView.lblText.TextColor = color;
        }

        #endregion EntryColor

        #region EntryLineBreakMode

        public object EntryLineBreakMode
        {
            get
            {
                return GetValue(EntryLineBreakModeProperty);
            }
            set
            {
                SetValue(EntryLineBreakModeProperty, value);
            }
        }

        private static void OnEntryLineBreakModePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // set shown value
            EntryContentView entryContentView = (EntryContentView)bindable;

            // Default linebreak is the current one
            LineBreakMode lineBreakMode = entryContentView.lblText.LineBreakMode;

            if (newValue is LineBreakMode)
            {
                LineBreakMode newValueLineBreakMode = (LineBreakMode)newValue;
                lineBreakMode = newValueLineBreakMode;

            }

            else if (newValue is string newValueText)
            {
                // Names map to enum members by name, for example "TailTruncation" to
                // LineBreakMode.TailTruncation.
                lineBreakMode = (LineBreakMode)new EnumConverter(typeof(LineBreakMode)).ConvertFromInvariantString(newValueText);
            }

            entryContentView.lblText.LineBreakMode = lineBreakMode;
        }

        #endregion

        #region IsRequired

        public object IsRequired
        {
            get
            {
                return GetValue(IsRequiredProperty);
            }
            set
            {
                SetValue(IsRequiredProperty, value);
            }
        }

        private static void OnIsRequiredPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            EntryContentView entryContentView = (EntryContentView)bindable;

            // Other types, null included, keep the current flag.
            if (newValue is bool)
            {
                bool newValueBoolean = (bool)newValue;
                entryContentView.isRequired = newValueBoolean;
            }

            else if (newValue is string newValueString)
            {
                // A string that fails to parse sets isRequired to false, because TryParse writes
                // false on failure; for example, "yes" counts as not required.
                bool.TryParse(newValueString.ToLower(), out entryContentView.isRequired);
            }

            // Rebuilds the label so the required marker appears or disappears at once.
            OnLabelPropertyChanged(bindable, null, entryContentView.Label);
        }

        #endregion IsRequired

        #region IsHighlighted

        public object IsHighlighted
        {
            set
            {
                SetValue(IsHighlightedProperty, value);
            }
            get
            {
                return GetValue(IsHighlightedProperty);
            }
        }

        private static void OnIsHighlightedPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            EntryContentView entryContentView = (EntryContentView)bindable;

            // default is false
            bool isHighlighted = false;

            if (newValue is bool)
            {
                bool newValueBoolean = (bool)newValue;
                isHighlighted = newValueBoolean;
            }

            else if (newValue is string newValueString)
            {
                bool.TryParse(newValueString.ToLower(), out isHighlighted);
            }

            // Nothing is recolored until the label has been built, so a highlight set before Label
            // or IsRequired is dropped.
            if (entryContentView.coloredLabelText != null)
            {
                Color color = isHighlighted ? Colors.RequiredInputFieldMarkerColor : Colors.InputFieldLabelColor;
                entryContentView.coloredLabelText.SetColorAt(0, color);
            }
        }

        #endregion IsHighlighted

        #region Validate

        public object Validate
        {
            get
            {
                return GetValue(ValidateProperty);
            }
            set
            {
                SetValue(ValidateProperty, value);
            }
        }

        private static void OnValidatePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            EntryContentView entryContentView = (EntryContentView)bindable;

            // clear values
            entryContentView.validationMethodName = null;
            // Setting this property always discards the current OnValidate, including a delegate
            // assigned from code, so code validators must be attached after it.
            entryContentView.OnValidate = null;

            // try to set new values
            string methodName = newValue as string;

            // Non-string values leave no validator at all.
            if (methodName != null)
            {
                entryContentView.validationMethodName = methodName;
            }
        }

        #endregion Validate

        #region IsSwitchTextVisible

        public object IsSwitchTextVisible
        {
            get
            {
                return GetValue(IsSwitchTextVisibleProperty);
            }
            set
            {
                SetValue(IsSwitchTextVisibleProperty, value);
            }
        }

        private static void OnIsSwitchTextVisiblePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            EntryContentView entryContentView = (EntryContentView)bindable;

            // Unparseable strings and other types keep the current flag, which starts as true in
            // the constructor.
            if (newValue is bool)
            {
                bool newValueBoolean = (bool)newValue;
                entryContentView.isSwitchTextVisible = newValueBoolean;
            }

            else if (newValue is string newValueString)
            {
                if (bool.TryParse(newValueString, out bool isSwitchTextVisible))
                {
                    entryContentView.isSwitchTextVisible = isSwitchTextVisible;
                }
            }

            // Runs in every case and has no effect unless the current entry is a switch.
            entryContentView.UpdateSwitchText();
        }

        #endregion IsSwitchTextVisible

        #region IsReadOnly

        public object IsReadOnly
        {
            get
            {
                return GetValue(IsReadOnlyProperty);
            }
            set
            {
                SetValue(IsReadOnlyProperty, value);
            }
        }

        private static void OnIsReadOnlyPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            EntryContentView entryContentView = (EntryContentView)bindable;

            if (newValue is bool)
            {
                bool newValueBoolean = (bool)newValue;
                entryContentView.isReadOnly = newValueBoolean;
            }

            else if (newValue is string newValueString)
            {
                if (bool.TryParse(newValueString, out bool isReadOnly))
                {
                    entryContentView.isReadOnly = isReadOnly;
                }
            }

            // The three settings below are applied in every case, even when the new value was
            // ignored.
            entryContentView.entryNumeric.IsReadOnly = entryContentView.isReadOnly;
            entryContentView.gridEntry.IsEnabled = !entryContentView.isReadOnly;
            // The clear control needs both the clear-date flag and an editable view.
            entryContentView.cvClearDate.IsVisible = entryContentView.isClearDateEnabled && !entryContentView.isReadOnly;
            EnableView(entryContentView.imgEntry, entryContentView.isReadOnly);
            
        }

        #endregion IsReadOnly

        #region ShowLabelRow

        public object ShowLabelRow
        {
            get
            {
                return GetValue(ShowLabelRowProperty);
            }
            set
            {
                SetValue(ShowLabelRowProperty, value);
            }
        }

        private static void OnShowLabelRowPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            EntryContentView entryContentView = (EntryContentView)bindable;
            // Null returns early, and OnEntryPropertyChanged passes the current value every time,
            // so with the default null the label row is never touched.
            if (newValue == null)
            {
                return;
            }

            // A value that is neither string nor bool counts as true.
            bool showLabelRow = true;

            if (newValue is string)
            {
                // Only the string "true", in any letter case, shows the row; "yes" hides it.
                showLabelRow = ((string)newValue).ToLower() == "true";
            }
            else if (newValue is bool)
            {
                showLabelRow = (bool)newValue;
            }

            entryContentView.imgLabel.IsVisible = showLabelRow;
            // The text label also needs non-blank Label text, so a Label of "  " stays hidden even
            // when the row is shown.
            entryContentView.lblLabel.IsVisible = showLabelRow && !string.IsNullOrWhiteSpace(entryContentView.Label);
            // imgEntry follows read-only mode, not this property.
            entryContentView.imgEntry.IsVisible = entryContentView.isReadOnly;

            // The glyph label also needs text, which OnLabelImagePropertyChanged sets only for
            // non-Latin-1 strings.
            entryContentView.lblUnicode.IsVisible = showLabelRow && !string.IsNullOrWhiteSpace(entryContentView.lblUnicode.Text);
            entryContentView.imgEntryPlaceHolder.IsVisible = showLabelRow;
        }

        #endregion ShowLabelRow

        #region IsNumeric

        public object IsNumeric
        {
            get
            {
                return GetValue(IsNumericProperty);
            }
            set
            {
                SetValue(IsNumericProperty, value);
            }
        }

        private static void OnNumericEntryPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            EntryContentView entryContentView = (EntryContentView)bindable;

            if (newValue is string)
            {
                bool isNumericEntry;
                if (bool.TryParse((string)newValue, out isNumericEntry))
                {
                    entryContentView.isNumericEntry = isNumericEntry;
                }
            }
            else if (newValue is bool)
            {
                bool isNumericEntry = (bool)newValue;
                entryContentView.isNumericEntry = isNumericEntry;
            }

            // Reapplies the current Entry so the editor switches at once; with the flag set, even
            // a string Entry is shown in entryNumeric.
            OnEntryPropertyChanged(bindable, null, entryContentView.Entry);
        }

        #endregion IsNumeric

        #region IsIntegerNumeric

        public bool IsIntegerNumeric
        {
            get
            {
                return (bool)GetValue(IsIntegerNumericProperty);
            }
            set
            {
                SetValue(IsIntegerNumericProperty, value);
            }
        }

        private static void IsIntegerNumericPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The pattern match skips the update for any value that is not a bool.
            if (bindable is EntryContentView entryContentView && newValue is bool)
            {
                var isIntegerNumeric = (bool)newValue;
                entryContentView.entryNumeric.IsIntegerNumeric = isIntegerNumeric;
            }
        }

        #endregion IsIntegerNumeric

        #region IsUnsignedIntegerNumeric

        public bool IsUnsignedIntegerNumeric
        {
            get
            {
                return (bool)GetValue(IsUnsignedIntegerNumericProperty);
            }
            set
            {
                SetValue(IsUnsignedIntegerNumericProperty, value);
            }
        }

        private static void IsUnsignedIntegerNumericPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is EntryContentView entryContentView && newValue is bool)
            {
                var isUnsignedIntegerNumeric = (bool)newValue;
                entryContentView.entryNumeric.IsUnsignedIntegerNumeric = isUnsignedIntegerNumeric;
                // DoneEntry.SetHasSignButtons is called with false on every change, whether the
                // new value is true or false.
                DoneEntry.SetHasSignButtons(entryContentView.entryNumeric, false);
            }
        }

        #endregion IsUnsignedIntegerNumeric

        #region IsUnsignedFloatNumeric

        public bool IsUnsignedFloatNumeric
        {
            get
            {
                return (bool)GetValue(IsUnsignedFloatNumericProperty);
            }
            set
            {
                SetValue(IsUnsignedFloatNumericProperty, value);
            }
        }

        private static void IsUnsignedFloatNumericPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is EntryContentView entryContentView && newValue is bool)
            {
                var isUnsignedFloatNumeric = (bool)newValue;
                entryContentView.entryNumeric.IsUnsignedFloatNumeric = isUnsignedFloatNumeric;
            }
        }

        #endregion IsUnsignedFloatNumeric

        #region ForceDate

        public object ForceDateEntry
        {
            get
            {
                return GetValue(ForceDateEntryProperty);
            }
            set
            {
                SetValue(ForceDateEntryProperty, value);
            }
        }

        private static void OnForceDateEntryPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            EntryContentView entryContentView = (EntryContentView)bindable;

            if (newValue is string newValueString)
            {
                // Only "true" in any letter case forces the date; any other string clears the
                // flag, while non-string, non-bool values keep it.
                entryContentView.isDateFieldForced = newValueString.ToLower() == "true";
            }
            else if (newValue is bool)
            {
                bool isDateFieldForced = (bool)newValue;
                entryContentView.isDateFieldForced = isDateFieldForced;
            }

            // Reapplies the current Entry so the date editor appears or disappears right away.
            OnEntryPropertyChanged(bindable, null, entryContentView.Entry);
        }

        #endregion ForceDate

        public object IsHeightPlaceholderEnabled
        {
            get
            {
                return GetValue(IsHeightPlaceholderEnabledProperty);
            }
            set
            {
                SetValue(IsHeightPlaceholderEnabledProperty, value);
            }
        }

        private static void OnIsHeightPlaceholderEnabledPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            EntryContentView entryContentView = (EntryContentView)bindable;

            if (newValue is bool)
            {
                bool newValueBoolean = (bool)newValue;
                entryContentView.lblHeightPlaceholder.IsVisible = newValueBoolean;
            }

            else if (newValue is string newValueString)
            {
                // Any string other than "true" in some letter case hides the placeholder.
                entryContentView.lblHeightPlaceholder.IsVisible = newValueString.ToLower() == "true";
            }
        }

        #region ClearDateEnabled

        public object IsClearDateEnabled
        {
            get
            {
                return GetValue(IsClearDateEnabledProperty);
            }
            set
            {
                SetValue(IsClearDateEnabledProperty, value);
            }
        }

        private static void OnIsClearDateEnabledPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            EntryContentView entryContentView = (EntryContentView)bindable;

            if (newValue is bool)
            {
                bool newValueBoolean = (bool)newValue;
                entryContentView.isClearDateEnabled = newValueBoolean;
            }

            else if (newValue is string newValueString)
            {
                // Only "true" in any letter case enables the clear control; other types keep the
                // flag.
                entryContentView.isClearDateEnabled = newValueString.ToLower() == "true";
            }

            // Only the flag is checked here; read-only mode is taken into account by
            // OnIsReadOnlyPropertyChanged and by the forced-date branch of OnEntryPropertyChanged.
            entryContentView.cvClearDate.IsVisible = entryContentView.isClearDateEnabled;
        }

        #endregion ClearDateEnabled

        #region LeftIconVisible

        public bool LeftIconVisible
        {
            get
            {
                return (bool)GetValue(LeftIconVisibleProperty);
            }
            set
            {
                SetValue(LeftIconVisibleProperty, value);
            }
        }

        public static void OnLeftIconVisiblePropertyChanged(BindableObject bindableObject, object oldValue, object newValue)
        {
            if (bindableObject is EntryContentView entryContentView && newValue is bool)
            {
                bool leftIconVisible = (bool)newValue;
                entryContentView.GridLeftIcon.IsVisible = leftIconVisible;
            }
        }

        #endregion LeftIconVisible

        #region IsMultiSelectionEnabled

        public object IsMultiSelectionEnabled
        {
            get
            {
                return GetValue(IsMultiSelectionEnabledProperty);
            }
            set
            {
                SetValue(IsMultiSelectionEnabledProperty, value);
            }
        }

        private static void OnIsMultiSelectionEnabledPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            EntryContentView entryContentView = (EntryContentView)bindable;

            if (newValue is bool)
            {
                bool newValueBoolean = (bool)newValue;
                entryContentView.isMultiSelectionEnabled = newValueBoolean;
            }

            else if (newValue is string newValueString)
            {
                // Only "true" in any letter case enables multi-selection; the flag is read on the
                // next tap.
                entryContentView.isMultiSelectionEnabled = newValueString.ToLower() == "true";
            }
        }

        #endregion IsMultiSelectionEnabled

        /// <summary>
        /// The tapped command.
        /// </summary>
        public ICommand TappedCommand
        {
            get
            {
                return (ICommand)GetValue(TappedCommandProperty);
            }
            set
            {
                SetValue(TappedCommandProperty, value);
            }
        }

        /// <summary>
        /// The tapped parameter.
        /// </summary>
        public object TappedParameter
        {
            get
            {
                return GetValue(TappedParameterProperty);
            }
            set
            {
                SetValue(TappedParameterProperty, value);
            }
        }

        /// <summary>
        /// Chooses one action, in this order: numeric entries take focus; read-only views toggle
        /// text expansion; plain text with no Tapped subscriber and no item source opens the text
        /// editor overlay; an item source with no Tapped subscriber opens a list overlay; otherwise
        /// a switch is flipped and the Tapped event and command run. Subscribing to Tapped
        /// therefore replaces the built-in editor and list behavior.
        /// </summary>
        private void OnTapped(object sender, EventArgs eventArgs)
        {
            if (isNumericEntry)
            {
                entryNumeric.Focus();
            }
            else if(isReadOnly)
                {
                ToggleExpandedText();
                }
            else if (Tapped == null && entryType == EntryType.Text && itemSource == null && editorOverlayContentView != null)
            {
                // A null Entry opens the editor empty; OnTextComplete receives the edited text.
                editorOverlayContentView.InitializeAndShow(Entry != null ? Entry.ToString() : string.Empty, OnTextComplete);
            }
            else if (Tapped == null && itemSource != null)
            {
                if (isMultiSelectionEnabled)
                {
                    listMultiSelectionOverlayContentView.Show(Label, itemSource, OnItemSelected);
                }
                else
                {
                    // The list overlay is given the label as its title, and its last argument is
                    // the inverse of isRequired.
                    listSelectionOverlayContentView.InitializeAndShow(Label, itemSource, OnItemSelected, !isRequired);
                }
            }
            else
            {
                if (entryType == EntryType.Switch)
                {
                    // The switch flips before the event runs so handlers and the command see the
                    // new Entry.
                    OnSwitchToggled();
                }

                InvokeTappedEvent(eventArgs);
            }
        }

        /// <summary>
        /// Expanding saves the current line break mode and max lines, then shows every line
        /// word-wrapped; collapsing restores the saved values. For example, with MaxLines 3,
        /// expanding sets int.MaxValue and collapsing returns to 3. The saved values exist only
        /// after the first expand, and isCompleteTextVisible, which starts false, makes sure
        /// expanding comes first.
        /// </summary>
        public void ToggleExpandedText( )
        {
            if (isCompleteTextVisible)
            {
                lblText.LineBreakMode = previousLineBreakMode;
                lblText.MaxLines = previousMaxLines;
            }
            else
            {
                previousLineBreakMode = lblText.LineBreakMode;
                previousMaxLines = lblText.MaxLines;
                lblText.MaxLines = int.MaxValue;
                lblText.LineBreakMode = LineBreakMode.WordWrap;
            }

            isCompleteTextVisible = !isCompleteTextVisible;
            // The button text always offers the opposite action.
            buttonExpand.Text = isCompleteTextVisible ? LabelShowLess : LabelShowAll;
        }

        /// <summary>
        /// The command executed when the entry is completed.
        /// </summary>
        public ICommand EntryCompleted
        {
            get
            {
                return (ICommand)GetValue(EntryCompletedProperty);
            }
            set
            {
                SetValue(EntryCompletedProperty, value);
            }
        }

        /// <summary>
        /// Assigning Entry raises the changed callback only when the text differs, so the explicit
        /// call reapplies the layout even for unchanged text before the command runs.
        /// </summary>
        private void OnTextComplete(object sender, TextChangedEventArgs eventArgs)
        {
            Entry = eventArgs.NewTextValue;
            OnEntryPropertyChanged(this, null, Entry);
            EntryCompleted?.Execute(null);
        }

        /// <summary>
        /// The selected item replaces Entry as it is, so its type picks the editor: a string item
        /// shows as text and a DateTime item as a date.
        /// </summary>
        private void OnItemSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            Entry = eventArgs.SelectedItem;
            OnEntryPropertyChanged(this, null, Entry);
            EntryCompleted?.Execute(null);
        }

        /// <summary>
        /// The command parameter is TappedParameter if set, else the event args, else a new
        /// EventArgs. With no command, the check passes and only Tapped fires; if the command
        /// refuses, neither Tapped nor the command runs. Tapped gets the original args, which may
        /// be null.
        /// </summary>
        private void InvokeTappedEvent(EventArgs eventArgs)
        {
            // Launch action
            object param = TappedParameter == null ? (eventArgs == null ? new EventArgs() : eventArgs) : TappedParameter;

            if (TappedCommand?.CanExecute(param) ?? true)
            {
                Tapped?.Invoke(this, eventArgs);
                TappedCommand?.Execute(param);
            }
        }

        /// <summary>
        /// Validates whenever the value label's text changes, except for switches, whose Yes/No
        /// text is written into the same label and would otherwise trigger validation.
        /// </summary>
        private void OnTextChanged(object sender, PropertyChangedEventArgs eventArgs)
        {
            if (entryType != EntryType.Switch)
            {
                if (eventArgs.PropertyName == "Text" || eventArgs.PropertyName == "FormattedText")
                {
                    ValidateEntry();
                }
            }
        }

        /// <summary>
        /// Blank text becomes "0" first, so a cleared field commits zero. The current Entry's type
        /// picks the conversion: int and float fall back to 0 on bad or out-of-range text, double
        /// uses a current-culture TryParse that gives 0 on failure, string keeps the text, and any
        /// other type, null included, leaves Entry unchanged.
        /// </summary>
        private void OnNumericEntryCompleted(object sender, EventArgs eventArgs)
        {
            if (string.IsNullOrWhiteSpace(entryNumeric.Text))
            {
                entryNumeric.Text = "0";
            }

            switch (Entry)
            {
                case int _:
                    try
                    {
                        // Parses with the current culture; "12a" throws FormatException and
                        // "99999999999" throws OverflowException, and both commit 0.
                        Entry = Convert.ToInt32(entryNumeric.Text);
                    }
                    catch (FormatException)
                    {
                        Entry = 0;
                    }
                    catch (OverflowException)
                    {
                        Entry = 0;
                    }
                    break;

                case float _:
                    try
                    {
                        // Commas are turned into dots before Convert.ToSingle, which parses with
                        // the invariant culture. For example, "2,5" becomes "2.5", which reads as
                        // 2.5 whatever the device culture is.
                        var text = entryNumeric.Text.Replace(",", ".");
                        Entry = Convert.ToSingle(text, CultureInfo.InvariantCulture);
                    }
                    catch (FormatException)
                    {
                        // For example, "1.234,5" becomes "1.234.5", which fails to parse and
                        // commits 0.
                        Entry = 0;
                    }
                    catch (OverflowException)
                    {
                        Entry = 0;
                    }
                    break;

                case double _:
                    // Parses with the current culture and without the comma swap, so "2,5" reads
                    // as 2.5 under a comma-decimal culture but as 25 under an English culture,
                    // where the comma is a group separator.
                    double.TryParse(entryNumeric.Text, out double doubleValue);
                    Entry = doubleValue;
                    break;

                case string _:
                    Entry = entryNumeric.Text;
                    break;
            }

            // Reapplies the layout even when the value is unchanged, so the editor shows the
            // normalized value, for example "0" after a blank entry.
            OnEntryPropertyChanged(this, null, Entry);

            // The command runs, with this view as parameter, only when validation passes.
            if (ValidateEntry())
                EntryCompleted?.Execute(this);
        }

        public void OnDateSelected(object sender, DateChangedEventArgs eventArgs)
        {
            // Null args mean the date was cleared through OnClearDate.
            if (eventArgs != null)
            {
                Entry = eventArgs.NewDate;
                OnEntryPropertyChanged(this, null, Entry);
            }
            else
            {
                // Without ForceDateEntry, a null Entry falls into the text branch of
                // OnEntryPropertyChanged, which hides the date editor and shows empty text.
                Entry = null;
                OnEntryPropertyChanged(this, null, null);
            }

            if (ValidateEntry())
                EntryCompleted?.Execute(this);
        }

        private void OnTimeSelected(object sender, PropertyChangedEventArgs eventArgs)
        {
            // Other property changes from the picker are ignored.
            if (eventArgs.PropertyName == nameof(timePicker.Time))
            {
                Entry = timePicker.Time;
                ValidateEntry();

                // Unlike the numeric and date paths, the command runs whether or not validation
                // passes.
                EntryCompleted?.Execute(null);
            }
        }

        /// <summary>
        /// Called from OnTapped, so a tap anywhere on the view flips the switch. The order is flip,
        /// store the bool in Entry, validate, then refresh the Yes/No text.
        /// </summary>
        private void OnSwitchToggled()
        {
            swSwitch.IsToggled = !swSwitch.IsToggled;
            this.Entry = swSwitch.IsToggled;
            ValidateEntry();
            UpdateSwitchText();

            EntryCompleted?.Execute(null);
        }

        /// <summary>
        /// Resolves a named validator if needed, treats hidden fields as valid, computes validity
        /// for the current editor, highlights the label, then validates the dependencies. The
        /// return value covers this view only; dependency results do not affect it.
        /// </summary>
        public bool ValidateEntry (List<EntryContentView> alreadyValidatedEntries = null)
        {
            // Add validation method delegate if OnValidate is not set, but validationMethodName is
            if (OnValidate == null && !string.IsNullOrWhiteSpace(validationMethodName))
            {
                FindValidationMethod();
            }

            // Ancestors are walked only for required fields, so a required field inside any hidden
            // parent counts as valid, while a non-required field checks only its own IsVisible.
            var isVisible = IsVisible;
            if (isRequired && isVisible)
            {
                if (Parent is VisualElement parentElement)
                {
                    while (parentElement != null && isVisible)
                    {
                        isVisible = parentElement.IsVisible;
                        parentElement = parentElement.Parent as VisualElement;
                    }
                }
            }

            // Get validation result
            if (!isVisible)
            {
                isEntryValid = true;
            }
            else if (isDateFieldForced)
            {
                // Without a validator, a required forced date is valid only when Entry is not
                // null, so after ClearDate it turns invalid.
                isEntryValid = OnValidate == null ? !isRequired || Entry != null : OnValidate(Entry);
            }
            else
            {
                switch (entryType)
                {
                    case EntryType.Date:
                        // Date, time and switch entries are valid without a validator, whatever
                        // isRequired is.
                        isEntryValid = OnValidate == null || OnValidate(datePicker.Date);

                        break;

                    case EntryType.Time:
                        isEntryValid = OnValidate == null || OnValidate(timePicker.Time);

                        break;

                    case EntryType.Switch:
                        isEntryValid = OnValidate == null || OnValidate(swSwitch.IsToggled);

                        break;

                    case EntryType.FormattedText:
                        isEntryValid = OnValidate == null ? !isRequired || !string.IsNullOrWhiteSpace(lblText.FormattedText.ToString()) : OnValidate(lblText.FormattedText);

                        break;

                    case EntryType.Numeric:
                        isEntryValid = OnValidate == null ? !isRequired || !string.IsNullOrWhiteSpace(entryNumeric.Text) : OnValidate(entryNumeric.Text);

                        break;

                    default:
                        // Covers plain text. Without a validator, a required field is invalid when
                        // blank, for example "   ".
                        isEntryValid = OnValidate == null ? !isRequired || !string.IsNullOrWhiteSpace(lblText.Text) : OnValidate(lblText.Text);

                        break;
                }
            }

            // Set input as highlighted marked as red if invalid
            IsHighlighted = !isEntryValid;
            // An invalid field gets true here, which turns the first part of its label to the
            // marker color.
            OnIsHighlightedPropertyChanged(this, null, IsHighlighted);

            // Validate also dependencies if every entry in this set already validated not already validated
            if (validationDependencies.Any())
            {
                // One list is shared through the cascade, so each view is validated at most once
                // per chain, even when dependencies form a cycle. For example, if A depends on B
                // and B on A, validating A validates B, and B then skips A.
                if (alreadyValidatedEntries == null)
                {
                    alreadyValidatedEntries = new List<EntryContentView> { this };
                }
                else
                {
                    alreadyValidatedEntries.Add(this);
                }

                foreach (EntryContentView entry in validationDependencies)
                {
                    if (!alreadyValidatedEntries.Contains(entry))
                    {
                        entry.ValidateEntry(alreadyValidatedEntries);
                    }
                }
            }

            // Return valid
            return isEntryValid;
        }

        public bool IsValid()
        {
            // Returns the stored result without validating; call ValidateEntry first to refresh
            // it.
            return isEntryValid;
        }

        /// <summary>
        /// Walks up Parent to the nearest Page and looks for an instance method, public or not,
        /// declared by the page's own class rather than inherited, with the stored name. It is used
        /// only when it returns bool and takes one object parameter. A wrong parameter type clears
        /// the name; a method not found, an unfinished walk or another signature keeps the name, so
        /// the lookup runs again at the next validation. The first overload found by name is taken.
        /// </summary>
        private void FindValidationMethod()
        {
            try
            {
                //Find page to look for validation method
                Element parentPage = Parent;
                while (parentPage != null && !(parentPage is Page))
                {
                    parentPage = parentPage.Parent;
                }

                //If page fiound, search validation method
                if (parentPage is Page page)
                {
                    MethodInfo validationMethodInfo = page.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == validationMethodName);

                    if (validationMethodInfo != (MethodInfo)null)
                    {
                        ParameterInfo[] validationMethodParameters = validationMethodInfo.GetParameters();

                        if (validationMethodInfo.ReturnType == typeof(bool) && validationMethodParameters.Count() == 1)
                        {
                            if (validationMethodParameters[0].ParameterType != typeof(object))
                            {
                                validationMethodName = null;
                                return;
                            }

                            // The delegate is bound to the page instance found above.
                            Delegate validationMethoDelegate = validationMethodInfo.CreateDelegate(typeof(ValidateDelegate), page);
                            OnValidate = (ValidateDelegate)Convert.ChangeType(validationMethoDelegate, typeof(ValidateDelegate));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // try to find method in page not working, set validationMethodName to null
                validationMethodName = null;
                Logger.WriteLine(e.Message);
            }

        }

        /// <summary>
        /// Acts only on switch entries. The text lives in lblText in row 2 of gridEntry, which
        /// needs at least three rows; hiding it shrinks that row to 1 absolute unit rather than 0.
        /// </summary>
        private void UpdateSwitchText()
        {
            if (entryType == EntryType.Switch)
            {
                if (isSwitchTextVisible)
                {
                    EnableView(lblText, true);

                    gridEntry.RowDefinitions[2] = new RowDefinition { Height = new GridLength(1, GridUnitType.Star) };

                    // Uses the localized "Yes" and "No" strings, picked by the current toggle
                    // state.
                    lblText.Text = swSwitch.IsToggled ? Localize.GetString("Yes") : Localize.GetString("No");
                }
                else
                {
                    EnableView(lblText, false);

                    gridEntry.RowDefinitions[2] = new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) };
                }
            }

        }

        /// <summary>
        /// One-directional: validating this view also validates the given view, not the reverse; a
        /// view already in the list is not added again.
        /// </summary>
        public void AddValidationDependency(EntryContentView entryContentView)
        {
            if (!validationDependencies.Contains(entryContentView))
            {
                validationDependencies.Add(entryContentView);
            }
        }

        /// <summary>
        /// Acts only when datePicker exists. It commits a null date through OnDateSelected, which
        /// validates and may run EntryCompleted, then hides the clear control.
        /// </summary>
        private void OnClearDate(object sender, EventArgs eventArgs)
        {
            if (datePicker != null)
            {
                OnDateSelected(this, null);
                cvClearDate.IsVisible = false;
            }
        }

        /// <summary>
        /// Public way to clear the date from code, with the same effects as tapping the clear
        /// control.
        /// </summary>
        public void ClearDate()
        {
            OnClearDate(null, null);
        }

        public void OnDateFocused(object sender, EventArgs eventArgs)
        {
            // Forwards the original sender, not this view.
            DateFocused?.Invoke(sender, eventArgs);
        }

        public void SetMinDate(DateTime dateTime)
        {
            // datePicker is used directly here, with no null check.
            datePicker.MinimumDate = dateTime;
        }

        public void SetMaxDate(DateTime dateTime)
        {
            datePicker.MaximumDate = dateTime;
        }

        /// <summary>
        /// Lets callers watch lblText property changes, such as the shown Text, next to the
        /// internal OnTextChanged handler; remove them with the same delegate.
        /// </summary>
        public void AddValueLabelPropertyChangedEvent(PropertyChangedEventHandler onChanged)
        {
            lblText.PropertyChanged += onChanged;
        }

        public void RemoveValueLabelPropertyChangedEvent(PropertyChangedEventHandler onChanged)
        {
            lblText.PropertyChanged -= onChanged;
        }
    }
}
