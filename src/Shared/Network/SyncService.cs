using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Paprika.Shared;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Extensions;
using Paprika.Shared.Groceries;
using Paprika.Shared.Ingredients;
using Paprika.Shared.Managers;
using Paprika.Shared.Meals;
using Paprika.Shared.Messages;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;

namespace Paprika.Shared.Network;
class SyncService
{
	Dictionary<string, SyncStatus> clientSyncStatus;
	JObject serverSyncStatus;
	bool isCanceled;
	SyncType syncType;
	bool clientHasChanges;

	public void Run(SyncType syncType)
	{
		this.syncType = syncType;
		isCanceled = false;
		clientHasChanges = false;

		Messenger.Shared.Send(new SyncStarted(syncType));
		var stopwatch = Stopwatch.StartNew();

		cts = new CancellationTokenSource();

		try
		{
			// Fetch all revisions from server.
			SyncStatuses();

			// The order matters. Lists and aisles come before grocery items, recipes before meals,
			// menu items and photos, meal types before meals, and menus before menu items. Each
			// relationship callback then looks up targets that are already saved.
			SyncGroceryLists();
			SyncGroceryAisles();
			SyncGroceryItems();
			SyncGroceryIngredients();
			SyncBookmarks();
			SyncCategories();
			SyncRecipes();
			SyncMealTypes();
			SyncMeals();
			SyncMenus();
			SyncMenuItems();
			SyncPantryItems();
			SyncPhotos();

			// The server is notified only when this run uploaded something and was not cancelled.
			if (!isCanceled && clientHasChanges)
			{
				ApiClient.Shared.PostNotify();
			}

			// Done.
			Log.Debug($"Sync finished in {stopwatch.ElapsedMilliseconds} ms.");
			// The last-sync date is set even when the run was cancelled. It is only skipped when
			// an exception was thrown.
			Settings.LastSyncedDate = Date.ToPosix(DateTime.Now);
			Settings.SyncError = null;
			Settings.SyncStackTrace = null;
			// Cleared before the finish is announced: a view that subscribes after this message
			// reads the flag instead.
			SyncManager.Shared.IsSyncing = false;
			Messenger.Shared.Send(new SyncFinished(syncType, isCanceled, null));
		}
		catch (Exception ex)
		{
			// Only the first inner exception of an AggregateException is kept for logging and the
			// stored error.
			if (ex is AggregateException)
			{
				ex = ex.InnerException;
			}

			Log.Error($"Sync error: {ex}");
			Settings.SyncError = ex.GetInnerErrorMessage();
			Settings.SyncStackTrace = ex.ToString();
			SyncManager.Shared.IsSyncing = false;
			Messenger.Shared.Send(new SyncFinished(syncType, isCanceled, ex));
		}
		finally
		{
			// Clean up.
			serverSyncStatus = null;
			clientSyncStatus = null;
		}
	}

	CancellationTokenSource cts;
	public void Cancel()
    {
		// The flag stops the per-item loops at their next check. The token cancels a thumbnail
		// download that is in progress.
		isCanceled = true;
		if (cts != null)
		{
			cts.Cancel();
			cts = null;
		}
	}

	public void SyncStatuses()
	{
		serverSyncStatus = ApiClient.Shared.GetSyncStatus();
		clientSyncStatus = Repository.SyncStatuses.FetchSyncStatuses();
	}

	void SyncGroceryLists()
	{
		SyncEntity(
			"grocerylists",
			Repository.GroceryLists,
			() => ApiClient.Shared.GetGroceryLists(),
			items => ApiClient.Shared.UpdateGroceryLists(items),
			(clientItem, serverItem) =>
			{
				var hasChanges = false;

				if (HasChanged(clientItem.Name, (string)serverItem["name"] ?? "", ref hasChanges, out var name))
				{
					clientItem.Name = name;
				}

				if (HasChanged(clientItem.OrderFlag, ((long?)serverItem["order_flag"]).GetValueOrDefault(), ref hasChanges, out var orderFlag))
				{
					clientItem.OrderFlag = orderFlag;
				}

				if (HasChanged(clientItem.RemindersList, (string)serverItem["reminders_list"] ?? CalendarManager.DefaultRemindersList, ref hasChanges, out var remindersList))
				{
					clientItem.RemindersList = remindersList;
				}

				if (HasChanged(clientItem.IsDefault, ((bool?)serverItem["is_default"]).GetValueOrDefault(), ref hasChanges, out var isDefault))
				{
					clientItem.IsDefault = isDefault;
				}

				return hasChanges;
			});
	}

	void SyncGroceryAisles()
	{
		SyncEntity(
			"groceryaisles",
			Repository.GroceryAisles,
			() => ApiClient.Shared.GetGroceryAisles(),
			items => ApiClient.Shared.UpdateGroceryAisles(items),
			(clientItem, serverItem) =>
			{
				var hasChanges = false;

				if (HasChanged(clientItem.Name, (string)serverItem["name"] ?? "", ref hasChanges, out var name))
				{
					clientItem.Name = name;
				}

				if (HasChanged(clientItem.OrderFlag, ((long?)serverItem["order_flag"]).GetValueOrDefault(), ref hasChanges, out var orderFlag))
				{
					clientItem.OrderFlag = orderFlag;
				}

				return hasChanges;
			});
	}

