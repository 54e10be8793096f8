/*
 * Stores planned meals and finds them by date range, recipe or meal type, leaving out rows whose
 * status is "deleted" in every read except NextOrderFlag and GetLastPreparedDate. FetchMeals joins
 * meal_types so that meals on the same day sort by their type's position, then by their own
 * order_flag. Populate and Save map the same columns, and the base repository runs the SQL.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Extensions;
using Paprika.Shared.Models;

namespace Paprika.Shared.Database.Repositories
{
    public class MealRepository : BaseRepository<Meal>
    {
        public MealRepository() : base("meals")
        {

        }

        /// <summary>
        /// Both date bounds are inclusive. The LEFT JOIN keeps meals whose type_uid matches no meal
        /// type; within a day they sort before typed meals, because their joined order_flag is
        /// NULL.
        /// </summary>
        public IEnumerable<Meal> FetchMeals(MealQuery query)
        {
            var sql = "SELECT meals.* FROM meals LEFT JOIN meal_types ON meals.type_uid == meal_types.uid";

            var conditions = new List<string>();
            var parameters = new Dictionary<string, dynamic>();

            conditions.Add("meals.status != @status");
            parameters["status"] = "deleted";

            conditions.Add("meals.date >= @start_date");
            parameters["start_date"] = query.StartDate;

            conditions.Add("meals.date <= @end_date");
            parameters["end_date"] = query.EndDate;

            sql += " WHERE " + string.Join(" AND ", conditions);
            sql += " ORDER BY meals.date ASC, meal_types.order_flag ASC, meals.order_flag ASC";

            return Select(sql, parameters);
        }

        /// <summary>
        /// Returns the recipe's live meals, oldest date first.
        /// </summary>
        public IEnumerable<Meal> FetchMealsForRecipe(string recipeUid)
        {
            var sql = "SELECT * FROM meals";

            var conditions = new List<string>();
            var parameters = new Dictionary<string, dynamic>();

            conditions.Add("status != @status");
            parameters["status"] = "deleted";

            conditions.Add("recipe_uid = @recipe_uid");
            parameters["recipe_uid"] = recipeUid;

            sql += " WHERE " + string.Join(" AND ", conditions);
            sql += " ORDER BY date ASC";

            return Select(sql, parameters);
        }

        /// <summary>
        /// Finds live meals that point at the given meal type by its uid.
        /// </summary>
        public IEnumerable<Meal> FetchByMealType(MealType mealType)
        {
            var sql = "SELECT * FROM meals where type_uid = @type_uid AND status != @status";

            var parameters = new Dictionary<string, dynamic>();
            parameters["status"] = "deleted";
            parameters["type_uid"] = mealType.Uid;

            return Select(sql, parameters);
        }

        /// <summary>
        /// The maximum is taken across every meal on that day, of any type and any status. An empty
        /// day gives NULL and so 0; a day whose highest flag is 2 gives 3.
        /// </summary>
        public long NextOrderFlag(DateTime date)
        {
            var sql = "SELECT MAX(order_flag) FROM meals WHERE date >= @start_date AND date <= @end_date";

            var parameters = new Dictionary<string, dynamic>();
            parameters["start_date"] = date.StartOfDay();
            parameters["end_date"] = date.EndOfDay();

            var orderFlag = FetchScalar<long?>(sql, parameters);
            if (orderFlag.HasValue)
            {
                return orderFlag.Value + 1;
            }

            return 0;
        }

        /// <summary>
        /// Only meals up to the end of today count, so meals planned for later dates are ignored.
        /// Status is not checked. DESC with LIMIT 1 keeps the latest one, and a recipe with no such
        /// meal gives null.
        /// </summary>
        public DateTime? GetLastPreparedDate(Recipe recipe)
        {
            var sql = "SELECT * FROM meals WHERE recipe_uid = @recipe_uid AND date <= @date ORDER BY date DESC LIMIT 1";

            var parameters = new Dictionary<string, dynamic>();
            parameters["recipe_uid"] = recipe.Uid;
            parameters["date"] = DateTime.Today.EndOfDay();

            var meal = Select(sql, parameters).FirstOrDefault();
            return meal?.Date;
        }

        /// <summary>
        /// Date is read as nullable, matching the nullable value Save writes.
        /// </summary>
        protected override void Populate(Meal meal, DataReader reader)
        {
            meal.Id = reader.Get<long>("id");
            meal.Uid = reader.Get<string>("uid");
            meal.Status = reader.Get<string>("status");
            meal.Name = reader.Get<string>("name", "");
            meal.OrderFlag = reader.Get<long>("order_flag");
            meal.OriginalType = reader.Get<long>("original_type");
            meal.RecipeUid = reader.Get<string>("recipe_uid");
            meal.TypeUid = reader.Get<string>("type_uid");
            meal.Date = reader.Get<DateTime?>("date");
            meal.IsSynced = reader.Get<bool>("is_synced");
            meal.SyncHash = reader.Get<string>("sync_hash");
        }

        public override void Save(Meal meal)
        {
            OrderedDictionary values = new OrderedDictionary
            {
                { "uid", meal.Uid },
                { "status", meal.Status },
                { "name", meal.Name },
                { "order_flag", meal.OrderFlag },
                { "original_type", meal.OriginalType },
                { "recipe_uid", meal.RecipeUid },
                { "type_uid", meal.TypeUid },
                { "date", meal.Date },
                { "is_synced", meal.IsSynced },
                { "sync_hash", meal.SyncHash },
            };

            InsertOrUpdate(meal, values);
        }
    }
}
