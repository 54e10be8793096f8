/*
 * Upgrades a version-1 database to version 2 by adding a sync_hash TEXT column to twelve synced
 * tables; recipes already received sync_hash in MigrationV1. Existing rows get NULL in each new
 * column.
 */
using Paprika.Shared.Utils;

namespace Paprika.Shared.Database.Migrations
{
    internal class MigrationV2
    {
        public static void Up(DatabaseManager manager)
        {
            Log.Debug("Migrating database to v2...");
            
            // Add new sync_hash columns
            manager.ExecuteNonQuery("ALTER TABLE recipe_photos ADD COLUMN sync_hash TEXT");
            manager.ExecuteNonQuery("ALTER TABLE recipe_categories ADD COLUMN sync_hash TEXT");
            manager.ExecuteNonQuery("ALTER TABLE grocery_lists ADD COLUMN sync_hash TEXT");
            manager.ExecuteNonQuery("ALTER TABLE grocery_aisles ADD COLUMN sync_hash TEXT");
            manager.ExecuteNonQuery("ALTER TABLE grocery_ingredients ADD COLUMN sync_hash TEXT");
            manager.ExecuteNonQuery("ALTER TABLE grocery_items ADD COLUMN sync_hash TEXT");
            manager.ExecuteNonQuery("ALTER TABLE pantry_items ADD COLUMN sync_hash TEXT");
            manager.ExecuteNonQuery("ALTER TABLE meal_types ADD COLUMN sync_hash TEXT");
            manager.ExecuteNonQuery("ALTER TABLE meals ADD COLUMN sync_hash TEXT");
            manager.ExecuteNonQuery("ALTER TABLE menus ADD COLUMN sync_hash TEXT");
            manager.ExecuteNonQuery("ALTER TABLE menu_items ADD COLUMN sync_hash TEXT");
            manager.ExecuteNonQuery("ALTER TABLE bookmarks ADD COLUMN sync_hash TEXT");

            // The version bump comes last. ADD COLUMN fails on a column that already exists, so
            // these steps can run only once, on a database still at version 1.
            manager.ExecuteNonQuery("UPDATE version SET current = 2");
        }
    }
}
