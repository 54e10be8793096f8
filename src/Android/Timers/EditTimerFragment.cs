/*
 * Dialog for creating or editing a timer with a name and hour, minute and second pickers. It is
 * built either from a stored timer id or from a name and a time in seconds. Save creates or
 * updates the timer through the timers manager and reports it to the target fragment if that
 * fragment implements Callback. Delete is offered only when an existing timer was loaded.
 */
using System;
using AndroidX.Fragment.App;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Paprika.Android.Base;
using Paprika.Android.Extensions;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Managers;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;

namespace Paprika.Android.Timers
{
 public class EditTimerFragment : BaseEditFragment
 {
  /// <summary>
  /// Implemented by the target fragment to receive the created or updated timer after Save.
  /// </summary>
  public interface Callback
  {
   void TimerUpdated(RecipeTimer timer);
  }

  EditText NameText;
  NumberPicker HoursPicker;
  NumberPicker MinutesPicker;
  NumberPicker SecondsPicker;

  /// <summary>
  /// Null until an existing timer is loaded or Save creates one; it decides between create and
  /// update and whether Delete appears.
  /// </summary>
  RecipeTimer Timer;

  public EditTimerFragment()
  {
  }

  public EditTimerFragment(string name, double time)
  {
   var bundle = new Bundle();
   bundle.PutString("name", name);
   bundle.PutDouble("time", time);

   Arguments = bundle;
  }

  public EditTimerFragment(RecipeTimer timer)
  {
   var bundle = new Bundle();
   bundle.PutLong("id", timer.Id);

   Arguments = bundle;
  }

  public override Dialog OnCreateDialog(Bundle savedInstanceState)
  {
   var view = Activity.LayoutInflater.Inflate(Resource.Layout.EditTimerFragment, null);

   NameText = view.FindViewById<EditText>(Resource.Id.nameText);
   HoursPicker = view.FindViewById<NumberPicker>(Resource.Id.hoursPicker);
   MinutesPicker = view.FindViewById<NumberPicker>(Resource.Id.minutesPicker);
   SecondsPicker = view.FindViewById<NumberPicker>(Resource.Id.secondsPicker);

   // These ranges cap a timer at 99:59:59, which is 359999 seconds, and wrapping is off so
   // scrolling stops at the ends.
   HoursPicker.MinValue = 0;
   HoursPicker.MaxValue = 99;
   HoursPicker.WrapSelectorWheel = false;
   HoursPicker.SetFormatter(new TimerFormatter(Localized.hr));

   MinutesPicker.MinValue = 0;
   MinutesPicker.MaxValue = 59;
   MinutesPicker.WrapSelectorWheel = false;
   MinutesPicker.SetFormatter(new TimerFormatter(Localized.min));

   SecondsPicker.MinValue = 0;
   SecondsPicker.MaxValue = 59;
   SecondsPicker.WrapSelectorWheel = false;
   SecondsPicker.SetFormatter(new TimerFormatter(Localized.sec));

   HoursPicker.GetChildAt(0).Visibility = ViewStates.Invisible;
   MinutesPicker.GetChildAt(0).Visibility = ViewStates.Invisible;
   SecondsPicker.GetChildAt(0).Visibility = ViewStates.Invisible;

   if (Arguments != null)
   {
    // The id is read first, then name and time, so a bundle holding both would let the later keys
    // overwrite the loaded timer's fields in the form. Each constructor writes only one shape: the
    // id alone, or the name with the time.
    if (Arguments.ContainsKey("id"))
    {
     var id = Arguments.GetLong("id");
     Timer = Repository.Timers.FindById(id);
     if (Timer != null)
     {
      NameText.Text = Timer.Name;
      SetTime(Timer.TimeLeft);
     }
    }

    if (Arguments.ContainsKey("name"))
    {
     var name = Arguments.GetString("name");
     NameText.Text = name;
    }

    if (Arguments.ContainsKey("time"))
    {
     var time = Arguments.GetDouble("time");
     SetTime(time);
    }
   }

   var builder = new AlertDialog.Builder(Activity)
    .SetTitle(Resource.String.TimerTitle)
    .SetView(view)
    .SetPositiveButton(Resource.String.Save, SaveClicked)
    .SetNegativeButton(Resource.String.Cancel, CancelClicked);

   if (Timer != null)
   {
    builder.SetNeutralButton(Resource.String.Delete, DeleteClicked);
   }

   return builder.Create();
  }

  public override void OnStart()
  {
   base.OnStart();

   var textColor = Context.GetColorObj(Resource.Color.accent);

   var alertDialog = Dialog as AlertDialog;
   // The neutral button exists only once the dialog is shown and only when a timer was loaded, so
   // both lookups tolerate null.
   var neutralButton = alertDialog?.GetButton((int)DialogButtonType.Neutral);
   neutralButton?.SetTextColor(textColor);
  }

  private void DeleteClicked(object sender, DialogClickEventArgs e)
  {
   if (Timer != null)
   {
    TimersManager.Shared.DeleteTimer(Timer, true);
   }
  }

  private void SaveClicked(object sender, DialogClickEventArgs e)
  {
   if (Timer == null)
   {
    Timer = TimersManager.Shared.CreateTimer(NameText.Text, GetTime());
   }
   else
   {
    TimersManager.Shared.UpdateTimer(Timer, NameText.Text, GetTime());
   }

   (TargetFragment as Callback)?.TimerUpdated(Timer);
  }

  private double GetTime()
  {
   // Example: 1 h, 30 min and 0 s gives 5400 seconds.
   var timeSpan = new TimeSpan(HoursPicker.Value, MinutesPicker.Value, SecondsPicker.Value);

   return timeSpan.TotalSeconds;
  }

  private void SetTime(double time)
  {
   var timeSpan = TimeSpan.FromSeconds(time);

   // Hours come from TotalHours, not Hours, so times of a day or more are not cut short. For
   // example, 3725 s sets 1 h, 2 min and 5 s.
   HoursPicker.Value = (int)timeSpan.TotalHours;
   MinutesPicker.Value = timeSpan.Minutes;
   SecondsPicker.Value = timeSpan.Seconds;
  }
 }
}