	void SyncGroceryItems()
	{
		var ingredientExtractor = new IngredientExtractor();

		SyncEntity(
			"groceries",
			Repository.GroceryItems,
			() => ApiClient.Shared.GetGroceryItems(),
			items => ApiClient.Shared.UpdateGroceryItems(items),
			// Update item.
			(clientItem, serverItem) =>
			{
				var hasChanges = false;

				if (HasChanged(clientItem.Name, (string)serverItem["name"] ?? "", ref hasChanges, out var name))
				{
					clientItem.Name = name;
				}

				if (HasChanged(clientItem.OrderFlag, ((long?)serverItem["order_flag"]).GetValueOrDefault(), ref hasChanges, out var orderFlag))
				{
					clientItem.OrderFlag = orderFlag;
				}

				if (HasChanged(clientItem.AisleName, (string)serverItem["aisle"], ref hasChanges, out var aisleName))
				{
					clientItem.AisleName = aisleName;
				}

				if (HasChanged(clientItem.Purchased, ((bool?)serverItem["purchased"]).GetValueOrDefault(), ref hasChanges, out var purchased))
				{
					clientItem.Purchased = purchased;
				}

				if (HasChanged(clientItem.RecipeName, (string)serverItem["recipe"], ref hasChanges, out var recipeName))
				{
					clientItem.RecipeName = recipeName;
				}

				if (HasChanged(clientItem.Separate, ((bool?)serverItem["separate"]).GetValueOrDefault(), ref hasChanges, out var separate))
				{
					clientItem.Separate = separate;
				}

				// A server item with neither quantity nor instruction is split from its name. This
				// path always reports a change, so such an item is saved on every pull.
				if ((string)serverItem["quantity"] == null && (string)serverItem["instruction"] == null)
				{
					var serverName = (string)serverItem["name"] ?? "";
					var group = ingredientExtractor.Extract(serverName, true);

					clientItem.Quantity = group.Quantity;
					clientItem.Ingredient = group.Ingredient;
					clientItem.Instruction = group.Instruction;
					hasChanges = true;
				}
				else
				{
					if (HasChanged(clientItem.Quantity, (string)serverItem["quantity"] ?? "", ref hasChanges, out var quantity))
					{
						clientItem.Quantity = quantity;
					}

					if (HasChanged(clientItem.Ingredient, (string)serverItem["ingredient"] ?? "", ref hasChanges, out var ingredient))
					{
						clientItem.Ingredient = ingredient;
					}

					if (HasChanged(clientItem.Instruction, (string)serverItem["instruction"] ?? "", ref hasChanges, out var instruction))
					{
						clientItem.Instruction = instruction;
					}
				}

				return hasChanges;
			},
			// Update relationships.
			(clientItem, serverItem) =>
			{
				var hasChanges = false;

				// Aisle: If item specifies one, but we can't find it (e.g. deleted by us), fix up aisle to default.
				var aisleUid = (string)serverItem["aisle_uid"];
				var clientAisle = Repository.GroceryAisles.FindByUid(aisleUid);
				// The aisle referenced by the server is missing locally. The item moves to the
				// default aisle and is marked "modified" so the repaired link gets uploaded.
				if (!string.IsNullOrEmpty(aisleUid) && clientAisle == null) {
					clientAisle = GroceryManager.Shared.GetDefaultAisle();
					clientItem.Status = "modified";
					hasChanges = true;
				}

				// Backwards compat with items that have no aisle UID.
				if (clientAisle == null) {
					clientAisle = Repository.GroceryAisles.FindByName(clientItem.AisleName);
				}

				// Fix up single home.
				if (clientAisle == null) {
					clientAisle = GroceryManager.Shared.GetDefaultAisle();
				}

				// Finally, update aisle UID and name for that item.
				if (clientItem.AisleUid != clientAisle.Uid) {
					clientItem.AisleUid = clientAisle.Uid;
					clientItem.AisleName = clientAisle.Name;
					hasChanges = true;
				}

				// List: Update and fix up references.
				var listUid = (string)serverItem["list_uid"];
				// The referenced list is missing locally. The item is marked "deleted" so it is
				// removed on upload, while its link falls back to the default list below.
				if (!string.IsNullOrEmpty(listUid) && !Repository.GroceryLists.Exists(listUid)) {
					listUid = null;
					clientItem.Status = "deleted";
					hasChanges = true;
				}

				// Default to the default list if we don't have one. This can happen if we delete a list from the device and it is attached to groceries.
				if (listUid == null) {
					listUid = GroceryManager.Shared.GetDefaultList().Uid;
				}

				if (clientItem.ListUid != listUid) {
					clientItem.ListUid = listUid;
					hasChanges = true;
				}

				return hasChanges;
			});
	}

	void SyncGroceryIngredients()
	{
		SyncEntity(
			"groceryingredients",
			Repository.GroceryIngredients,
			() => ApiClient.Shared.GetGroceryIngredients(),
			items => ApiClient.Shared.UpdateGroceryIngredients(items),
			(clientItem, serverItem) =>
			{
				var hasChanges = false;

				if (HasChanged(clientItem.Name, (string)serverItem["name"] ?? "", ref hasChanges, out var name))
				{
					clientItem.Name = name;
				}

				return hasChanges;
			},
			// Update relationships.
			(clientItem, serverItem) =>
			{
				var hasChanges = false;

				// Aisle: If item specifies one, but we can't find it (e.g. deleted by us), fix up aisle to default.
				var aisleUid = (string)serverItem["aisle_uid"];
				// Unlike grocery items, an ingredient with a missing aisle keeps no aisle at all,
				// not the default one.
				if (!string.IsNullOrEmpty(aisleUid) && !Repository.GroceryAisles.Exists(aisleUid)) {
					aisleUid = null;
					clientItem.Status = "modified";
					hasChanges = true;
				}
				if (clientItem.AisleUid != aisleUid)
				{
					clientItem.AisleUid = aisleUid;
					hasChanges = true;
				}

				return hasChanges;
			});
	}

	void SyncBookmarks()
	{
		SyncEntity(
			"bookmarks",
			Repository.Bookmarks,
			() => ApiClient.Shared.GetBookmarks(),
			items => ApiClient.Shared.UpdateBookmarks(items),
			(clientItem, serverItem) =>
			{
				var hasChanges = false;

				if (HasChanged(clientItem.Title, (string)serverItem["title"] ?? "", ref hasChanges, out var title))
				{
					clientItem.Title = title;
				}

				if (HasChanged(clientItem.Url, (string)serverItem["url"] ?? "", ref hasChanges, out var url))
				{
					clientItem.Url = url;
				}

				if (HasChanged(clientItem.OrderFlag, ((long?)serverItem["order_flag"]).GetValueOrDefault(), ref hasChanges, out var orderFlag))
				{
					clientItem.OrderFlag = orderFlag;
				}

				return hasChanges;
			});
	}

