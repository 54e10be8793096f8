/*
 * Defines queries for meals, meal types, menu items, recipe timers and menus, each pairing an
 * Evaluate filter with a Comparer ordering. All except TimerQuery reject objects whose Status is
 * "deleted". MealQuery also limits meals to a date range, and MenuItemQuery limits items to one
 * menu. Both read these limits from properties that must be set before Evaluate runs.
 */
using System.Collections.Generic;
using System;
using System.Collections;

using Paprika.Shared.Models;
using Paprika.Shared.Database.Comparers;

namespace Paprika.Shared.Database.Queries
{
    public class MealQuery : Query
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        public override bool Evaluate(object obj)
        {
            Meal item = (Meal)obj;

            if (item.Status == "deleted")
                return false;

            // The range is inclusive at both ends. With EndDate set to midnight, a meal at 18:00
            // that same day is rejected because it is later than EndDate. Date.Value throws for a
            // meal with no date.
            if (item.Date.Value < StartDate)
                return false;

            if (item.Date.Value > EndDate)
                return false;

            return true;
        }

        public override IComparer<object> Comparer
        {
            get
            {
                // Keys in order: the meal's date, the OrderFlag of its meal type looked up through
                // MealManager, then the meal's own OrderFlag.
                return new CompoundComparer(new IComparer<object>[]
                {
                    new DateTimeComparer<Meal>(o => o.Date),
                    new LongComparer<Meal>(o => Meals.MealManager.Shared.GetType(o).OrderFlag),
                    new LongComparer<Meal>(o => o.OrderFlag),
                });
            }
        }
    }

    public class MealTypeQuery : Query
    {
        public override bool Evaluate(object obj)
        {
            MealType item = (MealType)obj;

            if (item.Status == "deleted")
                return false;

            return true;
        }

        public override IComparer<object> Comparer
        {
            get
            {
                return new LongComparer<MealType>(o => o.OrderFlag);
            }
        }
    }

    public class MenuItemQuery : Query
    {
        public Menu Menu { get; set; }

        public override bool Evaluate(object obj)
        {
            MenuItem item = (MenuItem)obj;

            if (item.Status == "deleted")
                return false;

            // Menu must be set before Evaluate; only items whose MenuUid equals its Uid pass.
            if (item.MenuUid != Menu.Uid)
                return false;

            return true;
        }

        public override IComparer<object> Comparer
        {
            get
            {
                // Unlike MealQuery, an item whose type lookup returns null sorts with type order
                // 0.
                return new CompoundComparer(new IComparer<object>[]
                {
                    new LongComparer<MenuItem>(o => Meals.MealManager.Shared.GetType(o)?.OrderFlag ?? 0),
                    new LongComparer<MenuItem>(o => o.OrderFlag),
                });
            }
        }
    }

    public class TimerQuery : Query
    {
        /// <summary>
        /// Accepts every timer; the cast still throws for an object of any other type.
        /// </summary>
        public override bool Evaluate(object obj)
        {
            RecipeTimer timer = (RecipeTimer)obj;

            return true;
        }

        public override IComparer<object> Comparer
        {
            get
            {
                return new StringComparer<RecipeTimer>(o => o.DisplayName);
            }
        }
    }

    public class MenuQuery : Query
    {
        public override bool Evaluate(object obj)
        {
            Menu item = (Menu)obj;

            if (item.Status == "deleted")
                return false;

            return true;
        }

        public override IComparer<object> Comparer
        {
            get
            {
                return new LongComparer<Menu>(o => o.OrderFlag);
            }
        }
    }
}
