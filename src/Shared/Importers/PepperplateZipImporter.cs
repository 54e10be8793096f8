/*
 * Imports a zip archive of plain-text recipe files, one recipe per .txt entry. ProcessRecipe reads
 * an entry line by line, and a line starting with a known label sets a single field. The
 * Ingredients, Instructions and Notes labels instead switch a PepperplateImporterState value,
 * which decides the list that later unlabeled lines join. Only after the whole entry is read does
 * the SaveRecipe overload join those lists into the recipe's text fields, add categories and save.
 * An entry with no Title line is dropped and not counted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using Paprika.Shared.Extensions;
using Paprika.Shared.Managers;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;

namespace Paprika.Shared.Importers
{
    class PepperplateZipImporter : Importer
    {
        public override int Parse(Stream stream)
        {
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Read))
            {
                foreach (var entry in zip.Entries)
                {
                    // The match ignores case, so "Soup.TXT" gives "txt"; entries with any other
                    // extension are ignored.
                    string extension = Path.GetExtension(entry.Name).ToLower().TrimStart('.');
                    if (extension == "txt")
                    {
                        using (var recipeStream = entry.Open())
                        {
                            ProcessRecipe(recipeStream);
                        }
                    }
                }
            }

            return ProcessedRecipes;
        }

        private void ProcessRecipe(Stream stream)
        {
            // Instantiate a new recipe
            var recipe = new Recipe();
            // Stays None until a section label appears, so unlabeled lines before the first
            // section are discarded.
            var state = PepperplateImporterState.None;

            bool validFile = false;

            var ingredients = new List<string>();
            var directions = new List<string>();
            var notes = new List<string>();
            var categories = new List<string>();

            foreach (var rawLine in stream.ReadLines())
            {
                string line = rawLine.Trim();

                // Labels are tested before the section state, so any trimmed line that begins with
                // one of them is taken as a label, even inside a section; the first matching label
                // in this chain wins.
                if (line.StartsWith("Title:"))
                {
                    // A Title label marks the file as a recipe even when its value is empty, in
                    // which case Name is left unset.
                    validFile = true;
                    string value = ParseValue(line);
                    if (!string.IsNullOrEmpty(value))
                    {
                        recipe.Name = value;
                    }
                }
                else if (line.StartsWith("Description:"))
                {
                    string value = ParseValue(line);
                    if (!string.IsNullOrEmpty(value))
                    {
                        recipe.Description = value;
                    }
                }
                else if (line.StartsWith("Source:"))
                {
                    string value = ParseValue(line);
                    if (!string.IsNullOrEmpty(value))
                    {
                        recipe.Source = value;
                    }
                }
                else if (line.StartsWith("Original URL:"))
                {
                    string value = ParseValue(line);
                    if (!string.IsNullOrEmpty(value))
                    {
                        recipe.SourceUrl = value;
                    }
                }
                else if (line.StartsWith("Yield:"))
                {
                    string value = ParseValue(line);
                    if (!string.IsNullOrEmpty(value))
                    {
                        recipe.Servings = value;
                    }
                }
                else if (line.StartsWith("Active:"))
                {
                    string value = ParseValue(line);
                    if (!string.IsNullOrEmpty(value))
                    {
                        recipe.CookTime = value;
                    }
                }
                else if (line.StartsWith("Total:"))
                {
                    string value = ParseValue(line);
                    if (!string.IsNullOrEmpty(value))
                    {
                        recipe.TotalTime = value;
                    }
                }
                else if (line.StartsWith("Categories:"))
                {
                    string value = ParseValue(line);
                    if (!string.IsNullOrEmpty(value))
                    {
                        // Splits on commas and the spaces around them, so "Dinner , Soup,Quick"
                        // gives Dinner, Soup and Quick.
                        string[] items = Regex.Split(value, @"\s*,\s*");
                        foreach (var item in items)
                        {
                            categories.Add(item);
                        }
                    }
                }
                else if (line.StartsWith("Image:"))
                {
                    string value = ParseValue(line);
                    if (string.IsNullOrEmpty(value))
                    {
                        continue;
                    }
                    try
                    {
                        // The download blocks this loop; a failure in it or in AddThumbnail is
                        // logged and parsing continues with the next line.
                        var thumbnailData = PhotoManager.Shared.DownloadWebImageAsync(value).Result;
                        AddThumbnail(thumbnailData, recipe);
                    }
                    catch (Exception e)
                    {
                        Log.Error("Image at " + value + " could not be downloaded. Error: " + e.Message);
                    }
                }
                else if (line.StartsWith("Ingredients:"))
                {
                    // Section labels carry no value of their own, except Notes, whose text after
                    // the colon becomes the first note.
                    state = PepperplateImporterState.Ingredients;
                }
                else if (line.StartsWith("Instructions:"))
                {
                    state = PepperplateImporterState.Directions;
                }
                else if (line.StartsWith("Notes:"))
                {
                    state = PepperplateImporterState.Notes;

                    string firstNote = ParseValue(line);
                    if (!string.IsNullOrEmpty(firstNote))
                    {
                        notes.Add(firstNote);
                    }
                }
                else
                {
                    // Unlabeled lines, blank ones included, go to the current section's list, so
                    // blank lines survive as empty entries and become empty lines after the join.
                    switch (state)
                    {
                        case PepperplateImporterState.None:
                            break;
                        case PepperplateImporterState.Ingredients:
                            ingredients.Add(line);
                            break;
                        case PepperplateImporterState.Directions:
                            directions.Add(line);
                            break;
                        case PepperplateImporterState.Notes:
                            notes.Add(line);
                            break;

                    }
                }
            }

            // An entry with no Title label is neither saved nor counted, and the cancellation and
            // limit checks in SaveRecipe are never reached for it.
            if (!validFile)
                return;

            SaveRecipe(recipe, ingredients, directions, notes, categories);
        }

        /// <summary>
        /// Returns the trimmed text after the first colon, so "Notes: Serve: warm" gives "Serve:
        /// warm" and "Yield: 4 servings" gives "4 servings"; with no colon it returns null.
        /// </summary>
        private string ParseValue(string input)
        {
            int colonIndex = input.IndexOf(":");
            if (colonIndex >= 0 && colonIndex < input.Length)
            {
                return input.Substring(colonIndex + 1).Trim();
            }
            return null;
        }

        /// <summary>
        /// The base-class checks run here, after the entry has been fully read and any image
        /// downloaded. Each list is joined with single newlines, so ingredients ["1 egg", "",
        /// "milk"] become "1 egg\n\nmilk". The one-argument SaveRecipe call below goes to the
        /// inherited method, not to this overload.
        /// </summary>
        void SaveRecipe(Recipe recipe, List<string> ingredients, List<string> directions, List<string> notes, List<string> categories)
        {
            CheckForCancellation();
            CheckRecipeLimit();

            recipe.Ingredients = string.Join("\n", ingredients);
            recipe.Directions = string.Join("\n", directions);
            recipe.Notes = string.Join("\n", notes);

            // Add the categories
            foreach (string categoryName in categories)
            {
                AddCategoryToRecipe(categoryName, recipe);
            }

            // Save the recipe
            SaveRecipe(recipe);
            ProcessedRecipes++;
        }
    }
}