	void SyncCategories()
	{
		SyncEntity(
			"categories",
			Repository.RecipeCategories,
			() => ApiClient.Shared.GetCategories(),
			items => ApiClient.Shared.UpdateCategories(items),
			(clientItem, serverItem) =>
			{
				var hasChanges = false;

				if (HasChanged(clientItem.Name, (string)serverItem["name"] ?? "", ref hasChanges, out var name))
				{
					clientItem.Name = name;
				}

				if (HasChanged(clientItem.OrderFlag, ((long?)serverItem["order_flag"]).GetValueOrDefault(), ref hasChanges, out var orderFlag))
				{
					clientItem.OrderFlag = orderFlag;
				}

				return hasChanges;
			},
			null,
			// Special case: Categories can point back to themselves, so we have to do this after all categories have been updated.
			(clientItem, serverItem) =>
			{
				var hasChanges = false;

				var parentUid = (string)serverItem["parent_uid"];
				var clientParent = Repository.RecipeCategories.FindByUid(parentUid);

				// A parent that is missing, or only pending deletion locally, is cleared so no
				// category points at a record about to disappear.
				if (!String.IsNullOrEmpty(parentUid) && (clientParent == null || clientParent.Status == "deleted"))
				{
					parentUid = null;
					clientItem.Status = "modified";
					hasChanges = true;
				}

				if (clientItem.ParentUid != parentUid)
				{
					clientItem.ParentUid = parentUid;
					hasChanges = true;
				}

				if (hasChanges)
				{
					// This callback saves and notifies on its own, including for the parent, and
					// returns false so SyncEntity doesn't save a second time.
					Repository.RecipeCategories.Save(clientItem);
					Messenger.Shared.Send(new EntityUpdated(clientItem, ChangeType.Update, isSilent: true), typeof(RecipeCategory));
					if (clientParent != null)
					{
						Messenger.Shared.Send(new EntityUpdated(clientParent, ChangeType.Update, isSilent: true), typeof(RecipeCategory));
					}
				}

				// Always return false since above will handle this.
				return false;
			});
	}

	void SyncRecipes()
	{
		if (isCanceled) return;

		// NOTE: Recipes are different than other entities because we fetch/update the bulk of it from the server side sync.
		const string syncStatusKey = "recipes";

		if (!ShouldSkipServerSync(syncStatusKey)) {
			var stopwatch = Stopwatch.StartNew();
			Log.Debug($"Running {syncStatusKey} server sync...");

			// Fetch from server.
			var serverItems = ApiClient.Shared.GetRecipes();

			// Fetch sync status info from our database; cache it up front otherwise we're grinding on the DB.
			var clientItems = Repository.Recipes.FetchRecipeSyncInfo();

			var clientLookup = new Dictionary<string, Recipe>(clientItems.Count);
			foreach (var item in clientItems) {
				clientLookup[item.Uid] = item;
			}

			var existingServerUids = new HashSet<string>();

			// Iterate through items on server, and if anything changed, download it.
			foreach (var serverItem in serverItems) {
				if (isCanceled) return;

				var serverUid = (string)serverItem["uid"];
				existingServerUids.Add(serverUid);

				// Item has local changes; skip it. It will be uploaded by the client sync below.
				var clientItem = clientLookup.Get(serverUid);
				// Recipes with local edits are left alone here. The upload pass below sends them.
				if (clientItem != null && clientItem.Status != "unmodified") {
					continue;
				}

				// An equal hash means the server copy is unchanged, so the full recipe is not
				// fetched.
				if (clientItem != null && clientItem.SyncHash == (string)serverItem["hash"]) {
					continue;
				}

				// Download it.
				var changedRecipe = Repository.Recipes.FindByUid(serverUid);

				if (changedRecipe == null) {
					changedRecipe = new Recipe() {
						Uid = serverUid,
						Status = "unmodified",
						IsSynced = true
					};
				}

				var serverRecipe = ApiClient.Shared.GetRecipe(serverUid);
				UpdateRecipe(changedRecipe, serverRecipe);
				// The type is taken before Save because Save makes the row exist. Id above zero
				// means it was already stored.
				var changeType = changedRecipe.Id > 0 ? ChangeType.Update : ChangeType.Insert;
				Repository.Recipes.Save(changedRecipe);
				Messenger.Shared.Send(new EntityUpdated(changedRecipe, changeType, isSilent: true), typeof(Recipe));
			}

			// Remove anything that was not in the server items list.
			var toRemove = new HashSet<string>(
				clientItems.Where(i => i.Status == "unmodified")
									.Select(i => i.Uid));

			toRemove.ExceptWith(existingServerUids);

			foreach (var recipeUid in toRemove) {
				var recipe = Repository.Recipes.FindByUid(recipeUid);
				recipe.DeleteEntityFromSync();
				Messenger.Shared.Send(new EntityUpdated(recipe, ChangeType.Remove, isSilent: true), typeof(Recipe));
			}

			SetSyncStatusToServerRevision(syncStatusKey);

			Log.Debug($"{syncStatusKey} server sync completed in {stopwatch.ElapsedMilliseconds} ms.");
		}

		if (isCanceled) return;

		// Now check for local changes and upload them.
		var clientChanges = Repository.Recipes.FetchAll(unsyncedOnly: true);
		if (clientChanges.Count > 0) {
			var syncTimer = Stopwatch.StartNew();
			Log.Debug($"Running {syncStatusKey} client sync...");

			foreach (var changed in clientChanges) {
				if (isCanceled) return;

				ApiClient.Shared.UpdateRecipe(changed);

				if (changed.Status == "modified") {
					changed.Status = "unmodified";
					changed.IsSynced = true;
					if (Repository.Recipes.ResetStatus(changed)) {
						Messenger.Shared.Send(new EntityUpdated(changed, ChangeType.Update, isSilent: true), typeof(Recipe));
					}
				} else if (changed.Status == "deleted") {
					// Since nothing points to recipes, we don't need to process relationships like we do with other syncs here.
					changed.DeleteEntityFromSync();
					Messenger.Shared.Send(new EntityUpdated(changed, ChangeType.Remove, isSilent: true), typeof(Recipe));
				}

                // Recipes upload one at a time, so the revision is raised after each one. A cancel
                // partway through keeps the count in step with what was actually sent.
                IncrementSyncStatus(syncStatusKey, 1);
                clientHasChanges = true;
            }

			Log.Debug($"{syncStatusKey} client sync completed in {syncTimer.ElapsedMilliseconds} ms.");
		}
	}

