/*
 * Builds the version-1 SQLite schema: one table per synced entity type, each with an integer row
 * id plus a text uid, an FTS5 index over recipe text kept current by triggers, several key/value
 * and bookkeeping tables, and a version table seeded with 1. Rows point at each other through uid
 * text columns such as recipe_uid, aisle_uid or list_uid, not integer ids, and no foreign-key
 * constraints are declared, so the database itself never checks those links. MigrationV2 later
 * alters tables created here.
 */
using Paprika.Shared.Utils;

namespace Paprika.Shared.Database.Migrations
{
    /// <summary>
    /// Has no fields; its one static method does all the work.
    /// </summary>
    internal class MigrationV1
    {
        /// <summary>
        /// Issues every statement in sequence through the manager, then records version 1. Order
        /// matters: recipes and recipes_search must both exist before the triggers that connect
        /// them, and the version row is inserted last, after everything else has been issued.
        /// Because CREATE TABLE is used without IF NOT EXISTS, running this against a database that
        /// already has any of these tables fails at that statement. BOOLEAN, DATETIME and DOUBLE
        /// are not native SQLite types; SQLite gives them NUMERIC or REAL affinity, so booleans are
        /// stored as integers and dates in whatever form the writer supplies.
        /// </summary>
        public static void Up(DatabaseManager manager)
        {
            // A few tables differ from the uid-plus-is_synced pattern. recipes_to_categories is a
            // pure link table whose composite primary key stops the same recipe and category from
            // being linked twice. sync_status and settings are keyed by name, so each name holds
            // one row. purchases is keyed by product_id. browser_searches and recipe_timers have
            // neither uid nor is_synced. recipes itself is the only table created with sync_hash
            // here; the rest receive that column in MigrationV2.
            Log.Debug("Creating tables...");
            
            // Create recipes
            manager.ExecuteNonQuery(@"CREATE TABLE recipes (
                                        id INTEGER PRIMARY KEY,
                                        uid TEXT,
                                        status TEXT,
                                        name TEXT,
                                        ingredients TEXT,
                                        directions TEXT,
                                        description TEXT,
                                        notes TEXT,
                                        nutritional_info TEXT,
                                        servings TEXT,
                                        difficulty TEXT,
                                        prep_time TEXT,
                                        cook_time TEXT,
                                        total_time TEXT,
                                        rating INTEGER,
                                        in_trash BOOLEAN,
                                        is_pinned BOOLEAN,
                                        is_synced BOOLEAN,
                                        on_favorites BOOLEAN,
                                        source TEXT,
                                        source_url TEXT,
                                        image_url TEXT,
                                        photo TEXT,
                                        photo_hash TEXT,
                                        photo_large TEXT,
                                        photo_is_downloaded BOOLEAN,
                                        photo_is_uploaded BOOLEAN,
                                        scale TEXT,
                                        selected_ingredients TEXT,
                                        selected_direction TEXT,
                                        sync_hash TEXT,
                                        created DATETIME)");
            
            // Create recipe search
            manager.ExecuteNonQuery(@"CREATE VIRTUAL TABLE recipes_search USING fts5 (
                                        name,
                                        ingredients,
                                        directions,
                                        notes,
                                        description,
                                        source,
                                        source_url,
                                        content='recipes',
                                        content_rowid='id',
                                        tokenize='unicode61')");
            // recipes_search is an external-content FTS5 table: it reads column text from recipes
            // by id through content_rowid, but it does not update its own index when recipes
            // changes. This trigger adds the index entry for each new recipe, using new.id as the
            // rowid so search hits map back to recipes.id. The column list must name the same
            // seven columns as the virtual table above. The unicode61 tokenizer there splits text
            // on Unicode word boundaries and matches without regard to case.
            manager.ExecuteNonQuery(@"CREATE TRIGGER recipes_after_insert AFTER INSERT ON recipes BEGIN
                                        INSERT INTO recipes_search (rowid, name, ingredients, directions, notes, description, source, source_url)
                                        VALUES (new.id, new.name, new.ingredients, new.directions, new.notes, new.description, new.source, new.source_url);
                                      END;");
            // Removal from an external-content index uses FTS5's special delete command: an insert
            // whose first column is named after the table itself, with the value 'delete'. The old
            // row's values must be passed, because FTS5 re-tokenizes them to find which index
            // entries to remove; if they differ from what was indexed on insert, the index falls
            // out of step with recipes. The trigger runs AFTER DELETE, so old.* still carries
            // those values even though the recipes row is already gone.
            manager.ExecuteNonQuery(@"CREATE TRIGGER recipes_after_delete AFTER DELETE ON recipes BEGIN
                                        INSERT INTO recipes_search (recipes_search, rowid, name, ingredients, directions, notes, description, source, source_url)
                                        VALUES ('delete', old.id, old.name, old.ingredients, old.directions, old.notes, old.description, old.source, old.source_url);
                                      END;");
            // An update is handled as a delete of the old values followed by an insert of the new
            // ones. Deleting first means the removal works from the old text alone, leaving
            // exactly the new text indexed under the row's id. It fires on any UPDATE of recipes,
            // including changes to unindexed columns such as rating or is_pinned; the index entry
            // is then rebuilt with unchanged text. If the id itself changes, old.id and new.id
            // differ and the entry moves to the new rowid.
            manager.ExecuteNonQuery(@"CREATE TRIGGER recipes_after_update AFTER UPDATE ON recipes BEGIN
                                        INSERT INTO recipes_search (recipes_search, rowid, name, ingredients, directions, notes, description, source, source_url)
                                        VALUES ('delete', old.id, old.name, old.ingredients, old.directions, old.notes, old.description, old.source, old.source_url);
                                        INSERT INTO recipes_search (rowid, name, ingredients, directions, notes, description, source, source_url)
                                        VALUES (new.id, new.name, new.ingredients, new.directions, new.notes, new.description, new.source, new.source_url);
                                      END;");
            
            
            // Create recipe photos
            manager.ExecuteNonQuery(@"CREATE TABLE recipe_photos (
                                        id INTEGER PRIMARY KEY,
                                        uid TEXT,
                                        status TEXT,
                                        name TEXT,
                                        order_flag INTEGER,
                                        filename TEXT,
                                        photo_hash TEXT,
                                        recipe_uid TEXT,
                                        download_error_message TEXT,
                                        is_downloaded BOOLEAN,
                                        is_download_errored BOOLEAN,
                                        is_uploaded BOOLEAN,
                                        is_pending_deletion BOOLEAN,
                                        is_synced BOOLEAN)");
            
            // Create recipe categories
            manager.ExecuteNonQuery(@"CREATE TABLE recipe_categories (
                                        id INTEGER PRIMARY KEY,
                                        uid TEXT,
                                        status TEXT,
                                        name TEXT,
                                        order_flag INTEGER,
                                        parent_uid TEXT,
                                        is_synced BOOLEAN)");
            
            // Create recipes to categories
            manager.ExecuteNonQuery(@"CREATE TABLE recipes_to_categories (
                                        recipe_uid TEXT,
                                        category_uid TEXT,
                                        PRIMARY KEY (recipe_uid, category_uid))");
            
            // Create grocery lists
            manager.ExecuteNonQuery(@"CREATE TABLE grocery_lists (
                                        id INTEGER PRIMARY KEY,
                                        uid TEXT,
                                        status TEXT,
                                        name TEXT,
                                        reminders_list TEXT,
                                        order_flag INTEGER,
                                        is_default BOOLEAN,
                                        is_synced BOOLEAN)");
            
            // Create grocery aisles
            manager.ExecuteNonQuery(@"CREATE TABLE grocery_aisles (
                                        id INTEGER PRIMARY KEY,
                                        uid TEXT,
                                        status TEXT,
                                        name TEXT,
                                        order_flag INTEGER,
                                        is_synced BOOLEAN)");
            
            // Create grocery ingredients
            manager.ExecuteNonQuery(@"CREATE TABLE grocery_ingredients (
                                        id INTEGER PRIMARY KEY,
                                        uid TEXT,
                                        status TEXT,
                                        name TEXT,
                                        aisle_uid TEXT,
                                        is_synced BOOLEAN)");
            
            // Create grocery items
            manager.ExecuteNonQuery(@"CREATE TABLE grocery_items (
                                        id INTEGER PRIMARY KEY,
                                        uid TEXT,
                                        status TEXT,
                                        name TEXT,
                                        quantity TEXT,
                                        ingredient TEXT,
                                        instruction TEXT,
                                        recipe_name TEXT,
                                        aisle_name TEXT,
                                        aisle_uid TEXT,
                                        list_uid TEXT,
                                        order_flag INTEGER,
                                        purchased BOOLEAN,
                                        separate BOOLEAN,
                                        is_synced BOOLEAN)");
            
            // Create pantry items
            manager.ExecuteNonQuery(@"CREATE TABLE pantry_items (
                                        id INTEGER PRIMARY KEY,
                                        uid TEXT,
                                        status TEXT,
                                        quantity TEXT,
                                        ingredient TEXT,
                                        aisle_name TEXT,
                                        aisle_uid TEXT,
                                        purchase_date DATETIME,
                                        expiration_date DATETIME,
                                        has_expiration BOOLEAN,
                                        in_stock BOOLEAN,
                                        is_synced BOOLEAN)");
            
            // Create meal types
            manager.ExecuteNonQuery(@"CREATE TABLE meal_types (
                                        id INTEGER PRIMARY KEY,
                                        uid TEXT,
                                        status TEXT,
                                        name TEXT,
                                        order_flag INTEGER,
                                        original_type INTEGER,
                                        export_time INTEGER,
                                        color TEXT,
                                        last_used DATETIME,
                                        export_all_day BOOLEAN,
                                        is_synced BOOLEAN)");
            
            // Create meals
            manager.ExecuteNonQuery(@"CREATE TABLE meals (
                                        id INTEGER PRIMARY KEY,
                                        uid TEXT,
                                        status TEXT,
                                        name TEXT,
                                        order_flag INTEGER,
                                        original_type INTEGER,
                                        recipe_uid TEXT,
                                        type_uid TEXT,
                                        date DATETIME,
                                        is_synced BOOLEAN)");
            
            // Create menus
            manager.ExecuteNonQuery(@"CREATE TABLE menus (
                                        id INTEGER PRIMARY KEY,
                                        uid TEXT,
                                        status TEXT,
                                        name TEXT,
                                        notes TEXT,
                                        order_flag INTEGER,
                                        days INTEGER,
                                        is_synced BOOLEAN)");
            
            // Create menu items
            manager.ExecuteNonQuery(@"CREATE TABLE menu_items (
                                        id INTEGER PRIMARY KEY,
                                        uid TEXT,
                                        status TEXT,
                                        name TEXT,
                                        order_flag INTEGER,
                                        day INTEGER,
                                        menu_uid TEXT,
                                        type_uid TEXT,
                                        recipe_uid TEXT,
                                        is_synced BOOLEAN)");
            
            // Create bookmarks
            manager.ExecuteNonQuery(@"CREATE TABLE bookmarks (
                                        id INTEGER PRIMARY KEY,
                                        uid TEXT,
                                        status TEXT,
                                        title TEXT,
                                        url TEXT,
                                        order_flag INTEGER,
                                        is_synced BOOLEAN)");
            
            // Create browser searches
            manager.ExecuteNonQuery(@"CREATE TABLE browser_searches (
                                        id INTEGER PRIMARY KEY,
                                        title TEXT,
                                        url TEXT,
                                        created DATETIME)");
            
            // Create sync status
            manager.ExecuteNonQuery(@"CREATE TABLE sync_status (
                                        name TEXT PRIMARY KEY,
                                        revision INTEGER)");
            
            // Create settings
            manager.ExecuteNonQuery(@"CREATE TABLE settings (
                                        name TEXT PRIMARY KEY,
                                        value TEXT)");
                                        
            // Create timers
            manager.ExecuteNonQuery(@"CREATE TABLE recipe_timers (
                                        id INTEGER PRIMARY KEY,
                                        name TEXT,
                                        total_time DOUBLE,
                                        current_time DOUBLE,
                                        completion_date DATETIME,
                                        recipe_uid TEXT)");

            // Create purchases
            manager.ExecuteNonQuery(@"CREATE TABLE purchases (
                                        product_id TEXT PRIMARY KEY,
                                        data TEXT,
                                        signature TEXT,
                                        is_refunded BOOLEAN,
                                        last_validated DATETIME)");
            
            // Create version
            manager.ExecuteNonQuery("CREATE TABLE version (current INTEGER)");
            // The version table holds a single row whose current column is the schema version.
            // MigrationV2 later moves it to 2 with an UPDATE, which depends on this row existing;
            // without this insert, that UPDATE would change no rows and the table would stay
            // empty.
            manager.ExecuteNonQuery("INSERT INTO version (current) VALUES (1)");
        }
    }
}
