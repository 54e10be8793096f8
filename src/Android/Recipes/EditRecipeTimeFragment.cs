/*
 * Shows a dialog for editing one recipe time as free text, with hour and minute wheels that
 * rewrite that text whenever either wheel moves. OnCreateDialog reads the time kind and the
 * current text from the fragment arguments, picks the title from the kind, and seeds the wheels by
 * parsing the text in UpdateTime. The positive button sends the text box contents, not the wheel
 * values, to the target fragment through IEditRecipeTimeListener, while the negative button
 * changes nothing. The wheel handler and UpdateTime use the three view fields assigned at the
 * start of OnCreateDialog, so they only work after that call.
 */
using System;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;

using Paprika.Android.Base;
using Paprika.Shared.Utils;
using Paprika.Shared.Ingredients;

namespace Paprika.Android.Recipes
{
	public class EditRecipeTimeFragment : AndroidX.Fragment.App.DialogFragment
	{
        /// <summary>
        /// Implemented by the target fragment of this dialog; SaveClicked casts TargetFragment to
        /// it and passes the time kind from the arguments together with the final text.
        /// </summary>
        public interface IEditRecipeTimeListener
        {
            void RecipeTimeChanged(RecipeTime timeType, string newTime);
        }

        /// <summary>
        /// Labels each wheel entry with its number followed by a localized hour or minute unit,
        /// chosen once by the constructor flag.
        /// </summary>
        class NumberFormatter : Java.Lang.Object, NumberPicker.IFormatter
		{
			bool isHours;

			public NumberFormatter(bool isHours)
			{
				this.isHours = isHours;
			}

			public string Format(int value)
			{
				return string.Format("{0} {1}", value, isHours ? Localized.hr : Localized.min);
			}
		}

        private RecipeTime recipeTimeType;
        private EditText timeText;
        private NumberPicker hourPicker;
        private NumberPicker minutePicker;

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var view = Activity.LayoutInflater.Inflate(Resource.Layout.fragment_set_time, null);
			timeText = view.FindViewById<EditText>(Resource.Id.text);
			hourPicker = view.FindViewById<NumberPicker>(Resource.Id.hour_picker);
			minutePicker = view.FindViewById<NumberPicker>(Resource.Id.minute_picker);

			hourPicker.SetFormatter(new NumberFormatter(true));
			// Hours run from 0 to 23 and minutes from 0 to 59, both wrapping around, so the wheels
			// cannot show a day or more.
			hourPicker.MinValue = 0;
			hourPicker.MaxValue = 23;
			hourPicker.WrapSelectorWheel = true;
			// Blocking descendant focus stops the wheel's inner text field from taking focus, so
			// values change only by scrolling or tapping.
			hourPicker.DescendantFocusability = DescendantFocusability.BlockDescendants;

			minutePicker.SetFormatter(new NumberFormatter(false));
			minutePicker.MinValue = 0;
			minutePicker.MaxValue = 59;
			minutePicker.WrapSelectorWheel = true;
			minutePicker.DescendantFocusability = DescendantFocusability.BlockDescendants;

			// Both wheels share one handler, which rebuilds the text from both current values
			// rather than only the one that moved.
			hourPicker.ValueChanged += Picker_ValueChanged;
			minutePicker.ValueChanged += Picker_ValueChanged;

            // The kind is stored as an int argument and cast back to RecipeTime; a missing
            // "time_type" argument reads as 0.
            recipeTimeType = (RecipeTime)Arguments.GetInt("time_type");
            var time = Arguments.GetString("time");

            // Also set here because UpdateTime returns early for a null or empty time and leaves
            // the wheels at 0.
            timeText.Text = time;

            // Stays null for any RecipeTime value other than the three handled, so the dialog is
            // built with a null title.
            string title = null;

			switch(recipeTimeType)
			{
                case RecipeTime.PrepTime:
                    title = Localized.PrepTime;
					break;
                case RecipeTime.CookTime:
                    title = Localized.CookTime;
					break;
                case RecipeTime.TotalTime:
                    title = Localized.TotalTime;
					break;
            }

            // Runs after the ranges are set so parsed values fall inside them; setting a wheel's
            // value from code does not raise ValueChanged, so the original text is not rewritten.
            UpdateTime(time);
            // Hide the focus line
            hourPicker.GetChildAt(0).Visibility = ViewStates.Invisible;
            minutePicker.GetChildAt(0).Visibility = ViewStates.Invisible;

			return new AlertDialog.Builder(Activity)
                .SetTitle(title)
                .SetView(view)
                .SetPositiveButton(Resource.String.done, SaveClicked)
                .SetNegativeButton(Resource.String.cancel, CancelClicked)
                .Create();
        }

        void SaveClicked(object sender, DialogClickEventArgs e)
        {
            var listener = TargetFragment as IEditRecipeTimeListener;
            listener.RecipeTimeChanged(recipeTimeType, timeText.Text);
		}

        void CancelClicked(object sender, DialogClickEventArgs e)
        {
            // Do nothing
        }

        /// <summary>
        /// Example: 1 and 30 gives the hour part, a space and the minute part; 0 and 45 gives an
        /// empty hour part and Trim drops the leading space; both at 0 gives empty text. The caret
        /// then moves to the end.
        /// </summary>
        private void Picker_ValueChanged(object sender, NumberPicker.ValueChangeEventArgs e)
		{
			var hour = hourPicker.Value > 0 ? string.Format("{0} {1}", hourPicker.Value, Localized.hr) : "";
			var min = minutePicker.Value > 0 ? string.Format("{0} {1}", minutePicker.Value, Localized.min) : "";

			timeText.Text = string.Format("{0} {1}", hour, min).Trim();
            timeText.SetSelection(timeText.Length());
        }

        /// <summary>
        /// Seconds come from TimeExtractor; when it returns null the wheels keep their values.
        /// Example: 5400 seconds becomes 1 hour 30 minutes, so the wheels show 1 and 30, while
        /// leftover seconds and whole days are dropped by TimeSpan.Hours and Minutes.
        /// </summary>
        private void UpdateTime(string time)
		{
            if(string.IsNullOrEmpty(time))
            {
                return;
            }

            timeText.Text = time;
            timeText.SetSelection(timeText.Length());

            var seconds = TimeExtractor.Shared.ExtractTime(time);

			if(seconds != null)
			{
				var span = TimeSpan.FromSeconds(seconds.Value);

				hourPicker.Value = span.Hours;
				minutePicker.Value = span.Minutes;
			}
		}
	}
}