	void UpdateRecipe(Recipe clientRecipe, JToken serverRecipe) {
		clientRecipe.Name = (string)serverRecipe["name"] ?? "";
		clientRecipe.CookTime = (string)serverRecipe["cook_time"] ?? "";
		clientRecipe.PrepTime = (string)serverRecipe["prep_time"] ?? "";
		clientRecipe.TotalTime = (string)serverRecipe["total_time"] ?? "";
		clientRecipe.Difficulty = (string)serverRecipe["difficulty"] ?? "";
		clientRecipe.Servings = (string)serverRecipe["servings"] ?? "";
		clientRecipe.Description = (string)serverRecipe["description"] ?? "";
		clientRecipe.Ingredients = (string)serverRecipe["ingredients"] ?? "";
		clientRecipe.Directions = (string)serverRecipe["directions"] ?? "";
		clientRecipe.Notes = (string)serverRecipe["notes"] ?? "";
		clientRecipe.NutritionalInfo = (string)serverRecipe["nutritional_info"] ?? "";
		clientRecipe.Source = (string)serverRecipe["source"] ?? "";
		clientRecipe.SourceUrl = (string)serverRecipe["source_url"] ?? "";
		clientRecipe.Rating = ((long?)serverRecipe["rating"]).GetValueOrDefault();
		clientRecipe.InTrash = ((bool?)serverRecipe["in_trash"]).GetValueOrDefault();
		clientRecipe.IsPinned = ((bool?)serverRecipe["is_pinned"]).GetValueOrDefault();
		clientRecipe.OnFavorites = ((bool?)serverRecipe["on_favorites"]).GetValueOrDefault();
		clientRecipe.Scale = (string)serverRecipe["scale"] ?? "";
		var created = (string)serverRecipe["created"];
		// A recipe without a creation time gets the current time with milliseconds dropped.
		clientRecipe.Created = created != null ? Date.FromPosix(created) : DateTime.Now.WithoutMilliseconds();
		clientRecipe.PhotoLarge = (string)serverRecipe["photo_large"];
		clientRecipe.ImageUrl = (string)serverRecipe["image_url"];

		// Download photo local, set hash, etc.
		var photo = (string)serverRecipe["photo"];
		var photoUrl = (string)serverRecipe["photo_url"];
		if (photo != null && photoUrl != null) {
			// This flag is set if there is a photo for this recipe on server.
			clientRecipe.PhotoIsUploaded = true;

			// We are not up to date or never downloaded; get it from server.
			var photoHash = (string)serverRecipe["photo_hash"];
			// The thumbnail is fetched again when the hash differs or an earlier download did not
			// complete.
			if (photoHash != clientRecipe.PhotoHash || !clientRecipe.PhotoIsDownloaded) {
				clientRecipe.Photo = photo;
				clientRecipe.PhotoHash = photoHash;

				try {
					var bytes = PhotoManager.Shared.DownloadSyncThumbnailAsync(photoUrl, cts.Token).Result;
					PhotoManager.Shared.WriteThumbnailFromSync(bytes, clientRecipe);
					clientRecipe.PhotoIsDownloaded = true;

					// Generate hash if not set (older recipe).
					if (photoHash == null) {
						clientRecipe.PhotoHash = PhotoManager.Shared.GenerateHash(bytes);
					}
				}
				catch (Exception ex) {
					Log.Error($"Error downloading recipe thumbnail at: {photoUrl}. Error: {ex.Message}");
					// A failed download leaves the flag false, so the next time this recipe is
					// fetched the download is tried again.
					clientRecipe.PhotoIsDownloaded = false;
				}
			}
		}
		else
		{
			clientRecipe.Photo = null;
			clientRecipe.PhotoLarge = null;
			clientRecipe.ImageUrl = null;
			clientRecipe.PhotoHash = null;
			clientRecipe.PhotoIsDownloaded = false;
			clientRecipe.PhotoIsUploaded = false;
		}

		var clientCategoryUids = new HashSet<string>(Repository.Recipes.FetchCategoryUidsForRecipe(clientRecipe));
		var serverCategoryUids = new HashSet<string>(serverRecipe["categories"].ToObject<List<string>>());
		if (clientCategoryUids != serverCategoryUids) {
			var categoriesToRemove = clientCategoryUids.Except(serverCategoryUids);
			foreach (var cat in categoriesToRemove) {
				Repository.Recipes.RemoveRecipeCategoryRelationship(clientRecipe, cat);
			}
			var categoriesToAdd = serverCategoryUids.Except(clientCategoryUids);
			foreach (var cat in categoriesToAdd) {
				Repository.Recipes.AddRecipeCategoryRelationship(clientRecipe, cat);
			}
		}

		// SyncHash is stored so the next pull can skip this recipe while the server hash stays the
		// same.
		clientRecipe.IsSynced = true;
		clientRecipe.SyncHash = (string)serverRecipe["hash"];
	}

