/*
 * Row holder for the timer list that keeps the name and time text views, looked up once when the
 * row is created, for the adapter to fill.
 */
using Android.Views;
using Android.Widget;
using Paprika.Android.Base;

namespace Paprika.Android.Timers
{
 public class TimersViewHolder : RecyclerViewHolder
 {
  public TextView Name { get; private set; }
  public TextView Time { get; private set; }

  public TimersViewHolder(View view, Callback callback)
   : base(view, callback)
  {
   Name = view.FindViewById<TextView>(Resource.Id.nameText);
   Time = view.FindViewById<TextView>(Resource.Id.timeText);
  }
 }
}
