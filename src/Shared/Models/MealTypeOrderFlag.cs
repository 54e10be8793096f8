/*
 * Declares order flags in two numbered blocks, adds InTrash to the partial MealType, and maps a
 * stored default name back to its MealType.Default value.
 */
using Paprika.Shared.Database;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Extensions;
using Paprika.Shared.Utils;
using System;
using System.Collections.Specialized;

namespace Paprika.Shared.Models
{
	public enum MealTypeOrderFlag
	{
		/// <summary>
		/// Each unassigned member is one more than the one before it, so the named flags run
		/// 1000000 to 1000003 and the others run 2000000 to 2000003.
		/// </summary>
		NamedBreakfast = 1000000,
		NamedLunch,
		NamedDinner,
		NamedSnacks,
		Breakfast = 2000000,
		Lunch,
		Dinner,
		Snacks
	}

	public partial class MealType : SyncEntity, OrderableEntity
	{
		public bool InTrash { get; set; }
	}

	public static partial class MealTypeDefaultExtensions
	{
		/// <summary>
		/// Matches on the stored English name; unknown names return null.
		/// </summary>
		public static MealType.Default? GetDefaultType(this string name)
		{
			// Checks GetName of each value in declaration order, and the first exact,
			// case-sensitive match is returned.
			var values = (MealType.Default[])Enum.GetValues(typeof(MealType.Default));
			for (int i = 0; i < values.Length; i++)
			{
				var value = values[i];
				if (value.GetName() == name)
				{
					return value;
				}
			}
			return null;
		}
	}
}