	void SyncMealTypes()
	{
		SyncEntity(
			"mealtypes",
			Repository.MealTypes,
			() => ApiClient.Shared.GetMealTypes(),
			items => ApiClient.Shared.UpdateMealTypes(items),
			(clientItem, serverItem) =>
			{
				var hasChanges = false;

				if (HasChanged(clientItem.Name, (string)serverItem["name"] ?? "", ref hasChanges, out var name))
				{
					clientItem.Name = name;
				}

				if (HasChanged(clientItem.OrderFlag, ((long?)serverItem["order_flag"]).GetValueOrDefault(), ref hasChanges, out var orderFlag))
				{
					clientItem.OrderFlag = orderFlag;
				}

				if (HasChanged(clientItem.Color, (string)serverItem["color"] ?? "#000000", ref hasChanges, out var color))
				{
					clientItem.Color = color;
				}

				if (HasChanged(clientItem.OriginalType, (long?)serverItem["original_type"], ref hasChanges, out var originalType))
				{
					clientItem.OriginalType = originalType;
				}

				if (HasChanged(clientItem.ExportAllDay, ((bool?)serverItem["export_all_day"]).GetValueOrDefault(), ref hasChanges, out var exportAllDay))
				{
					clientItem.ExportAllDay = exportAllDay;
				}

				if (HasChanged(clientItem.ExportTime, ((long?)serverItem["export_time"]).GetValueOrDefault(), ref hasChanges, out var exportTime))
				{
					clientItem.ExportTime = exportTime;
				}

				return hasChanges;
			});
	}

	void SyncMeals()
	{
		SyncEntity(
			"meals",
			Repository.Meals,
			() => ApiClient.Shared.GetMeals(),
			items => ApiClient.Shared.UpdateMeals(items),
			(clientItem, serverItem) =>
			{
				var hasChanges = false;

				if (HasChanged(clientItem.Name, (string)serverItem["name"] ?? "", ref hasChanges, out var name))
				{
					clientItem.Name = name;
				}

				if (HasChanged(clientItem.OrderFlag, ((long?)serverItem["order_flag"]).GetValueOrDefault(), ref hasChanges, out var orderFlag))
				{
					clientItem.OrderFlag = orderFlag;
				}

				if (HasChanged(clientItem.OriginalType, ((long?)serverItem["type"]).GetValueOrDefault(), ref hasChanges, out var type))
				{
					clientItem.OriginalType = type;
				}

				if (HasChanged(clientItem.Date, Date.FromPosix((string)serverItem["date"]) ?? DateTime.Today, ref hasChanges, out var date))
				{
					clientItem.Date = date;
				}

				return hasChanges;
			},
			(clientItem, serverItem) =>
			{
				var hasChanges = false;

				// Recipe: If item specifies one, but we can't find it (e.g. deleted by us), fix up reference.
				var recipeUid = (string)serverItem["recipe_uid"];
				if (!string.IsNullOrEmpty(recipeUid) && !Repository.Recipes.Exists(recipeUid))
				{
					recipeUid = null;
					clientItem.Status = "modified";
					hasChanges = true;
				}

				if (clientItem.RecipeUid != recipeUid)
				{
					clientItem.RecipeUid = recipeUid;
					hasChanges = true;
				}

				// Meal type: If item specifies one, but we can't find it (e.g. deleted by us), fix up reference.
				var typeUid = (string)serverItem["type_uid"];
				var clientType = Repository.MealTypes.FindByUid(typeUid);
				if (!string.IsNullOrEmpty(typeUid) && clientType == null)
				{
					clientItem.Status = "modified";
					hasChanges = true;
				}

				// Backwards compat with meals that have no type UID.
				if (clientType == null)
				{
					// OriginalType is treated as a MealType.Default value to find a built-in type
					// for meals without a type UID.
					var originalType = (MealType.Default)clientItem.OriginalType;
					clientType = MealManager.Shared.GetDefaultMealType(originalType);
				}

				// Fix up if we deleted meal type that is not default.
				if (clientType == null)
				{
					// Last fallback when no default exists for the original type.
					clientType = MealManager.Shared.GetDefaultMealType(MealType.Default.Snacks);
				}

				// Finally, update type UID and original meal type for that item and relationship if altered.
				if (clientItem.TypeUid != clientType.Uid)
				{
					clientItem.TypeUid = clientType.Uid;
					// OriginalType is recomputed from the chosen type so both fields agree.
					clientItem.OriginalType = MealManager.Shared.GetOriginalType(clientType);
					hasChanges = true;
				}

				return hasChanges;
			});
	}

	void SyncMenus()
	{
		SyncEntity(
			"menus",
			Repository.Menus,
			() => ApiClient.Shared.GetMenus(),
			items => ApiClient.Shared.UpdateMenus(items),
			(clientItem, serverItem) =>
			{
				var hasChanges = false;

				if (HasChanged(clientItem.Name, (string)serverItem["name"] ?? "", ref hasChanges, out var name))
				{
					clientItem.Name = name;
				}

				if (HasChanged(clientItem.Notes, (string)serverItem["notes"] ?? "", ref hasChanges, out var notes))
				{
					clientItem.Notes = notes;
				}

				if (HasChanged(clientItem.OrderFlag, ((long?)serverItem["order_flag"]).GetValueOrDefault(), ref hasChanges, out var orderFlag))
				{
					clientItem.OrderFlag = orderFlag;
				}

				// A missing day count defaults to 1, not 0.
				if (HasChanged(clientItem.Days, ((long?)serverItem["days"]).GetValueOrDefault(1), ref hasChanges, out var days))
				{
					clientItem.Days = days;
				}

				return hasChanges;
			});
	}

