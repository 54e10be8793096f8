/*
 * Reads and writes recipe photo rows in recipe_photos. The fetch methods build WHERE clauses with
 * bound parameters, each excluding deleted photos, and two of them order by order_flag, then
 * photo_hash. PhotoCountForRecipe counts through the base GetCount instead of fetching rows. Save
 * and Populate map the same columns in opposite directions.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Paprika.Shared.Extensions;
using Paprika.Shared.Models;

namespace Paprika.Shared.Database.Repositories
{
    public class RecipePhotoRepository : BaseRepository<RecipePhoto>
    {
        public RecipePhotoRepository() : base("recipe_photos")
        {
        }

        public IEnumerable<RecipePhoto> FetchPhotosForRecipe(string recipeUid)
        {
            string sql = "SELECT * FROM recipe_photos";

            var clauses = new List<string>();
            var parameters = new Dictionary<string, object>();

            clauses.Add("status != @status");
            parameters["status"] = "deleted";

            clauses.Add("recipe_uid = @recipe_uid");
            parameters["recipe_uid"] = recipeUid;

            sql  += " WHERE " + string.Join(" AND ", clauses);
            // photo_hash gives photos with equal order_flag a fixed secondary order.
            sql  += " ORDER BY order_flag ASC, photo_hash ASC";
            return Select(sql, parameters);
        }

        public IEnumerable<RecipePhoto> FetchNonDownloadedPhotosForRecipes(List<Recipe> recipes)
        { 
            string sql = "SELECT * FROM recipe_photos";

            var clauses = new List<string>();
            var parameters = new Dictionary<string, object>();

            clauses.Add("status != @status");
            parameters["status"] = "deleted";

            clauses.Add("is_downloaded = @is_downloaded");
            // Only photos not yet marked as downloaded are returned.
            parameters["is_downloaded"] = false;

            var placeholders = new List<string>();
            // One numbered parameter is made per recipe, so three recipes give "IN
            // (@recipe_uid0,@recipe_uid1,@recipe_uid2)", each bound to that recipe's Uid.
            for (var i = 0; i < recipes.Count; i++)
            {
                parameters["recipe_uid" + i] = recipes[i].Uid;
                placeholders.Add("@recipe_uid" + i);
            }
            var recipeUids = string.Join(",", placeholders);
            clauses.Add($"recipe_photos.recipe_uid IN ({recipeUids})");

            sql  += " WHERE " + string.Join(" AND ", clauses);
            sql  += " ORDER BY order_flag ASC, photo_hash ASC";
            return Select(sql, parameters);
        }

        /// <summary>
        /// Returns the recipe's stored, non-deleted photos whose uid is not in the given list. With
        /// A, B and C stored and photos holding only A, the result is B and C.
        /// </summary>
        public IEnumerable<RecipePhoto> FetchMissingPhotosForRecipe(Recipe recipe, List<RecipePhoto> photos)
        {
            var parameters = new Dictionary<string, object>()
            {
                { "status", "deleted" },
                { "recipe_uid", recipe.Uid }
            };
            var placeholders = new List<string>();
            for (var i = 0; i < photos.Count; i++)
            {
                parameters["photo_uid" + i] = photos[i].Uid;
                placeholders.Add("@photo_uid" + i);
            }
            var uids = string.Join(",", placeholders);
            // Unlike the other photo fetches, this has no ORDER BY.
            var sql  =$"SELECT * FROM recipe_photos WHERE recipe_uid == @recipe_uid AND status != @status AND uid NOT IN ({uids})";
            return Select(sql, parameters);
        }
        
        public int PhotoCountForRecipe(Recipe recipe)
        {
            // This is a bare condition without the WHERE keyword, handed to GetCount together with
            // its parameters.
            const string where = "recipe_uid = @recipe_uid AND status != @status";
            var parameters = new Dictionary<string, object>()
            {
                {"recipe_uid", recipe.Uid},
                {"status", "deleted"}
            };
            return GetCount("recipe_photos", where, parameters);
        }

        protected override void Populate(RecipePhoto photo, DataReader reader)
        {
            photo.Id                   = reader.Get<long>("id");
            photo.Uid                  = reader.Get<string>("uid");
            photo.Status               = reader.Get<string>("status");
            photo.OrderFlag            = reader.Get<long>("order_flag");
            // Name, Filename and PhotoHash pass an empty string as Get's second argument;
            // DownloadErrorMessage and the other text columns do not.
            photo.Name                 = reader.Get<string>("name", "");
            photo.Filename             = reader.Get<string>("filename", "");
            photo.PhotoHash            = reader.Get<string>("photo_hash", "");
            photo.RecipeUid            = reader.Get<string>("recipe_uid");
            photo.DownloadErrorMessage = reader.Get<string>("download_error_message");
            photo.IsDownloaded         = reader.Get<bool>("is_downloaded");
            photo.IsDownloadErrored    = reader.Get<bool>("is_download_errored");
            photo.IsUploaded           = reader.Get<bool>("is_uploaded");
            photo.IsPendingDeletion    = reader.Get<bool>("is_pending_deletion");
            photo.IsSynced             = reader.Get<bool>("is_synced");
            photo.SyncHash             = reader.Get<string>("sync_hash");
        }
        
        public override void Save(RecipePhoto photo)
        {
            // Every column Populate reads except id is written here, under the same names.
            var values = new OrderedDictionary
            {
                { "uid", photo.Uid },
                { "status", photo.Status },
                { "name", photo.Name },
                { "order_flag", photo.OrderFlag },
                { "filename", photo.Filename },
                { "photo_hash", photo.PhotoHash },
                { "recipe_uid", photo.RecipeUid },
                { "download_error_message", photo.DownloadErrorMessage },
                { "is_downloaded", photo.IsDownloaded },
                { "is_download_errored", photo.IsDownloadErrored },
                { "is_uploaded", photo.IsUploaded },
                { "is_pending_deletion", photo.IsPendingDeletion},
                { "is_synced", photo.IsSynced },
                { "sync_hash", photo.SyncHash }
            };
            
            InsertOrUpdate(photo, values);
        }
    }
}
