/*
 * Reads and writes recipe categories, which form a tree: each category's parent_uid points at
 * another category's uid. Plain lookups go through the base Select with Populate. The child-count
 * and tree queries instead pass PopulateWithChildCount or PopulateWithLevel to read an extra
 * computed column. FetchDescendantUids and FetchChildCount call DatabaseManager.Shared directly
 * for single-column and scalar results. Every query except FindCategoriesById skips deleted rows,
 * and Save writes the same columns that Populate reads.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Models;

namespace Paprika.Shared.Database.Repositories
{
    public class RecipeCategoryRepository : BaseRepository<RecipeCategory>
    {
        public RecipeCategoryRepository() : base("recipe_categories")
        {
        }

        public IEnumerable<RecipeCategory> Fetch(CategoryQuery query)
        {
            var parameters = new Dictionary<string, object> { { "status", "deleted" } };

            // With no parent in the query, only top-level categories (null parent_uid) are listed;
            // otherwise the query lists the parent's direct children.
            var whereClause = "category.parent_uid IS NULL";
            var orderClause = "category.name COLLATE NOCASE ASC, category.order_flag ASC";
            if (query.Parent != null)
            {
                whereClause = "category.parent_uid = @parent_uid";
                parameters["parent_uid"] = query.Parent.Uid;
            }

            if (query.SortOrder == CategorySortOrder.OrderFlag)
            {
                orderClause = "category.order_flag ASC, category.name COLLATE NOCASE ASC";
            }
            
            // The deleted filter for children sits in the ON clause rather than WHERE, so a
            // category whose children are all deleted still appears, joined to a null row.
            // COUNT(child.uid) ignores that null, giving child_count 0. Both status checks share
            // the one @status parameter.
            var sql = $@"SELECT category.id, category.uid, category.status, category.name, 
                                category.order_flag, category.parent_uid, category.is_synced,
                                category.sync_hash, COUNT(child.uid) as child_count
                        FROM recipe_categories AS category
                        LEFT JOIN recipe_categories AS child
                        ON category.uid = child.parent_uid AND child.status != @status
                        WHERE {whereClause} AND category.status != @status
                        GROUP BY category.uid
                        ORDER BY {orderClause}";
            return Select( sql, parameters, PopulateWithChildCount);
        }

        public IEnumerable<RecipeCategory> FetchAllCategories()
        {
            var sql = "SELECT * FROM recipe_categories WHERE status != @status";
            var parameters = new Dictionary<string, object> {{"status", "deleted"}};
            return Select(sql, parameters);
        }

        /// <summary>
        /// The excluded category is filtered in both the root step and the recursive step. Because
        /// descendants are reached only through their parent, its whole subtree drops out too:
        /// excluding a root "Desserts" also drops "Cakes" below it.
        /// </summary>
        public IEnumerable<RecipeCategory> FetchCategoryTree(bool alphabetize, RecipeCategory excludeCategory = null)
        {
            var parameters    = new Dictionary<string, object>();
            var excludeSql    = "";
            var excludeSqlAlt = "";

            if (excludeCategory != null)
            {
                parameters["uid"] = excludeCategory.Uid;
                excludeSql        = "AND uid != @uid";
                excludeSqlAlt     = "AND c.uid != @uid";
            }

            // This is spliced into the recursive step as c.name COLLATE NOCASE or c.order_flag,
            // chosen from two fixed literals.
            var orderString = alphabetize ? "name COLLATE NOCASE" : "order_flag";

            // Ordering the recursive step by depth descending makes the recursion take the deepest
            // pending rows first. The output is therefore depth-first: each category is followed
            // by its subtree, siblings are sorted by orderString, and level starts at 0 for roots.
            var sql = $@"WITH RECURSIVE
                           subcategories(id, uid, status, name, order_flag, parent_uid, is_synced, sync_hash, level) AS (
                             SELECT id, uid, status, name, order_flag, parent_uid, is_synced, sync_hash, 0
                               FROM recipe_categories
                               WHERE parent_uid IS NULL AND status != 'deleted' {excludeSql}
                             UNION ALL
                             SELECT c.id, c.uid, c.status, c.name, c.order_flag, c.parent_uid, c.is_synced, c.sync_hash, s.level+1
                               FROM recipe_categories AS c, subcategories AS s
                               WHERE c.parent_uid = s.uid AND c.status != 'deleted' {excludeSqlAlt}
                               ORDER BY s.level + 1 DESC, c.{orderString} ASC
                           )
                         SELECT id, uid, status, name, order_flag, parent_uid, is_synced, sync_hash, level FROM subcategories;";

            return Select( sql, parameters, PopulateWithLevel);
        }

        public List<string> FetchDescendantUids(List<RecipeCategory> categories)
        {
            var parameters = new Dictionary<string, object>();
            var placeholders = new List<string>();
            // Each category gets its own numbered parameter, so two categories produce "IN
            // (@uid0,@uid1)", with each placeholder bound to a Uid.
            for (var i = 0; i < categories.Count; i++)
            {
                parameters["uid" + i] = categories[i].Uid;
                placeholders.Add("@uid" + i);
            }
            var uids = string.Join(",", placeholders);
            // The given categories come back themselves at level 0, followed by their non-deleted
            // descendants. A deleted category stops the walk, which hides its subtree even where
            // the children are live.
            var sql = $@"WITH RECURSIVE
                          subcategories(uid, level) AS (
                            SELECT uid, 0 FROM recipe_categories WHERE uid IN ({uids}) AND status != 'deleted'
                            UNION ALL
                            SELECT c.uid, s.level + 1
                            FROM recipe_categories AS c, subcategories AS s
                            WHERE c.parent_uid = s.uid AND c.status != 'deleted'
                          )
                        SELECT uid FROM subcategories";

            // Only the uid column is read, so this skips Select and Populate. ToList enumerates
            // the results before returning.
            return DatabaseManager.Shared.ExecuteReader<string>(sql, parameters, reader => reader.Get<string>("uid")).ToList();
        }

        public long FetchChildCount(RecipeCategory category)
        {
            // Counts only direct, non-deleted children, not grandchildren. ExecuteScalar returns
            // an object, which is unboxed to long.
            var sql = "SELECT COUNT(uid) FROM recipe_categories WHERE status != @status AND parent_uid == @parent_uid";
            var parameters = new Dictionary<string, object>()
            {
                {"status", "deleted"},
                {"parent_uid", category.Uid }
            };
            return (long) DatabaseManager.Shared.ExecuteScalar(sql, parameters);
        }

        public RecipeCategory FindByName(string name)
        {
            const string sql = "SELECT * FROM recipe_categories WHERE status != @status AND name == @name";
            var parameters = new Dictionary<string, object>()
            {
                {"status", "deleted"},
                {"name", name}
            };
            // There is no ORDER BY, so if several live categories share the name, the first row
            // returned wins. If none match, FirstOrDefault yields null.
            return Select(sql, parameters).FirstOrDefault();
        }

        public IEnumerable<RecipeCategory> FetchCategoriesForRecipe(Recipe recipe)
        {
            // Categories are linked to recipes through recipes_to_categories. The WHERE on
            // recipe_uid keeps only categories joined to this recipe.
            const string sql = @"SELECT * FROM recipe_categories
                        LEFT JOIN recipes_to_categories
                        ON recipe_categories.uid == recipes_to_categories.category_uid
                        WHERE recipes_to_categories.recipe_uid == @recipe_uid AND recipe_categories.status != @status
                        ORDER BY recipe_categories.name COLLATE NOCASE ASC";
            var parameters = new Dictionary<string, object>()
            {
                {"recipe_uid", recipe.Uid },
                {"status", "deleted"}
            };
            return Select(sql, parameters);
        }

        public IEnumerable<RecipeCategory> FindCategoriesById(long[] ids)
        {
            // The ids are longs, so they are joined straight into the SQL text: [3, 7] gives "IN
            // (3,7)". This query has no status filter, so deleted categories come back too.
            var idString = string.Join(",", ids);
            var sql = $@"SELECT * FROM recipe_categories WHERE id IN ({idString})";
            return Select(sql);
        }
        
        protected override void Populate(RecipeCategory category, DataReader reader)
        {
            category.Id          = reader.Get<long>("id");
            category.Uid         = reader.Get<string>("uid");
            category.Status      = reader.Get<string>("status");
            category.Name        = reader.Get<string>("name", "");
            category.OrderFlag   = reader.Get<long>("order_flag");
            category.ParentUid   = reader.Get<string>("parent_uid");
            category.IsSynced    = reader.Get<bool>("is_synced");
            category.SyncHash    = reader.Get<string>("sync_hash");
        }
        
        /// <summary>
        /// FetchCategoryTree is the only query here whose rows carry a level column, and the only
        /// caller of this.
        /// </summary>
        protected void PopulateWithLevel(RecipeCategory category, DataReader reader)
        {
            Populate(category, reader);
            category.Level = reader.Get<long>("level");
        }

        /// <summary>
        /// child_count comes from the grouped query in Fetch, which is the only caller of this.
        /// </summary>
        protected void PopulateWithChildCount(RecipeCategory category, DataReader reader)
        {
            Populate(category, reader);

            category.ChildCount   = reader.Get<long>("child_count");
        }
        
        public override void Save(RecipeCategory category)
        {
            // Every column Populate reads except id is written, under the same names.
            var values = new OrderedDictionary
            {
                { "uid", category.Uid },
                { "status", category.Status },
                { "name", category.Name },
                { "order_flag", category.OrderFlag },
                { "parent_uid", category.ParentUid },
                { "is_synced", category.IsSynced },
                { "sync_hash", category.SyncHash }
            };
            
            InsertOrUpdate(category, values);
        }
    }
}
