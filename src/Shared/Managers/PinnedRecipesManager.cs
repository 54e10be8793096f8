/*
 * Loads every pinned recipe into a live collection when first created, subscribes it to changes,
 * and sends a PinsUpdated message whenever that collection changes. Pinning and unpinning save the
 * recipe's flags to the repository and announce the change with an EntityUpdated message. A
 * separate in-memory map keeps each pinned recipe's screen state; it is not saved, so it starts
 * empty on every launch.
 */
using System;
using Paprika.Shared.Database.Collections;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Models;
using System.Collections.Generic;
using System.Collections.Specialized;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Messages;
using Paprika.Shared.Extensions;
using Paprika.Shared.Utils;

namespace Paprika.Shared.Managers
{
    class PinnedRecipesManager
    {
        private static readonly Lazy<PinnedRecipesManager> _Shared = new Lazy<PinnedRecipesManager>(() => new PinnedRecipesManager());
        public static PinnedRecipesManager Shared => _Shared.Value;

        public FetchedRecipeCollection PinnedRecipes { get; private set; }
        /// <summary>
        /// Keys are compared with EntityComparer instead of by reference, so a different Recipe
        /// instance for the same entity can reach the stored state.
        /// </summary>
        private Dictionary<Recipe, RecipeViewState> Pins = new(new EntityComparer<Recipe>());
        
        public PinnedRecipesManager()
        {
            var query = new RecipeQuery
            {
                IsPinned = true
            };
            var pinnedRecipes = Repository.Recipes.FetchRecipes(query);
            PinnedRecipes = new FetchedRecipeCollection(query);
            PinnedRecipes.ProcessResults(pinnedRecipes);
            // The handler is attached after the initial results are processed, so the first load
            // raises no PinsUpdated message.
            PinnedRecipes.Subscribe();
            PinnedRecipes.CollectionChanged += CollectionChanged;
        }

        public void AddPin(Recipe recipe, RecipeViewState state)
        {
            recipe.IsPinned = true;
            Repository.Recipes.SaveIsPinned(recipe);
            // Indexer assignment replaces any state already stored for the recipe instead of
            // throwing on a duplicate key.
            Pins[recipe] = state;
            Messenger.Shared.Send(new EntityUpdated(recipe, ChangeType.Update, true), typeof(Recipe));
        }

        public void Unpin(Recipe recipe)
        {
            recipe.IsPinned = false;
            // Unpinning also clears the selected ingredients and direction, and each of the three
            // fields is saved on its own.
            recipe.SelectedIngredients = null;
            recipe.SelectedDirection = null;

            Repository.Recipes.SaveIsPinned(recipe);
            Repository.Recipes.SaveSelectedIngredients(recipe);
            Repository.Recipes.SaveSelectedDirection(recipe);
            
            Pins.Remove(recipe);
            Messenger.Shared.Send(new EntityUpdated(recipe, ChangeType.Update, true), typeof(Recipe));
        }

        public void UpdatePin(Recipe recipe, RecipeViewState state)
        {
            Pins[recipe] = state;
        }

        public RecipeViewState GetPin(Recipe recipe)
        {
            // Get is an extension on the dictionary; its result for a recipe without stored state
            // is defined there.
            return Pins.Get(recipe);
        }

        private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Messenger.Shared.Send(new PinsUpdated());
        }
    }
}
