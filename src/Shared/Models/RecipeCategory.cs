/*
 * RecipeCategory is a SyncEntity that nests through ParentUid and counts its children lazily. It
 * has a flat sync dictionary and static helpers that title a filter, a category or a list of
 * categories. Both delete paths first detach the subcategories the repository returns for this
 * parent, then mark or remove the category depending on IsSynced.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Extensions;
using Paprika.Shared.Utils;

namespace Paprika.Shared.Models
{
	public class RecipeCategory : SyncEntity, OrderableEntity
	{

		public string Name { get; set; }
		public long OrderFlag { get; set; }
		public string ParentUid { get; set; }
		public long Level { get; set; }
		/// <summary>
		/// Null means the count is not loaded yet; once read from the repository it is cached and
		/// refreshed only through the setter.
		/// </summary>
		long? _childCount;
		public long ChildCount
		{
			get
			{
				if (_childCount == null)
				{
					_childCount = Repository.RecipeCategories.FetchChildCount(this);
				}
				return _childCount.Value;
			}
			set
			{
				_childCount = value;
			}
		}

		public string DisplayName
		{
			get
			{
				return Name ?? "";
			}
		}

		public override OrderedDictionary ToDictionary()
		{
			return new OrderedDictionary
			{
				{ "uid", Uid },
				{ "deleted", Status == SyncEntityStatus.Deleted },
				{ "order_flag", OrderFlag },
				{ "name", Name },
				{ "parent_uid", ParentUid }
			};
		}

		public override void DeleteEntity()
		{
			if (IsSynced)
			{
				ReparentSubcategories();
				Repository.RecipeCategories.MarkDeleted(this);
			}
			else
			{
				DeleteEntityFromSync();
			}
		}

		public override void DeleteEntityFromSync()
		{
			ReparentSubcategories();
			Repository.RecipeCategories.Delete(this);
		}

		/// <summary>
		/// Each subcategory becomes top-level, with ParentUid set to null. It is saved and an
		/// Update message with queueSync true is sent, so the change is synced.
		/// </summary>
		private void ReparentSubcategories()
		{
			var filter = new CategoryQuery();
			filter.Parent = this;
			var subcategories = Repository.RecipeCategories.Fetch(filter);
			foreach (RecipeCategory category in subcategories)
			{
				category.ParentUid = null;
				Repository.RecipeCategories.Save(category, true);
				Messenger.Shared.Send(new Messages.EntityUpdated(category, Messages.ChangeType.Update, true), typeof(RecipeCategory));
			}
		}

		/// <summary>
		/// Checks in order for a CategoryFilter, a RecipeCategory, and exactly a
		/// List&lt;RecipeCategory&gt;; any other object, null included, returns null.
		/// </summary>
		static public string GetTitle(object category)
		{
			{
				if (category is CategoryFilter filter)
				{
					return filter.GetTitle();
				}
			}
			{
				var item = category as RecipeCategory;
				if (item != null)
				{
					return item.DisplayName;
				}
			}
			{
				var list = category as List<RecipeCategory>;
				if (list != null)
				{
					return SortedNames(list);
				}
			}
			return null;
		}

		static public string SortedNames(IEnumerable<RecipeCategory> categories)
		{
			// Deleted and blank-named categories are dropped. If none remain, the result is the
			// Uncategorized text. Example: ["tea", "Bread", deleted "Cake"] gives "Bread, tea",
			// sorted case-insensitively in the current culture.
			var objects = categories.Where(o => o.Status != SyncEntityStatus.Deleted && !o.DisplayName.IsBlank()).ToList();
			if (objects.Count == 0)
			{
				return Localized.Uncategorized;
			}
			else
			{
				var names = objects.Select(o => o.DisplayName).ToList();
				names.Sort(StringComparer.CurrentCultureIgnoreCase);
				return string.Join(", ", names);
			}
		}
	}
}
