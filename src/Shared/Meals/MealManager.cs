/*
 * Resolves meals and menu items to meal-type records and groups meals by type and by day. One
 * shared instance is built lazily; its constructor makes sure all four built-in default types
 * exist in the repository, then fetches every meal type into a FetchedCollection and calls
 * Subscribe on it. Uid lookups try that in-memory collection first and then the repository. For
 * meals, a missing or unknown type falls back to the default given by the meal's OriginalType. The
 * grouping methods key OrderedDictionary instances by MealType through EntityComparer, so types
 * match by Id and keep the order they first appear in.
 */
using System;
using System.Collections.Specialized;
using Paprika.Shared.Database;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Extensions;
using Paprika.Shared.Models;

namespace Paprika.Shared.Meals
{
	class MealManager
	{
		/// <summary>
		/// Lazy with its default mode runs the factory once, on the first read of Shared, even when
		/// several threads read it at once.
		/// </summary>
		static readonly Lazy<MealManager> _Shared = new Lazy<MealManager>(() => { return new MealManager(); });
		public static MealManager Shared
		{
			get
			{
				return _Shared.Value;
			}
		}

		private FetchedCollection<MealType> MealTypes;
		public MealManager()
		{
			// The return values are discarded; each call only fetches the default or creates and
			// saves it, so LoadMealTypes below sees all four.
			GetDefaultMealType(MealType.Default.Breakfast);
			GetDefaultMealType(MealType.Default.Lunch);
			GetDefaultMealType(MealType.Default.Dinner);
			GetDefaultMealType(MealType.Default.Snacks);

			LoadMealTypes();
		}

		private void LoadMealTypes()
		{
			var filter = new MealTypeQuery();
			var results = Repository.MealTypes.Fetch(filter);
			MealTypes = new FetchedCollection<MealType>(filter);
			MealTypes.ProcessResults(results);
			MealTypes.Subscribe();
		}

		/// <summary>
		/// Never returns null: when the TypeUid lookup fails, GetDefaultMealType fetches the
		/// matching default or creates one.
		/// </summary>
		public MealType GetType(Meal meal)
		{
			if (meal.TypeUid != null)
			{
				var mealType = this.GetType(meal.TypeUid);
				if (mealType != null)
				{
					return mealType;
				}
			}
			var defaultType = (MealType.Default)meal.OriginalType;
			return GetDefaultMealType(defaultType);
		}

		/// <summary>
		/// Unlike the Meal overload, this has no default fallback and returns null when TypeUid is
		/// null or not found.
		/// </summary>
		public MealType GetType(MenuItem item)
		{
			if (item.TypeUid != null)
			{
				return GetType(item.TypeUid);
			}
			return null;
		}
		/// <summary>
		/// The repository lookup covers uids that are not in the loaded collection.
		/// </summary>
		private MealType GetType(string typeUid)
		{
			var mealType = MealTypes.FindByUid(typeUid);
			if (mealType != null)
			{
				return mealType;
			}
			return Repository.MealTypes.FindByUid(typeUid);
		}

		/// <summary>
		/// Has a side effect: a missing default is built from the enum's extension values and
		/// saved. OrderFlag and OriginalType both take the enum's numeric value.
		/// </summary>
		public MealType GetDefaultMealType(MealType.Default defaultType)
		{
			var mealType = Repository.MealTypes.FetchDefaultMealType(defaultType);
			if (mealType != null)
			{
				return mealType;
			}

			mealType = new MealType();
			mealType.Name = defaultType.GetName();
			mealType.OriginalType = (int)defaultType;
			mealType.OrderFlag = (long)defaultType;
			// The Uid is a hash of the English name, so the same default gets the same Uid on
			// every device.
			mealType.Uid = mealType.Name.SHA256();
			mealType.Color = defaultType.GetColor();
			mealType.ExportTime = defaultType.GetExportTime();
			mealType.ExportAllDay = defaultType.GetExportAllDay();
			// Replaces the Modified status that the SyncEntity constructor set.
			mealType.Status = SyncEntityStatus.Default;
			Repository.MealTypes.Save(mealType);
			return mealType;
		}

		public long GetOriginalType(MealType type)
		{
			// A null type maps to the Snacks value.
			return type?.OriginalType ?? (long)MealType.Default.Snacks;
		}

		public MealType GetLastUsedMealType()
		{
			var mealType = Repository.MealTypes.FetchLastUsedMealType();
			return mealType ?? GetDefaultMealType(MealType.Default.Breakfast);
		}

		/// <summary>
		/// Example: meals [A dinner, B breakfast, C dinner] give {dinner: [A, C], breakfast: [B]},
		/// in first-seen order; separate instances of one type share a list because keys compare by
		/// Id.
		/// </summary>
		public OrderedDictionary SortMealsByType(System.Collections.Generic.IEnumerable<Meal> meals)
		{
			var result = new OrderedDictionary(new EntityComparer());
			foreach (var meal in meals)
			{
				var mealType = GetType(meal);
				System.Collections.Generic.List<Meal> list;
				if (!result.Contains(mealType))
				{
					list = new System.Collections.Generic.List<Meal>();
					result[mealType] = list;
				}
				else
				{
					list = (System.Collections.Generic.List<Meal>)result[mealType];
				}
				list.Add(meal);
			}
			return result;
		}

		/// <summary>
		/// Every meal must have a Date, because Date.Value throws on null. The outer keys are
		/// start-of-day DateTimes compared by value, and each day holds a type dictionary built as
		/// in SortMealsByType.
		/// </summary>
		public OrderedDictionary SortMealsByDay(System.Collections.Generic.IEnumerable<Meal> meals)
		{
			var result = new OrderedDictionary();
			foreach (var meal in meals)
			{
				var startOfDay = meal.Date.Value.StartOfDay();
				OrderedDictionary dayDict;
				if (!result.Contains(startOfDay))
				{
					dayDict = new OrderedDictionary(new EntityComparer());
					result[startOfDay] = dayDict;
				}
				else
				{
					dayDict = (OrderedDictionary)result[startOfDay];
				}
				var mealType = GetType(meal);
				System.Collections.Generic.List<Meal> list;
				if (!dayDict.Contains(mealType))
				{
					list = new System.Collections.Generic.List<Meal>();
					dayDict[mealType] = list;
				}
				else
				{
					list = (System.Collections.Generic.List<Meal>)dayDict[mealType];
				}
				list.Add(meal);
			}
			return result;
		}
	}
}
