using System;
using System.Threading.Tasks;

namespace quaveTix.Interfaces
{
    /// <summary>
    /// Interface IDatePickerDialog.
    /// </summary>
    public interface IDatePickerDialog
    {
        /// <summary>
        /// Shows the date picker.
        /// </summary>
        /// <param name="year">Year.</param>
        /// <param name="monthOfYear">Month of year.</param>
        /// <param name="dayOfMonth">Day of month.</param>
        /// <param name="dateSelected">Date selected.</param>
        /// <param name="cancelable">If set to <c>true</c> cancelable.</param>
        /// <param name="dialogCanceled">Dialog canceled.</param>
        void ShowDatePicker(int year, int monthOfYear, int dayOfMonth, Action<DateTime> dateSelected,
            bool cancelable = true, Action dialogCanceled = null);

        /// <summary>
        /// Shows the date picker.
        /// </summary>
        /// <param name="year">Year.</param>
        /// <param name="monthOfYear">Month of year.</param>
        /// <param name="dayOfMonth">Day of month.</param>
        /// <param name="dateSelected">Date selected.</param>
        /// <param name="cancelable">If set to <c>true</c> cancelable.</param>
        /// <param name="dialogCanceled">Dialog canceled.</param>
        void ShowDatePicker(int year, int monthOfYear, int dayOfMonth, Func<DateTime, Task> dateSelected,
            bool cancelable = true, Func<Task> dialogCanceled = null);
    }
}