	void SyncMenuItems()
	{
		SyncEntity(
			"menuitems",
			Repository.MenuItems,
			() => ApiClient.Shared.GetMenuItems(),
			items => ApiClient.Shared.UpdateMenuItems(items),
			(clientItem, serverItem) =>
			{
				var hasChanges = false;

				if (HasChanged(clientItem.Name, (string)serverItem["name"] ?? "", ref hasChanges, out var name))
				{
					clientItem.Name = name;
				}

				if (HasChanged(clientItem.OrderFlag, ((long?)serverItem["order_flag"]).GetValueOrDefault(), ref hasChanges, out var orderFlag))
				{
					clientItem.OrderFlag = orderFlag;
				}

				if (HasChanged(clientItem.Day, ((long?)serverItem["day"]).GetValueOrDefault(1), ref hasChanges, out var day))
				{
					clientItem.Day = day;
				}

				return hasChanges;
			},
			(clientItem, serverItem) =>
			{
				var hasChanges = false;

				// Recipe: If item specifies one, but we can't find it (e.g. deleted by us), fix up reference.
				var recipeUid = (string)serverItem["recipe_uid"];
				if (!string.IsNullOrEmpty(recipeUid) && !Repository.Recipes.Exists(recipeUid))
				{
					recipeUid = null;
					clientItem.Status = "modified";
					hasChanges = true;
				}

				if (clientItem.RecipeUid != recipeUid)
				{
					clientItem.RecipeUid = recipeUid;
					hasChanges = true;
				}

				var typeUid = (string)serverItem["type_uid"];
				if (!string.IsNullOrEmpty(typeUid) && !Repository.MealTypes.Exists(typeUid))
				{
					typeUid = null;
					clientItem.Status = "modified";
					hasChanges = true;
				}
				if (clientItem.TypeUid != typeUid)
				{
					clientItem.TypeUid = typeUid;
					hasChanges = true;
				}

				// Menu: If item specifies one, but we can't find it (e.g. deleted by us), fix up reference.
				var menuUid = (string)serverItem["menu_uid"];
				if (!string.IsNullOrEmpty(menuUid) && !Repository.Menus.Exists(menuUid))
				{
					menuUid = null;
					// A menu item whose menu is gone is marked "deleted". A missing recipe or meal
					// type only clears that link.
					clientItem.Status = "deleted";
					hasChanges = true;
				}
				if (clientItem.MenuUid != menuUid)
				{
					clientItem.MenuUid = menuUid;
					hasChanges = true;
				}

				return hasChanges;
			});
	}

	void SyncPantryItems()
	{
		SyncEntity(
			"pantry",
			Repository.PantryItems,
			() => ApiClient.Shared.GetPantry(),
			items => ApiClient.Shared.UpdatePantry(items),
			(clientItem, serverItem) =>
			{
				var hasChanges = false;

				if (HasChanged(clientItem.Quantity, (string)serverItem["quantity"] ?? "", ref hasChanges, out var quantity))
				{
					clientItem.Quantity = quantity;
				}

				if (HasChanged(clientItem.Ingredient, (string)serverItem["ingredient"] ?? "", ref hasChanges, out var ingredient))
				{
					clientItem.Ingredient = ingredient;
				}

				if (HasChanged(clientItem.AisleName, (string)serverItem["aisle"], ref hasChanges, out var aisleName))
				{
					clientItem.AisleName = aisleName;
				}

				if (HasChanged(clientItem.ExpirationDate, Date.FromPosix((string)serverItem["expiration_date"]), ref hasChanges, out var expirationDate))
				{
					clientItem.ExpirationDate = expirationDate;
				}

				if (HasChanged(clientItem.PurchaseDate, Date.FromPosix((string)serverItem["purchase_date"]), ref hasChanges, out var purchaseDate))
				{
					clientItem.PurchaseDate = purchaseDate;
				}

				// The fallback reads ExpirationDate, which was already updated from the server a
				// few lines up, so these two checks must stay in this order.
				if (HasChanged(clientItem.HasExpiration, (bool?)serverItem["has_expiration"] ?? clientItem.ExpirationDate.HasValue, ref hasChanges, out var hasExpiration))
				{
					clientItem.HasExpiration = hasExpiration;
				}

				// A missing in-stock value counts as in stock.
				if (HasChanged(clientItem.InStock, (bool?)serverItem["in_stock"] ?? true, ref hasChanges, out var inStock))
				{
					clientItem.InStock = inStock;
				}

				return hasChanges;
			},
			(clientItem, serverItem) =>
			{
				var hasChanges = false;

				// Aisle: If item specifies one, but we can't find it (e.g. deleted by us), fix up aisle to default.
				var aisleUid = (string)serverItem["aisle_uid"];
				var clientAisle = Repository.GroceryAisles.FindByUid(aisleUid);
				if (!string.IsNullOrEmpty(aisleUid) && clientAisle == null) {
					clientAisle = GroceryManager.Shared.GetDefaultAisle();
					clientItem.Status = "modified";
					hasChanges = true;
				}

				// Backwards compat with items that have no aisle UID.
				if (clientAisle == null) {
					clientAisle = Repository.GroceryAisles.FindByName(clientItem.AisleName);
				}

				// Fix up single home.
				if (clientAisle == null) {
					clientAisle = GroceryManager.Shared.GetDefaultAisle();
				}

				// Finally, update aisle UID and name for that item.
				if (clientItem.AisleUid != clientAisle.Uid) {
					clientItem.AisleUid = clientAisle.Uid;
					clientItem.AisleName = clientAisle.Name;
					hasChanges = true;
				}

				return hasChanges;
			});
	}

