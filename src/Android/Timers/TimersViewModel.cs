/*
 * View model that loads the timers matching Query from the repository into a fetched collection
 * and publishes it as Collection; a change to Query takes effect on the next load.
 */
using Paprika.Android.Base;
using Paprika.Shared.Database;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Models;

namespace Paprika.Android.Timers
{
 public class TimersViewModel : FetchedViewModel<RecipeTimer>
 {
  public TimerQuery Query { get; set; } = new TimerQuery();

  protected override void PerformLoad()
  {
   var results = Repository.Timers.FetchTimers(Query);

   var fetched = new FetchedCollection<RecipeTimer>(Query);
   fetched.ProcessResults(results);

   Collection = fetched;
  }
 }
}
