/*
 * Extends the date picker so a nullable DateTime can be bound two-way. A null value swaps the
 * display format for a "..." placeholder. A non-null value restores the saved format and sets
 * Date. Picking a date writes back into NullDate, and binding-context changes re-sync the display.
 */
using System;
using Xamarin.Forms;

namespace quaveTix.UI.Views.CustomViews
{
    public class NullableDatePicker : DatePicker
    {
        /// <summary>
        /// Two-way and null by default; each value change calls UpdateDate.
        /// </summary>
        public static readonly BindableProperty NullableDateProperty =
            BindableProperty.Create(
                nameof(NullDate),
                typeof(DateTime?),
                typeof(EntryContentView),
                default(DateTime?),
                BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((NullableDatePicker)bindable).UpdateDate());

        public DateTime? NullDate
        {
            get { return (DateTime?)GetValue(NullableDateProperty); }
            set
            {
                SetValue(NullableDateProperty, value);
                UpdateDate();
            }
        }

        /// <summary>
        /// Set from Format by the first UpdateDate call that finds it blank, then kept for
        /// restoring after the placeholder.
        /// </summary>
        private string defaultFormat;

        private void UpdateDate()
        {
            // Captured before the null branch replaces Format, so "..." is never saved as the real
            // format.
            if (string.IsNullOrWhiteSpace(defaultFormat))
            {
                defaultFormat = Format;
            }

            if (NullDate.HasValue)
            {
                if (defaultFormat != null)
                {
                    Format = defaultFormat;
                }

                Date = NullDate.Value;
            }
            else
            {
                Format = "...";
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            UpdateDate();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Picking a date ends the null state and restores the saved format through NullDate.
            if (propertyName == nameof(Date))
            {
                NullDate = Date;
            }
        }
    }
}