	void SyncPhotos()
	{
		SyncEntity(
			"photos",
			Repository.RecipePhotos,
			() => ApiClient.Shared.GetPhotos(),
			items => {
				foreach (var item in items) {
					// The second argument is true for photos never uploaded. The flag is then set
					// in memory so the status reset that follows stores it.
					ApiClient.Shared.UpdatePhoto(item, !item.IsUploaded);
					if (!item.IsUploaded) {
						item.IsUploaded = true;
					}
				}
			},
			(clientItem, serverItem) =>
			{
				var hasChanges = false;

				if (HasChanged(clientItem.Name, (string)serverItem["name"] ?? "", ref hasChanges, out var name))
				{
					clientItem.Name = name;
				}

				if (HasChanged(clientItem.OrderFlag, ((long?)serverItem["order_flag"]).GetValueOrDefault(), ref hasChanges, out var orderFlag))
				{
					clientItem.OrderFlag = orderFlag;
				}

				if (HasChanged(clientItem.Filename, (string)serverItem["filename"] ?? (clientItem.Uid + ".jpg"), ref hasChanges, out var filename))
				{
					clientItem.Filename = filename;
				}

				if (HasChanged(clientItem.RecipeUid, (string)serverItem["recipe_uid"], ref hasChanges, out var recipeUid))
				{
					clientItem.RecipeUid = recipeUid;
				}

				if (HasChanged(clientItem.PhotoHash, (string)serverItem["hash"] ?? "", ref hasChanges, out var photoHash))
				{
					clientItem.PhotoHash = photoHash;
				}

				// When fetched from server, this is always set.
				if (HasChanged(clientItem.IsUploaded, true, ref hasChanges, out var isUploaded))
				{
					clientItem.IsUploaded = isUploaded;
				}

				return hasChanges;
			},
			(clientItem, serverItem) =>
			{
				var hasChanges = false;

				// Change to status only (don't call UpdateRelationships, etc. as this will get recursive).
				var recipeUid = (string)serverItem["recipe_uid"];
				if (!string.IsNullOrEmpty(recipeUid) && !Repository.Recipes.Exists(recipeUid))
				{
					recipeUid = null;
					// A photo whose recipe is gone locally is marked "deleted" rather than kept
					// without a recipe.
					clientItem.Status = "deleted";
					hasChanges = true;
				}

				if (clientItem.RecipeUid != recipeUid)
				{
					clientItem.RecipeUid = recipeUid;
					hasChanges = true;
				}

				return hasChanges;
			});
	}

	void SyncEntity<T>(string syncStatusKey, BaseRepository<T> repository, Func<JArray> fetchServerItems, Action<IEnumerable<T>> updateServerItems, Func<T, JToken, bool> updateClientItem, Func<T, JToken, bool> updateRelationships = null, Func<T, JToken, bool> updateSelfReferencingRelationships = null) where T : SyncEntity, new()
	{
		if (isCanceled) return;

		if (!ShouldSkipServerSync(syncStatusKey))
		{
			var stopwatch = Stopwatch.StartNew();
			Log.Debug($"Running {syncStatusKey} server sync...");

			var serverItems = fetchServerItems();
			var clientItems = repository.FetchAll(unsyncedOnly: false);
			var clientEntityLookup = new Dictionary<string, T>(clientItems.Count);
			foreach (var item in clientItems)
			{
				clientEntityLookup[item.Uid] = item;
			}

			// Update or insert server items.
			var existingServerUids = new HashSet<string>();
			foreach (var serverItem in serverItems)
			{
				if (isCanceled) return;

				var serverUid = (string)serverItem["uid"];
				existingServerUids.Add(serverUid);

				// Try to find client item and add new entity if none found (new item, never previously on client).
				var clientEntity = clientEntityLookup.Get(serverUid);
				if (clientEntity == null)
				{
					clientEntity = new T();
					clientEntity.Uid = serverUid;
					clientEntity.Status = "unmodified";
					// New records are marked synced so the upload pass that follows in this run
					// doesn't push back what was just downloaded.
					clientEntity.IsSynced = true;	// Do not check until done here or we will waste resources doing server push.
					clientItems.Add(clientEntity);
					clientEntityLookup[serverUid] = clientEntity;
				}

				// Only records without local edits take server values. Records with "modified" or
				// "deleted" status keep the local version, which the upload pass below sends up.
				if (clientEntity.Status == "unmodified" || clientEntity.Status == "default")
				{
					// If it's in the database already, it's an update, otherwise it's an insert.
					var changedType = clientEntity.Id > 0 ? ChangeType.Update : ChangeType.Insert;

					// Revise the client item.
					var fieldsChanged = updateClientItem(clientEntity, serverItem);
					// Both delegates run before the check below, so the relationship repair
					// happens even when no field changed.
					var relationshipsChanged = updateRelationships != null ? updateRelationships(clientEntity, serverItem) : false;
					if (fieldsChanged || relationshipsChanged)
					{
						repository.Save(clientEntity);
						Messenger.Shared.Send(new EntityUpdated(clientEntity, changedType, isSilent: true), typeof(T));
					}
				}
			}

			// At this point, all entities are inserted or updated in the database (IsSynced = false). But some entity inter-relationship pointers might can be broken (e.g. category has a deleted parent that is custom).
			// We need to go fix those up now by iterating over all server entities and all client entities to make sure everything is safe.
			// We could do it in each entity when iterating, but the order ensures that parents created after children won't create dangling references.
			if (updateSelfReferencingRelationships != null)
			{
				foreach (var serverItem in serverItems)
				{
					var serverUid = (string)serverItem["uid"];
					var clientEntity = clientEntityLookup[serverUid];

					var hasChanges = updateSelfReferencingRelationships(clientEntity, serverItem);
					if (hasChanges)
					{
						repository.Save(clientEntity);
						Messenger.Shared.Send(new EntityUpdated(clientEntity, ChangeType.Update, isSilent: true), typeof(T));
					}
				}
			}

			// Remove anything that was not in the server items list.
			var toRemove = new HashSet<string>(
				clientItems.Where(i => i.Status == "unmodified")
									.Select(i => i.Uid));

			toRemove.ExceptWith(existingServerUids);

			foreach (var itemUid in toRemove)
			{
				var entity = clientEntityLookup[itemUid];
				entity.DeleteEntityFromSync();
				Messenger.Shared.Send(new EntityUpdated(entity, ChangeType.Remove, isSilent: true), typeof(T));
			}

			// The local revision jumps to the server's, but only after the pull pass has finished.
			// A cancel midway returns before this point, so the next partial sync pulls again.
			SetSyncStatusToServerRevision(syncStatusKey);

			Log.Debug($"{syncStatusKey} server sync completed in {stopwatch.ElapsedMilliseconds} ms.");
		}

		if (isCanceled) return;

		// Now check for local changes and upload them.
		var clientChanges = repository.FetchAll(unsyncedOnly: true);
		if (clientChanges.Count > 0)
		{
			var syncTimer = Stopwatch.StartNew();
			Log.Debug($"Running {syncStatusKey} client sync...");

			// Send local versions of items to the server.
			updateServerItems(clientChanges);

			// Reset hash flag and update sync status.
			foreach (var item in clientChanges)
			{
				// Statuses are reset before the revision increment below. If that order is
				// reversed, uploaded items would still look unsynced at the new revision.
				if (item.Status == "modified" || item.Status == "default")
				{
					// Need to update all of client changes to say that they are now unchanged before we bump sync status to server version to avoid re-sync.
					item.Status = "unmodified";
					item.IsSynced = true;
					if (repository.ResetStatus(item))
					{
						Messenger.Shared.Send(new EntityUpdated(item, ChangeType.Update, isSilent: true), typeof(T));
					}
				}
				else if (item.Status == "deleted")
				{
					item.DeleteEntityFromSync();
					Messenger.Shared.Send(new EntityUpdated(item, ChangeType.Remove, isSilent: true), typeof(T));
				}
			}

			// Each uploaded record is assumed to raise the server revision by one. For example,
			// local 40 plus 3 uploads gives 43, which matches the server, so the next partial sync
			// skips the pull.
			IncrementSyncStatus(syncStatusKey, clientChanges.Count);
            clientHasChanges = true;
            Log.Debug($"{syncStatusKey} client sync completed in {syncTimer.ElapsedMilliseconds} ms.");
		}
	}

