/*
 * Numeric text entry with three attached boolean options for sign buttons, border and bottom line,
 * plus plain flags for integer, unsigned integer and unsigned float input and a focus-change
 * callback delegate.
 */
using Xamarin.Forms;

namespace quaveTix.UI
{
	public class DoneEntry : Entry
	{
		/// <summary>
		/// Attached rather than ordinary properties, so any BindableObject can carry them through
		/// the static Get/Set pairs; HasSignButtons defaults to false.
		/// </summary>
		public static readonly BindableProperty HasSignButtonsProperty = BindableProperty.CreateAttached("HasSignButtons", typeof(bool), typeof(DoneEntry), false, BindingMode.OneWay, null, null, null, null, null);
		public static bool GetHasSignButtons(BindableObject view) => (bool)view.GetValue(HasSignButtonsProperty);
		public static void SetHasSignButtons(BindableObject view, bool value) => view.SetValue(HasSignButtonsProperty, value);

		/// <summary>
		/// Defaults to true, as does IsBottomLineVisible, so both are on unless set to false.
		/// </summary>
		public static readonly BindableProperty IsBorderVisibleProperty = BindableProperty.CreateAttached("IsBorderVisible", typeof(bool), typeof(DoneEntry), true, BindingMode.OneWay, null, null, null, null, null);
		public static bool GetIsBorderVisible(BindableObject view) => (bool)view.GetValue(IsBorderVisibleProperty);
		public static void SetIsBorderVisible(BindableObject view, bool value) => view.SetValue(IsBorderVisibleProperty, value);

		public static readonly BindableProperty IsBottomLineVisibleProperty = BindableProperty.CreateAttached("IsBottomLineVisible", typeof(bool), typeof(DoneEntry), true, BindingMode.OneWay, null, null, null, null, null);
		public static bool GetIsBottomLineVisible(BindableObject view) => (bool)view.GetValue(IsBottomLineVisibleProperty);
		public static void SetIsBottomLineVisible(BindableObject view, bool value) => view.SetValue(IsBottomLineVisibleProperty, value);

		public bool IsIntegerNumeric { get; set; }
		public bool IsUnsignedIntegerNumeric { get; set; }
		public bool IsUnsignedFloatNumeric { get; set; }

		public delegate void FocusChanged(object sender, bool hasFocus);
		public FocusChanged OnFocusChanged;

		public DoneEntry()
		{
			// Every instance starts with the numeric keyboard; a Keyboard value set later in XAML
			// or code replaces it.
			Keyboard = Keyboard.Numeric;
		}
	}
}
