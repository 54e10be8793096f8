/*
 * Stores recipe timers, lists them by name and clears out those that have finished. Unlike the
 * other repositories, timers have no status or sync columns, so rows are truly deleted and not
 * soft-deleted.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Models;

namespace Paprika.Shared.Database.Repositories
{
    public class TimerRepository : BaseRepository<RecipeTimer>
    {
        public TimerRepository() : base("recipe_timers")
        {

        }

        /// <summary>
        /// The query argument is not used. COLLATE NOCASE sorts names without regard to case, and
        /// every stored timer is returned.
        /// </summary>
        public IEnumerable<RecipeTimer> FetchTimers(TimerQuery query)
        {
            var sql = "SELECT * FROM recipe_timers ORDER BY name COLLATE NOCASE ASC";
            return Select(sql);
        }

        /// <summary>
        /// Removes timers whose completion time is now or earlier. A NULL completion_date fails the
        /// comparison, so those rows are kept.
        /// </summary>
        public void DeleteExpiredTimers()
        {
            var sql = "DELETE FROM recipe_timers WHERE completion_date <= @completion_date";

            var parameters = new Dictionary<string, dynamic>();
            parameters.Add("completion_date", DateTime.Now);

            DatabaseManager.Shared.ExecuteNonQuery(sql, parameters);
        }

        protected override void Populate(RecipeTimer timer, DataReader reader)
        {
            timer.Id = reader.Get<long>("id");
            timer.Name = reader.Get<string>("name");
            timer.TotalTime = reader.Get<double>("total_time");
            timer.CurrentTime = reader.Get<double?>("current_time");
            timer.CompletionDate = reader.Get<DateTime?>("completion_date");
            timer.RecipeUid = reader.Get<string>("recipe_uid");
        }

        /// <summary>
        /// Only the five timer columns are written; the id is left to InsertOrUpdate along with the
        /// timer itself.
        /// </summary>
        public override void Save(RecipeTimer timer)
        {
            OrderedDictionary values = new OrderedDictionary
            {
                { "name", timer.Name },
                { "total_time", timer.TotalTime },
                { "current_time", timer.CurrentTime },
                { "completion_date", timer.CompletionDate },
                { "recipe_uid", timer.RecipeUid },
            };

            InsertOrUpdate(timer, values);
        }
    }
}