	/// <summary>
	/// The pull is skipped only for a partial sync where both revisions are known and equal. A full
	/// sync, or a missing revision on either side, always pulls.
	/// </summary>
	bool ShouldSkipServerSync(string syncStatusKey)
	{
		var skipServerSync = false;

		var clientSyncStatus = this.clientSyncStatus.Get(syncStatusKey);
		var serverRevision = (long?) serverSyncStatus[syncStatusKey];
		if (clientSyncStatus != null && serverRevision != null && syncType == SyncType.Partial)
		{
			skipServerSync = clientSyncStatus.Revision == serverRevision;
		}

		return skipServerSync;
	}

	void SetSyncStatusToServerRevision(string syncStatusKey)
	{
		var isNew = false;
		var clientSyncStatus = this.clientSyncStatus.Get(syncStatusKey);
		if (clientSyncStatus == null)
		{
			clientSyncStatus = new SyncStatus() { Name = syncStatusKey };
			isNew = true;
		}

		// If the server reports no revision for this key, nothing is saved. Otherwise a save
		// happens for a new status or a changed revision.
		var serverRevision = (long?) serverSyncStatus[syncStatusKey];
		if (serverRevision != null && (isNew || clientSyncStatus.Revision != serverRevision))
		{
			clientSyncStatus.Revision = serverRevision.GetValueOrDefault();
			Repository.SyncStatuses.Save(clientSyncStatus);
		}
	}

	void IncrementSyncStatus(string syncStatusKey, long increment)
	{
		var clientSyncStatus = this.clientSyncStatus.Get(syncStatusKey);
		if (clientSyncStatus == null)
		{
			// A status missing from the cache is created here and starts from its initial Revision
			// before the increment.
			clientSyncStatus = new SyncStatus() { Name = syncStatusKey };
		}

		clientSyncStatus.Revision += increment;
		Repository.SyncStatuses.Save(clientSyncStatus);
	}

	#region Has Changed Helper Methods

	/// <summary>
	/// outputValue is always the server value. changed is only ever set to true and never cleared,
	/// so one flag collects the result of every field check in a callback.
	/// </summary>
	bool HasChanged<T>(T clientValue, T serverValue, ref bool changed, out T outputValue) where T : IEquatable<T>
	{
		outputValue = serverValue;

		// No change if both are null.
		if (clientValue == null && serverValue == null)
		{
			return false;
		}

		// Was XYZ and now XYZ is null.
		if (clientValue == null && serverValue != null)
		{
			changed = true;
			return true;
		}

		// Was XYZ and now XYZ is no longer null.
		if (clientValue != null && serverValue == null)
		{
			changed = true;
			return true;
		}

		// Both clientValue and serverValue are not null. Compare and return.
		if (!clientValue.Equals(serverValue))
		{
			changed = true;
			return true;
		}

		return false;
	}

	/// <summary>
	/// This overload serves nullable value fields such as OriginalType and the pantry dates.
	/// Without it, T? would not satisfy the IEquatable constraint.
	/// </summary>
	bool HasChanged<T>(T? clientValue, T? serverValue, ref bool changed, out T? outputValue) where T : struct, IEquatable<T>
	{
		outputValue = serverValue;

		// No change if both are null.
		if (clientValue == null && serverValue == null)
		{
			return false;
		}

		// Was XYZ and now XYZ is null.
		if (clientValue == null && serverValue != null)
		{
			changed = true;
			return true;
		}

		// Was XYZ and now XYZ is no longer null.
		if (clientValue != null && serverValue == null)
		{
			changed = true;
			return true;
		}

		// Both clientValue and serverValue are not null. Compare and return.
		if (!clientValue.Equals(serverValue))
		{
			changed = true;
			return true;
		}

		return false;
	}

	#endregion
}
