/*
 * Screen, shown inline or as a dialog, that displays one timer and lets the user start, pause,
 * resume, reset or edit it. It works either on a stored timer found by id or on an unsaved name
 * and duration, which become a real timer when Start is first pressed. While its view exists it
 * listens to the timers manager's tick to refresh the remaining time, and to entity messages so it
 * closes when its timer is removed. Edits come back through EditTimerFragment's callback.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;

using Paprika.Android.Base;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Managers;
using Paprika.Shared.Messages;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;

using Android.App;
using Paprika.Android.Extensions;

using Messenger = Paprika.Shared.Utils.Messenger;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Paprika.Android.Timers
{
 public class TimerFragment : BaseFragment, EditTimerFragment.Callback
 {
  /// <summary>
  /// Null until a stored timer is loaded or one is created from Name and Time.
  /// </summary>
  RecipeTimer Timer;
  TextView NameText;
  TextView TimeText;
  Button StartResumeButton;
  Button ResetButton;

  /// <summary>
  /// Unsaved name and duration in seconds, used only while Timer is null.
  /// </summary>
  string Name;
  double Time;

  public TimerFragment()
  {
  }

  public TimerFragment(string name, double time)
  {
   var bundle = new Bundle();
   bundle.PutString("name", name);
   bundle.PutDouble("time", time);

   Arguments = bundle;
  }

  public TimerFragment(RecipeTimer timer)
  {
   var bundle = new Bundle();
   bundle.PutLong("id", timer.Id);

   Arguments = bundle;
  }

  public TimerFragment(long timerId)
  {
   var bundle = new Bundle();
   bundle.PutLong("id", timerId);

   Arguments = bundle;
  }

  public override void OnCreate(Bundle savedInstanceState)
  {
   base.OnCreate(savedInstanceState);

   DialogMode = DialogMode.WrapContent;
  }

  public override void OnViewCreated(View view, Bundle savedInstanceState)
  {
   base.OnViewCreated(view, savedInstanceState);

   NameText = view.FindViewById<TextView>(Resource.Id.nameText);
   TimeText = view.FindViewById<TextView>(Resource.Id.timeText);
   StartResumeButton = view.FindViewById<Button>(Resource.Id.startResumeButton);
   ResetButton = view.FindViewById<Button>(Resource.Id.resetButton);

   toolbar.SetTitle(Resource.String.Timer);
   toolbar.InflateMenu(Resource.Menu.TimerMenu);

   StartResumeButton.Click += StartResumeClicked;
   ResetButton.Click += ResetClicked;

   // A saved id takes priority over the arguments, so a recreated fragment shows the timer created
   // after it was opened, not the original name and time.
   if (savedInstanceState != null && savedInstanceState.ContainsKey("id"))
   {
    var id = savedInstanceState.GetLong("id");
    Timer = Repository.Timers.FindById(id);

    if (Timer != null)
    {
     NameText.Text = Timer.Name;
     TimeText.Text = Timer.TimeLeftString;
     UpdateButtons();
    }
   }
   else if (Arguments != null)
   {
    if (Arguments.ContainsKey("id"))
    {
     var id = Arguments.GetLong("id");
     Timer = Repository.Timers.FindById(id);

     if (Timer != null)
     {
      NameText.Text = Timer.Name;
      TimeText.Text = Timer.TimeLeftString;
      UpdateButtons();
     }
    }

    if (Arguments.ContainsKey("name"))
    {
     Name = Arguments.GetString("name");
     NameText.Text = Name;
    }

    if (Arguments.ContainsKey("time"))
    {
     Time = Arguments.GetDouble("time");
     TimeText.Text = Time.TimeLeftString();
    }
   }

   // Paired with the removals in OnDestroyView, so each view lifetime listens once.
   TimersManager.Shared.TimerTick += TimerTick;
   Messenger.Shared.Subscribe<EntityUpdated>(EntityUpdated, typeof(RecipeTimer));

  }

  public override void OnSaveInstanceState(Bundle outState)
  {
   base.OnSaveInstanceState(outState);

   // Only a stored timer is saved; an unsaved name and time are restored from the arguments
   // instead.
   if (Timer != null)
   {
    outState.PutLong("id", Timer.Id);
   }
  }

  public override void OnDestroyView()
  {
   base.OnDestroyView();

   TimersManager.Shared.TimerTick -= TimerTick;

   Messenger.Shared.Unsubscribe<EntityUpdated>(EntityUpdated, typeof(RecipeTimer));
  }

  public override Dialog OnCreateDialog(Bundle savedInstanceState)
  {
   var view = Activity.LayoutInflater.Inflate(Resource.Layout.TimerFragment, null);

   // The dialog's view is inflated here rather than by the fragment, so view setup is run by hand
   // on it.
   OnViewCreated(view, savedInstanceState);

   return new AlertDialog.Builder(Activity)
    .SetView(view)
    .Create();
  }

  protected override void MenuItemClicked(object sender, Toolbar.MenuItemClickEventArgs e)
  {
   if (e.Item.ItemId == Resource.Id.editMenuItem)
   {
    EditClicked();
   }
  }

  public void EditClicked()
  {
   // Edits either the stored timer by id or prefills the editor with the unsaved name and time.
   // This fragment is the target, so TimerUpdated receives the result.
   if (Timer != null)
   {
    var editFragment = new EditTimerFragment(Timer);
    editFragment.SetTargetFragment(this, 0);
    editFragment.Show(FragmentManager, "edit_timer");
   }
   else
   {
    var editFragment = new EditTimerFragment(Name, Time);
    editFragment.SetTargetFragment(this, 0);
    editFragment.Show(FragmentManager, "edit_timer");
   }
  }

  public void StartResumeClicked(object sender, EventArgs e)
  {
   // Stops when TimerPermissions.Verify reports false; permission results are passed on in
   // OnRequestPermissionsResult.
   if (!TimerPermissions.Verify(this))
   {
    return;
   }

   // The first press turns the unsaved name and time into a timer, and later presses toggle
   // between pause and resume by IsRunning.
   if (Timer == null)
   {
    Timer = TimersManager.Shared.CreateTimer(Name, Time);
   }
   else if (Timer.IsRunning)
   {
    TimersManager.Shared.PauseTimer(Timer);
   }
   else
   {
    TimersManager.Shared.ResumeTimer(Timer);
   }

   UpdateButtons();
  }

  public void ResetClicked(object sender, EventArgs e)
  {
   if (Timer != null)
   {
    TimersManager.Shared.ResetTimer(Timer);
    TimeText.Text = Timer.TimeLeftString;
    UpdateButtons();
   }
  }

  public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
  {
   base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

   TimerPermissions.OnRequestPermissionsResult(Context, requestCode, permissions, grantResults);
  }

  /// <summary>
  /// Called by EditTimerFragment after Save, possibly with a newly created timer that replaces an
  /// unsaved one.
  /// </summary>
  public void TimerUpdated(RecipeTimer timer)
  {
   Timer = timer;
   NameText.Text = Timer.Name;
   TimeText.Text = Timer.TimeLeftString;
   UpdateButtons();
  }

  private void TimerTick(object sender, EventArgs e)
  {
   if (Timer != null)
   {
    TimeText.Text = Timer.TimeLeftString;
   }
  }

  protected virtual void EntityUpdated(EntityUpdated message)
  {
   // Only removals matter, and only of the shown timer. Dismissing while allowing state loss
   // avoids a failure when state has already been saved.
   if (message.Type == ChangeType.Remove)
   {
    var timer = (RecipeTimer)message.Entity;

    if (Timer != null && timer.Id == Timer.Id)
    {
     DismissAllowingStateLoss();
    }
   }
  }

  private void UpdateButtons()
  {
   // Timer must not be null here. The label is Pause while the timer runs, Resume after it has
   // started, and otherwise Start.
   if (Timer.IsRunning)
   {
    StartResumeButton.SetText(Resource.String.Pause);
   }
   else if (Timer.HasStarted)
   {
    StartResumeButton.SetText(Resource.String.Resume);
   }
   else
   {
    StartResumeButton.SetText(Resource.String.Start);
   }
  }
 }
}
