/*
 * Shows the platform date picker starting on a date taken from the arguments and hands the chosen
 * date back to the target fragment together with its request code.
 */
using Android.App;
using Android.OS;
using AndroidX.Fragment.App;
using Paprika.Shared.Utils;
using System;

namespace Paprika.Android.Dialogs
{
    class DatePickerFragment : DialogFragment, DatePickerDialog.IOnDateSetListener
    {
        public interface Callback
        {
            void DateSelected(DateTime date, int requestCode);
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // Arguments must be set; when the stored value yields null, the picker opens on today.
            var date = Date.FromPosix(Arguments.GetString("date")) ?? DateTime.Today;
            // The platform picker counts months from zero, so March (3) is passed as 2.
            return new DatePickerDialog(Activity, this, date.Year, date.Month - 1, date.Day);
        }

        public void OnDateSet(global::Android.Widget.DatePicker view, int year, int month, int dayOfMonth)
        {
            if (TargetFragment is Callback callback)
            {
                callback.DateSelected(view.DateTime, TargetRequestCode);
            }
        }
    }
}
