/*
 * Recycler adapter that shows each timer in the fetched collection as a row with its display name
 * and remaining time, creating row holders that share the adapter's callback.
 */
using Android.Views;
using Android.Widget;

using AndroidX.RecyclerView.Widget;

using Paprika.Android.Base;
using Paprika.Shared.Database;
using Paprika.Shared.Models;

namespace Paprika.Android.Timers
{
 public class TimersAdapter : ObservableRecyclerAdapter
 {
  public TimersAdapter(FetchedCollection<RecipeTimer> timers)
   : base(timers)
  {
  }

  public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
  {
   base.OnBindViewHolder(holder, position);

   var timersHolder = holder as TimersViewHolder;
   // Assumes every item in the collection is a RecipeTimer, matching the constructor's input.
   var timer = (RecipeTimer)collection[position];

   timersHolder.Name.Text = timer.DisplayName;
   timersHolder.Time.Text = timer.TimeLeftString;
  }

  public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
  {
   return new TimersViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.TimersRow, parent, false), Callback);
  }
 }
}
