/*
 * Resolves named Android string resources at run time so shared code can show localized UI text.
 * Every property and helper goes through GetString, which looks the key up in the application
 * context's resources on each read and caches nothing, so the text follows whatever configuration
 * is in effect at that moment. A key with no matching resource is logged, and the key itself is
 * returned as the display text. GetAisle and the two difficulty helpers convert between stored
 * English values and display text, and pass anything they do not recognize through unchanged.
 */
using System.Collections.Generic;
using System.Text;

namespace Paprika.Shared.Utils
{
	//not sure if binding these in XML is even possible, let alone doable,
	//so for now just grab the values as needed
	public class Localized
	{
		/// <summary>
		/// Central lookup used by every member below: resolves a resource name to an id in this
		/// app's package, then reads that id's text. The key must equal the resource name exactly
		/// as written. A miss does not stop the caller; it yields the key string. Because nothing
		/// is cached, each call repeats both the identifier search and the read.
		/// </summary>
		public static string GetString (string key)
		{
			// The process-wide application context is used rather than an Activity, so this works
			// from shared code with no UI object in hand. Fetching it on every call means the
			// current configuration is read each time.
			var context = global::Android.App.Application.Context;
			// GetIdentifier searches the package it is given, so passing the app's own package
			// name limits the search to this app's string resources.
			var packageName = context.PackageName;

			// Looking up by name at run time, instead of through generated resource constants,
			// means a misspelled key is not caught when compiling. It only shows up as a zero id
			// here.
			int stringResourceId =
				context.Resources.GetIdentifier (key, "string", packageName);

			// Zero is the value GetIdentifier returns when no resource has that name and type.
			// Real resource ids are never zero, so this check separates found from not found.
			if (stringResourceId == 0) {
				// Nothing records earlier failures, so a missing key is logged again on every
				// access. For example, a list that reads the same missing property for each row
				// logs once per row.
				Log.Error ("Unable to find a resource id for the key: " + key + ".");
				// The key doubles as fallback text. For example, a missing "SyncNow" resource
				// shows the literal "SyncNow" on screen instead of failing the call. In English
				// this can look like real text, so the log line is often the only sign the
				// resource is absent.
				return key;
			}
			// The text comes from the resources for the current configuration, so the same key can
			// give different text after a locale change without any change here.
			return context.GetString (stringResourceId);
		}

		/// <summary>
		/// Every property in this class has this shape. It has no setter and does a fresh GetString
		/// on each read, so store the result in a local when one label is used many times in a
		/// loop.
		/// </summary>
		public static string AllRecipes {
			get {
				return GetString ("AllRecipes");
			}
		}

		public static string MostRecent {
			get {
				return GetString ("MostRecent");
			}
		}

		public static string TopRated {
			get {
				return GetString ("TopRated");
			}
		}

		public static string Favorites {
			get {
				return GetString ("Favorites");
			}
		}

		public static string Uncategorized {
			get {
				return GetString ("Uncategorized");
			}
		}

		public static string Trash {
			get {
				return GetString ("Trash");
			}
		}

		/// <summary>
		/// The key is lowercase and must match a resource named exactly "to". A mismatch falls back
		/// to the bare word "to", which looks like valid English output and hides the problem
		/// outside the log.
		/// </summary>
		public static string to {
			get {
				return GetString ("to");
			}
		}

		/// <summary>
		/// The same lowercase rule applies here. When this resource is missing, the fallback "or"
		/// reads like a working translation in English builds.
		/// </summary>
		public static string or {
			get {
				return GetString ("or");
			}
		}

		/// <summary>
		/// This is one of four hour forms: long and short, plural and singular. This class never
		/// chooses among them; the caller decides by count and by style which property to read.
		/// </summary>
		public static string hours {
			get {
				return GetString ("hours");
			}
		}

		/// <summary>
		/// Singular long form. The code that has the number decides between singular and plural,
		/// for example 1 against 2 hours.
		/// </summary>
		public static string hour {
			get {
				return GetString ("hour");
			}
		}

		/// <summary>
		/// Short plural form. It is separate from the long form, so a translation can abbreviate
		/// differently or leave one of them unabbreviated.
		/// </summary>
		public static string hrs {
			get {
				return GetString ("hrs");
			}
		}

		public static string hr {
			get {
				return GetString ("hr");
			}
		}

		/// <summary>
		/// The minute forms mirror the hour set: long plural, long singular, short plural, short
		/// singular. Each has its own key, so each needs its own resource entry.
		/// </summary>
		public static string minutes {
			get {
				return GetString ("minutes");
			}
		}

		public static string minute {
			get {
				return GetString ("minute");
			}
		}

		public static string mins {
			get {
				return GetString ("mins");
			}
		}

		public static string min {
			get {
				return GetString ("min");
			}
		}

		/// <summary>
		/// The second forms follow the same four-way pattern as hours and minutes. A missing one
		/// falls back to its own key, such as "seconds".
		/// </summary>
		public static string seconds {
			get {
				return GetString ("seconds");
			}
		}

		public static string second {
			get {
				return GetString ("second");
			}
		}

		public static string secs {
			get {
				return GetString ("secs");
			}
		}

		public static string sec {
			get {
				return GetString ("sec");
			}
		}

		/// <summary>
		/// GetAisle's "Miscellaneous" case uses this same key, so the aisle name and this label
		/// always show the same text. Editing the resource changes both.
		/// </summary>
		public static string Miscellaneous {
			get {
				return GetString ("Miscellaneous");
			}
		}

		public static string MainMenu {
			get {
				return GetString ("MainMenu");
			}
		}

		public static string Browser {
			get {
				return GetString ("Browser");
			}
		}

		public static string Groceries {
			get {
				return GetString ("Groceries");
			}
		}

		public static string Meals {
			get {
				return GetString ("Meals");
			}
		}

		public static string Menus {
			get {
				return GetString ("Menus");
			}
		}

		public static string PinnedRecipes {
			get {
				return GetString ("PinnedRecipes");
			}
		}

		public static string Settings {
			get {
				return GetString ("Settings");
			}
		}

		public static string PaprikaCloudSync {
			get {
				return GetString ("PaprikaCloudSync");
			}
		}

		public static string ImportRecipes {
			get {
				return GetString ("ImportRecipes");
			}
		}

		public static string ExportRecipes {
			get {
				return GetString ("ExportRecipes");
			}
		}

		public static string LogIn {
			get {
				return GetString ("LogIn");
			}
		}

		public static string LoggingIn {
			get {
				return GetString ("LoggingIn");
			}
		}

		public static string PleaseEnterAnEmail {
			get {
				return GetString ("PleaseEnterAnEmail");
			}
		}

		public static string PleaseEnterAPassword {
			get {
				return GetString ("PleaseEnterAPassword");
			}
		}

		public static string ErrorLoggingIn {
			get {
				return GetString ("ErrorLoggingIn");
			}
		}

		public static string LogOut {
			get {
				return GetString ("LogOut");
			}
		}

		public static string ConfirmLogout {
			get {
				return GetString ("ConfirmLogout");
			}
		}

		public static string LoggedOut {
			get {
				return GetString ("LoggedOut");
			}
		}

		public static string LogOutSuccess {
			get {
				return GetString ("LogOutSuccess");
			}
		}

		public static string ThankYou {
			get {
				return GetString ("ThankYou");
			}
		}

		public static string ErrorCreatingAccount {
			get {
				return GetString ("ErrorCreatingAccount");
			}
		}

		public static string CreatingAccount {
			get {
				return GetString ("CreatingAccount");
			}
		}

		public static string YourAccountHasBeenCreated {
			get {
				return GetString ("YourAccountHasBeenCreated");
			}
		}

		public static string YouAreNowLoggedIn {
			get {
				return GetString ("YouAreNowLoggedIn");
			}
		}

		public static string PasswordTooShort {
			get {
				return GetString ("PasswordTooShort");
			}
		}

		public static string PasswordsDoNotMatch {
			get {
				return GetString ("PasswordsDoNotMatch");
			}
		}

		public static string EmailsDoNotMatch {
			get {
				return GetString ("EmailsDoNotMatch");
			}
		}

		public static string ChangingEmail {
			get {
				return GetString ("ChangingEmail");
			}
		}

		public static string EmailChanged {
			get {
				return GetString ("EmailChanged");
			}
		}

		public static string ChangeEmailInstructions {
			get {
				return GetString ("ChangeEmailInstructions");
			}
		}

		public static string ConfirmationEmailSent {
			get {
				return GetString ("ConfirmationEmailSent");
			}
		}

		public static string ResetPasswordInstructions {
			get {
				return GetString ("ResetPasswordInstructions");
			}
		}

		public static string ResettingPassword {
			get {
				return GetString ("ResettingPassword");
			}
		}

		public static string ErrorResettingPassword {
			get {
				return GetString ("ErrorResettingPassword");
			}
		}

		public static string CloudSyncOptional {
			get {
				return GetString ("CloudSyncOptional");
			}
		}

		public static string CloudSyncAlreadyHaveAccount {
			get {
				return GetString ("CloudSyncAlreadyHaveAccount");
			}
		}

		public static string CacheCleared {
			get {
				return GetString ("CacheCleared");
			}
		}

		public static string Syncing {
			get {
				return GetString ("Syncing");
			}
		}

		public static string SyncNow {
			get {
				return GetString ("SyncNow");
			}
		}

		public static string NewRecipe {
			get {
				return GetString ("NewRecipe");
			}
		}

		public static string NewCategory {
			get {
				return GetString ("NewCategory");
			}
		}

		public static string Edit {
			get {
				return GetString ("Edit");
			}
		}

		public static string EditGroceryItem {
			get {
				return GetString ("EditGroceryItem");
			}
		}

		public static string EditPantryItem {
			get {
				return GetString ("EditPantryItem");
			}
		}

		public static string NewGroceryList {
			get {
				return GetString ("NewGroceryList");
			}
		}

		public static string NewAisle {
			get {
				return GetString ("NewAisle");
			}
		}

		public static string AddMeal {
			get {
				return GetString ("AddMeal");
			}
		}

		public static string EditMeal {
			get {
				return GetString ("EditMeal");
			}
		}

		public static string MealType {
			get {
				return GetString ("MealType");
			}
		}

		public static string AddMenu {
			get {
				return GetString ("AddMenu");
			}
		}

		public static string Copy {
			get {
				return GetString ("Copy");
			}
		}

		public static string Paste {
			get {
				return GetString ("Paste");
			}
		}

		public static string ChooseDate {
			get {
				return GetString ("ChooseDate");
			}
		}

		/// <summary>
		/// The getter returns the resource text as stored. Nothing here inserts a version value, so
		/// any filling in of a number is up to the code that reads it.
		/// </summary>
		public static string PaprikaVersionNumber {
			get {
				return GetString ("PaprikaVersionNumber");
			}
		}

		/// <summary>
		/// If this resource is missing, the fallback is the key "None", which matches the English
		/// word. Only the log shows the difference.
		/// </summary>
		public static string None {
			get {
				return GetString ("None");
			}
		}

		public static string FormatText {
			get {
				return GetString ("FormatText");
			}
		}

		public static string Recipes {
			get {
				return GetString ("Recipes");
			}
		}

		public static string Categories {
			get {
				return GetString ("Categories");
			}
		}

		public static string Name {
			get {
				return GetString ("Name");
			}
		}

		public static string Ingredients {
			get {
				return GetString ("Ingredients");
			}
		}

		public static string Directions {
			get {
				return GetString ("Directions");
			}
		}

		public static string Notes {
			get {
				return GetString ("Notes");
			}
		}

		public static string Nutrition {
			get {
				return GetString ("Nutrition");
			}
		}

		public static string Description {
			get {
				return GetString ("Description");
			}
		}

		public static string PrepTime {
			get {
				return GetString ("PrepTime");
			}
		}

		public static string CookTime {
			get {
				return GetString ("CookTime");
			}
		}

		public static string TotalTime {
			get {
				return GetString ("TotalTime");
			}
		}

		/// <summary>
		/// This is the label for the difficulty field. The values Easy, Medium and Hard are
		/// separate keys, and the difficulty helpers near the end of the class use them.
		/// </summary>
		public static string Difficulty {
			get {
				return GetString ("Difficulty");
			}
		}

		public static string Servings {
			get {
				return GetString ("Servings");
			}
		}

		public static string Source {
			get {
				return GetString ("Source");
			}
		}

		public static string SourceUrl {
			get {
				return GetString ("SourceUrl");
			}
		}

		public static string Rating {
			get {
				return GetString ("Rating");
			}
		}

		public static string LastPrepared {
			get {
				return GetString ("LastPrepared");
			}
		}

		public static string Scale {
			get {
				return GetString ("Scale");
			}
		}

		public static string Scaled {
			get {
				return GetString ("Scaled");
			}
		}

		public static string Units {
			get {
				return GetString ("Units");
			}
		}

		public static string ScaleAndConvert {
			get {
				return GetString ("ScaleAndConvert");
			}
		}

		/// <summary>
		/// This and the next two properties are unit-system choices. Each needs its own resource;
		/// the key "StandardUS" carries no spaces, so its fallback text would show run together.
		/// </summary>
		public static string Default {
			get {
				return GetString ("Default");
			}
		}

		public static string Metric {
			get {
				return GetString ("Metric");
			}
		}

		public static string StandardUS {
			get {
				return GetString ("StandardUS");
			}
		}

		public static string Email {
			get {
				return GetString ("Email");
			}
		}

		public static string Pantry {
			get {
				return GetString ("Pantry");
			}
		}

		public static string MenuDayNumber {
			get {
				return GetString ("MenuDayNumber");
			}
		}

		public static string Day {
			get {
				return GetString ("Day");
			}
		}

		public static string Close {
			get {
				return GetString ("Close");
			}
		}

		public static string Next {
			get {
				return GetString ("Next");
			}
		}

		public static string Previous {
			get {
				return GetString ("Previous");
			}
		}

		public static string Back {
			get {
				return GetString ("Back");
			}
		}

		public static string FileNotRecognized {
			get {
				return GetString ("FileNotRecognized");
			}
		}

		public static string FileNotFound {
			get {
				return GetString ("FileNotFound");
			}
		}

		public static string PleaseChoose {
			get {
				return GetString ("PleaseChoose");
			}
		}

		public static string PleaseChooseTheFileFormat {
			get {
				return GetString ("PleaseChooseTheFileFormat");
			}
		}

		public static string NoRecipesImported {
			get {
				return GetString ("NoRecipesImported");
			}
		}

		/// <summary>
		/// The fallback here is "OK", which is also common English button text. A missing resource
		/// in this dialog label would go unnoticed in English UI.
		/// </summary>
		public static string OK {
			get {
				return GetString ("OK");
			}
		}

		public static string Cancel {
			get {
				return GetString ("Cancel");
			}
		}

		public static string Error {
			get {
				return GetString ("Error");
			}
		}

		public static string Done {
			get {
				return GetString ("Done");
			}
		}

		public static string Yes {
			get {
				return GetString ("Yes");
			}
		}

		public static string No {
			get {
				return GetString ("No");
			}
		}

		public static string Discard {
			get {
				return GetString ("Discard");
			}
		}

		public static string DiscardChanges {
			get {
				return GetString ("DiscardChanges");
			}
		}

		public static string LearnMore {
			get {
				return GetString ("LearnMore");
			}
		}

		public static string RecipeInTrash {
			get {
				return GetString ("RecipeInTrash");
			}
		}

		public static string Retry {
			get {
				return GetString ("Retry");
			}
		}

		public static string Insert {
			get {
				return GetString ("Insert");
			}
		}

		public static string Import {
			get {
				return GetString ("Import");
			}
		}

		public static string ImportInstructions {
			get {
				return GetString ("ImportInstructions");
			}
		}

		public static string ImportConfirmation {
			get {
				return GetString ("ImportConfirmation");
			}
		}

		public static string ImportingRecipes {
			get {
				return GetString ("ImportingRecipes");
			}
		}

		public static string ImportSuccessMessage {
			get {
				return GetString ("ImportSuccessMessage");
			}
		}

		public static string ImportComplete {
			get {
				return GetString ("ImportComplete");
			}
		}

		public static string ImportFailed {
			get {
				return GetString ("ImportFailed");
			}
		}

		public static string ImportCancelled {
			get {
				return GetString ("ImportCancelled");
			}
		}

		public static string NoExternalStoragePermission {
			get {
				return GetString ("NoExternalStoragePermission");
			}
		}

		/// <summary>
		/// The text is returned as stored, with no arguments applied. Callers that put counts into
		/// it must supply them with their own formatting call.
		/// </summary>
		public static string NumImportedAndTotal {
			get {
				return GetString ("NumImportedAndTotal");
			}
		}

		/// <summary>
		/// Like the other count-related keys, this getter only fetches the text. Any number shown
		/// with it is inserted elsewhere.
		/// </summary>
		public static string NumImported {
			get {
				return GetString ("NumImported");
			}
		}

		public static string NumExportedAndTotal {
			get {
				return GetString ("NumExportedAndTotal");
			}
		}

		public static string NumExported {
			get {
				return GetString ("NumExported");
			}
		}

		public static string NumSelected {
			get {
				return GetString ("NumSelected");
			}
		}

		/// <summary>
		/// This getter takes no parameters and applies none; its text reaches the caller as stored.
		/// A missing resource makes the caller format the literal key, which has no placeholders.
		/// </summary>
		public static string DuplicatesSkippedFmt {
			get {
				return GetString ("DuplicatesSkippedFmt");
			}
		}

		/// <summary>
		/// The same rule as the other keys ending in "Fmt" applies: the text is raw here, and the
		/// caller supplies any format arguments.
		/// </summary>
		public static string RecipesUpdatedFmt {
			get {
				return GetString ("RecipesUpdatedFmt");
			}
		}

		public static string ExportComplete {
			get {
				return GetString ("ExportComplete");
			}
		}

		public static string ExportError {
			get {
				return GetString ("ExportError");
			}
		}

		public static string ExportCancelled {
			get {
				return GetString ("ExportCancelled");
			}
		}

		public static string ExportingRecipes {
			get {
				return GetString ("ExportingRecipes");
			}
		}

		public static string ExportSuccessMessage {
			get {
				return GetString ("ExportSuccessMessage");
			}
		}

		public static string InvalidFilename {
			get {
				return GetString ("InvalidFilename");
			}
		}

		public static string FileExistsError {
			get {
				return GetString ("FileExistsError");
			}
		}

		public static string DirectoryExistsError {
			get {
				return GetString ("DirectoryExistsError");
			}
		}

		public static string PinRecipe {
			get {
				return GetString ("PinRecipe");
			}
		}

		public static string UnpinRecipe {
			get {
				return GetString ("UnpinRecipe");
			}
		}

		public static string HTML {
			get {
				return GetString ("HTML");
			}
		}

		public static string PaprikaRecipeFormat {
			get {
				return GetString ("PaprikaRecipeFormat");
			}
		}

		public static string NoRecipes {
			get {
				return GetString ("NoRecipes");
			}
		}

		public static string SearchIn {
			get {
				return GetString ("SearchIn");
			}
		}

		public static string SearchingIn {
			get {
				return GetString ("SearchingIn");
			}
		}

		public static string SearchOptions {
			get {
				return GetString ("SearchOptions");
			}
		}

		public static string RecipeNotFound {
			get {
				return GetString ("RecipeNotFound");
			}
		}

		/// <summary>
		/// The text is fetched as stored. Combining it with an actual recipe name, if the resource
		/// calls for that, happens in calling code.
		/// </summary>
		public static string RecipeNameCopy {
			get {
				return GetString ("RecipeNameCopy");
			}
		}

		public static string AnyCategory {
			get {
				return GetString ("AnyCategory");
			}
		}

		public static string AllCategories {
			get {
				return GetString ("AllCategories");
			}
		}

		public static string NoSearchResults {
			get {
				return GetString ("NoSearchResults");
			}
		}

		public static string AddRecipeInstruction {
			get {
				return GetString ("AddRecipeInstruction");
			}
		}

		public static string CancelSearch {
			get {
				return GetString ("CancelSearch");
			}
		}

		public static string BrowseForRecipes {
			get {
				return GetString ("BrowseForRecipes");
			}
		}

		public static string NoPantryItems {
			get {
				return GetString ("NoPantryItems");
			}
		}

		public static string AddPantryItemInstruction {
			get {
				return GetString ("AddPantryItemInstruction");
			}
		}

		/// <summary>
		/// This is a separate key from the plain instruction above it. This class does not detect
		/// the platform, so the caller decides which of the two variants to read.
		/// </summary>
		public static string AddPantryItemInstructionDesktop {
			get {
				return GetString ("AddPantryItemInstructionDesktop");
			}
		}

		public static string NoGroceryItems {
			get {
				return GetString ("NoGroceryItems");
			}
		}

		public static string AddGroceryItemInstruction {
			get {
				return GetString ("AddGroceryItemInstruction");
			}
		}

		/// <summary>
		/// This pairs with the grocery instruction above it in the same way: two independent
		/// resources, with the caller choosing one.
		/// </summary>
		public static string AddGroceryItemInstructionDesktop {
			get {
				return GetString ("AddGroceryItemInstructionDesktop");
			}
		}

		public static string NoIngredients {
			get {
				return GetString ("NoIngredients");
			}
		}

		public static string NoMenuSelected {
			get {
				return GetString ("NoMenuSelected");
			}
		}

		public static string PleaseSelectAMenu {
			get {
				return GetString ("PleaseSelectAMenu");
			}
		}

		public static string SortBy {
			get {
				return GetString ("SortBy");
			}
		}

		public static string View {
			get {
				return GetString ("View");
			}
		}

		public static string List {
			get {
				return GetString ("List");
			}
		}

		public static string Grid {
			get {
				return GetString ("Grid");
			}
		}

		public static string Aisle {
			get {
				return GetString ("Aisle");
			}
		}

		public static string Recipe {
			get {
				return GetString ("Recipe");
			}
		}

		public static string EntireGroceryList {
			get {
				return GetString ("EntireGroceryList");
			}
		}

		public static string MyItems {
			get {
				return GetString ("MyItems");
			}
		}

		public static string AddTo {
			get {
				return GetString ("AddTo");
			}
		}

		public static string Note {
			get {
				return GetString ("Note");
			}
		}

		public static string Menu {
			get {
				return GetString ("Menu");
			}
		}

		public static string ChooseRecipe {
			get {
				return GetString ("ChooseRecipe");
			}
		}

		public static string ChooseMenu {
			get {
				return GetString ("ChooseMenu");
			}
		}

		public static string TimesUp {
			get {
				return GetString ("TimesUp");
			}
		}

		public static string DateAdded {
			get {
				return GetString ("DateAdded");
			}
		}

		public static string ExpirationDate {
			get {
				return GetString ("ExpirationDate");
			}
		}

		public static string InStock {
			get {
				return GetString ("InStock");
			}
		}

		public static string OutOfStock {
			get {
				return GetString ("OutOfStock");
			}
		}

		public static string Expired {
			get {
				return GetString ("Expired");
			}
		}

		public static string Expires {
			get {
				return GetString ("Expires");
			}
		}

		public static string ExpiresToday {
			get {
				return GetString ("ExpiresToday");
			}
		}

		public static string ExpiresThisWeek {
			get {
				return GetString ("ExpiresThisWeek");
			}
		}

		public static string ExpiresThisMonth {
			get {
				return GetString ("ExpiresThisMonth");
			}
		}

		public static string ExpiresAfterThisMonth {
			get {
				return GetString ("ExpiresAfterThisMonth");
			}
		}

		public static string NoExpirationDate {
			get {
				return GetString ("NoExpirationDate");
			}
		}

		public static string PurchasedToday {
			get {
				return GetString ("PurchasedToday");
			}
		}

		public static string PurchasedThisWeek {
			get {
				return GetString ("PurchasedThisWeek");
			}
		}

		public static string PurchasedThisMonth {
			get {
				return GetString ("PurchasedThisMonth");
			}
		}

		public static string PurchasedBeforeThisMonth {
			get {
				return GetString ("PurchasedBeforeThisMonth");
			}
		}

		public static string NoPurchasedDate {
			get {
				return GetString ("NoPurchasedDate");
			}
		}

		public static string Purchased {
			get {
				return GetString ("Purchased");
			}
		}

		public static string Show {
			get {
				return GetString ("Show");
			}
		}

		public static string All {
			get {
				return GetString ("All");
			}
		}

		public static string Bought {
			get {
				return GetString ("Bought");
			}
		}

		public static string ToBuy {
			get {
				return GetString ("ToBuy");
			}
		}

		public static string Filters {
			get {
				return GetString ("Filters");
			}
		}

		public static string ClearGroceryList {
			get {
				return GetString ("ClearGroceryList");
			}
		}

		public static string ConfirmClearGroceryList {
			get {
				return GetString ("ConfirmClearGroceryList");
			}
		}

		public static string ClearAllItems {
			get {
				return GetString ("ClearAllItems");
			}
		}

		public static string ClearPurchased {
			get {
				return GetString ("ClearPurchased");
			}
		}

		public static string MoveItems {
			get {
				return GetString ("MoveItems");
			}
		}

		public static string ConfirmMoveItems {
			get {
				return GetString ("ConfirmMoveItems");
			}
		}

		public static string MoveToPantry {
			get {
				return GetString ("MoveToPantry");
			}
		}

		public static string MoveAllItems {
			get {
				return GetString ("MoveAllItems");
			}
		}

		public static string MovePurchased {
			get {
				return GetString ("MovePurchased");
			}
		}

		public static string MoveToGroceryList {
			get {
				return GetString ("MoveToGroceryList");
			}
		}

		public static string MoveExpired {
			get {
				return GetString ("MoveExpired");
			}
		}

		public static string MoveOutOfStock {
			get {
				return GetString ("MoveOutOfStock");
			}
		}

		public static string EntireDay {
			get {
				return GetString ("EntireDay");
			}
		}

		public static string EntireWeek {
			get {
				return GetString ("EntireWeek");
			}
		}

		public static string EntireMonth {
			get {
				return GetString ("EntireMonth");
			}
		}

		public static string SelectedMeals {
			get {
				return GetString ("SelectedMeals");
			}
		}

		public static string Duplicate {
			get {
				return GetString ("Duplicate");
			}
		}

		public static string OpenRecipe {
			get {
				return GetString ("OpenRecipe");
			}
		}

		public static string AddToGroceryList {
			get {
				return GetString ("AddToGroceryList");
			}
		}

		public static string AddToMealPlanner {
			get {
				return GetString ("AddToMealPlanner");
			}
		}

		public static string AddToFavorites {
			get {
				return GetString ("AddToFavorites");
			}
		}

		public static string RemoveFromFavorites {
			get {
				return GetString ("RemoveFromFavorites");
			}
		}

		public static string Export {
			get {
				return GetString ("Export");
			}
		}

		public static string UndoDelete {
			get {
				return GetString ("UndoDelete");
			}
		}

		public static string Print {
			get {
				return GetString ("Print");
			}
		}

		/// <summary>
		/// The singular and plural variants are separate keys. The caller must pick by count, for
		/// example singular for 1 and plural for 0 or 2, since this getter has no count to look at.
		/// </summary>
		public static string NumRecipesSingular {
			get {
				return GetString ("NumRecipesSingular");
			}
		}

		public static string NumRecipesPlural {
			get {
				return GetString ("NumRecipesPlural");
			}
		}

		public static string NumRecipesAttachedSingular {
			get {
				return GetString ("NumRecipesAttachedSingular");
			}
		}

		public static string NumRecipesAttachedPlural {
			get {
				return GetString ("NumRecipesAttachedPlural");
			}
		}

		/// <summary>
		/// The text is read like any other key. A missing resource falls back to the long key name,
		/// which would show as one unbroken word.
		/// </summary>
		public static string NumRecipesAttachedInstruction {
			get {
				return GetString ("NumRecipesAttachedInstruction");
			}
		}

		public static string Never {
			get {
				return GetString ("Never");
			}
		}

		public static string Success {
			get {
				return GetString ("Success");
			}
		}

		public static string EmptyTrash {
			get {
				return GetString ("EmptyTrash");
			}
		}

		public static string EmptyTrashConfirm {
			get {
				return GetString ("EmptyTrashConfirm");
			}
		}

		public static string EmptyTrashWarning {
			get {
				return GetString ("EmptyTrashWarning");
			}
		}

		public static string Empty {
			get {
				return GetString ("Empty");
			}
		}

		public static string Delete {
			get {
				return GetString ("Delete");
			}
		}

		public static string ConfirmDeleteItem {
			get {
				return GetString ("ConfirmDeleteItem");
			}
		}

		public static string ConfirmDeleteMultipleItems {
			get {
				return GetString ("ConfirmDeleteMultipleItems");
			}
		}

		public static string ConfirmDeleteGroceryItem {
			get {
				return GetString ("ConfirmDeleteGroceryItem");
			}
		}

		public static string ConfirmDeleteGroceryItems {
			get {
				return GetString ("ConfirmDeleteGroceryItems");
			}
		}

		public static string MealPlan {
			get {
				return GetString ("MealPlan");
			}
		}

		public static string ThisMenuIsEmpty {
			get {
				return GetString ("ThisMenuIsEmpty");
			}
		}

		public static string LastSynced {
			get {
				return GetString ("LastSynced");
			}
		}

		public static string SetUpSync {
			get {
				return GetString ("SetUpSync");
			}
		}

		public static string SyncError {
			get {
				return GetString ("SyncError");
			}
		}

		/// <summary>
		/// This and the next three properties are meal-type labels. Unlike aisles and difficulties,
		/// this class has no helper that maps stored meal values to them.
		/// </summary>
		public static string Breakfast {
			get {
				return GetString ("Breakfast");
			}
		}

		public static string Lunch {
			get {
				return GetString ("Lunch");
			}
		}

		public static string Dinner {
			get {
				return GetString ("Dinner");
			}
		}

		/// <summary>
		/// GetAisle's "Snacks" case reads this same key, so the meal label and the aisle name share
		/// one translation.
		/// </summary>
		public static string Snacks {
			get {
				return GetString ("Snacks");
			}
		}

		/// <summary>
		/// This and the following color names are plain lookups. Each fallback is the English color
		/// word, so a missing resource is hard to spot in English builds.
		/// </summary>
		public static string Red {
			get {
				return GetString ("Red");
			}
		}

		public static string Orange {
			get {
				return GetString ("Orange");
			}
		}

		public static string Yellow {
			get {
				return GetString ("Yellow");
			}
		}

		public static string Green {
			get {
				return GetString ("Green");
			}
		}

		public static string Blue {
			get {
				return GetString ("Blue");
			}
		}

		public static string Purple {
			get {
				return GetString ("Purple");
			}
		}

		public static string Teal {
			get {
				return GetString ("Teal");
			}
		}

		public static string Brown {
			get {
				return GetString ("Brown");
			}
		}

		public static string Grey {
			get {
				return GetString ("Grey");
			}
		}

		public static string Black {
			get {
				return GetString ("Black");
			}
		}

		public static string InvalidOrExpiredCredentialsError {
			get {
				return GetString ("InvalidOrExpiredCredentialsError");
			}
		}

		public static string ServerMaintenanceError {
			get {
				return GetString ("ServerMaintenanceError");
			}
		}

		public static string Photos {
			get {
				return GetString ("Photos");
			}
		}

		public static string NumPhotosSingular {
			get {
				return GetString ("NumPhotosSingular");
			}
		}

		public static string NumPhotosPlural {
			get {
				return GetString ("NumPhotosPlural");
			}
		}

		public static string Camera {
			get {
				return GetString ("Camera");
			}
		}

		public static string PhotoLibrary {
			get {
				return GetString ("PhotoLibrary");
			}
		}

		public static string Clipboard {
			get {
				return GetString ("Clipboard");
			}
		}

		/// <summary>
		/// The text comes back unformatted, like every other getter here. Photo counts or similar
		/// values are filled in by the caller.
		/// </summary>
		public static string DownloadingPhotosFmt {
			get {
				return GetString ("DownloadingPhotosFmt");
			}
		}

		public static string DownloadedPhotosFmt {
			get {
				return GetString ("DownloadedPhotosFmt");
			}
		}

		/// <summary>
		/// This is the error counterpart to the download progress keys above. Its text is also
		/// returned raw for the caller to format.
		/// </summary>
		public static string ErroredPhotosFmt {
			get {
				return GetString ("ErroredPhotosFmt");
			}
		}

		public static string Downloading {
			get {
				return GetString ("Downloading");
			}
		}

		public static string ChooseThumbnail {
			get {
				return GetString ("ChooseThumbnail");
			}
		}

		public static string DeleteThumbnail {
			get {
				return GetString ("DeleteThumbnail");
			}
		}

		public static string ChangeThumbInstructions {
			get {
				return GetString ("ChangeThumbInstructions");
			}
		}

		public static string PhotosNotDownloadedAlert {
			get {
				return GetString ("PhotosNotDownloadedAlert");
			}
		}

		public static string Warning {
			get {
				return GetString ("Warning");
			}
		}

		public static string Continue {
			get {
				return GetString ("Continue");
			}
		}

		public static string LogInPhotos {
			get {
				return GetString ("LogInPhotos");
			}
		}

		public static string PhotoError {
			get {
				return GetString ("PhotoError");
			}
		}

		public static string NotAnImage {
			get {
				return GetString ("NotAnImage");
			}
		}

		public static string NoRecipePhotos {
			get {
				return GetString ("NoRecipePhotos");
			}
		}

		public static string AddMarkdownPhotoInstructions {
			get {
				return GetString ("AddMarkdownPhotoInstructions");
			}
		}

		public static string AddPhotoInstructions {
			get {
				return GetString ("AddPhotoInstructions");
			}
		}

		public static string Download {
			get {
				return GetString ("Download");
			}
		}

		public static string Save {
			get {
				return GetString ("Save");
			}
		}

		public static string Reset {
			get {
				return GetString ("Reset");
			}
		}

		public static string AddPhotoToRecipe {
			get {
				return GetString ("AddPhotoToRecipe");
			}
		}

		public static string CopyPhotoToClipboard {
			get {
				return GetString ("CopyPhotoToClipboard");
			}
		}

		public static string SaveToPhotoLibrary {
			get {
				return GetString ("SaveToPhotoLibrary");
			}
		}

		public static string SavePhoto {
			get {
				return GetString ("SavePhoto");
			}
		}

		public static string PaprikaHome {
			get {
				return GetString ("PaprikaHome");
			}
		}

		public static string Load {
			get {
				return GetString ("Load");
			}
		}

		public static string GoogleAmpInstructions {
			get {
				return GetString ("GoogleAmpInstructions");
			}
		}

		public static string ErrorProcessingRecipeDesc {
			get {
				return GetString ("ErrorProcessingRecipeDesc");
			}
		}

		public static string ErrorProcessingRecipe {
			get {
				return GetString ("ErrorProcessingRecipe");
			}
		}

		public static string IncorrectBrowserDownload {
			get {
				return GetString ("IncorrectBrowserDownload");
			}
		}

		public static string EditBookmarks {
			get {
				return GetString ("EditBookmarks");
			}
		}

		public static string NewBookmark {
			get {
				return GetString ("NewBookmark");
			}
		}

		public static string AddBookmark {
			get {
				return GetString ("AddBookmark");
			}
		}

		public static string Bold {
			get {
				return GetString ("Bold");
			}
		}

		public static string Italic {
			get {
				return GetString ("Italic");
			}
		}

		public static string AddLink {
			get {
				return GetString ("AddLink");
			}
		}

		public static string AddPhoto {
			get {
				return GetString ("AddPhoto");
			}
		}

		public static string AddRecipe {
			get {
				return GetString ("AddRecipe");
			}
		}

		public static string Help {
			get {
				return GetString ("Help");
			}
		}

		/// <summary>
		/// Snake_case key; it must match a resource declared with exactly these underscores. The
		/// property name keeps the same spelling, but only the quoted string matters to the lookup.
		/// </summary>
		public static string bold_and_italic {
			get {
				return GetString ("bold_and_italic");
			}
		}

		/// <summary>
		/// Another snake_case key. Renaming the property is harmless to the lookup; changing the
		/// quoted string requires renaming the resource to match.
		/// </summary>
		public static string recipe_link_note {
			get {
				return GetString ("recipe_link_note");
			}
		}

		public static string photo_link_note {
			get {
				return GetString ("photo_link_note");
			}
		}

		public static string RecipeName {
			get {
				return GetString ("RecipeName");
			}
		}

		public static string RecipeFormatting {
			get {
				return GetString ("RecipeFormatting");
			}
		}

		public static string FullPage {
			get {
				return GetString ("FullPage");
			}
		}

		public static string IndexCards {
			get {
				return GetString ("IndexCards");
			}
		}

		public static string IndexCardSheets {
			get {
				return GetString ("IndexCardSheets");
			}
		}

		public static string Landscape {
			get {
				return GetString ("Landscape");
			}
		}

		public static string Portrait {
			get {
				return GetString ("Portrait");
			}
		}

		public static string TinyFont {
			get {
				return GetString ("TinyFont");
			}
		}

		public static string SmallFont {
			get {
				return GetString ("SmallFont");
			}
		}

		public static string MediumFont {
			get {
				return GetString ("MediumFont");
			}
		}

		public static string LargeFont {
			get {
				return GetString ("LargeFont");
			}
		}

		public static string ExtraLargeFont {
			get {
				return GetString ("ExtraLargeFont");
			}
		}

		/// <summary>
		/// Only the stored text is returned. Any margin value shown with it is supplied by the code
		/// that reads this property.
		/// </summary>
		public static string InchMargins {
			get {
				return GetString ("InchMargins");
			}
		}

		public static string Processing {
			get {
				return GetString ("Processing");
			}
		}

		public static string Untitled {
			get {
				return GetString ("Untitled");
			}
		}

		public static string Timers {
			get {
				return GetString ("Timers");
			}
		}

		public static string Timer {
			get {
				return GetString ("Timer");
			}
		}

		public static string EditTimer {
			get {
				return GetString ("EditTimer");
			}
		}

		public static string AddTimer {
			get {
				return GetString ("AddTimer");
			}
		}

		public static string MyGroceryList {
			get {
				return GetString ("MyGroceryList");
			}
		}

		public static string AddAllItems {
			get {
				return GetString ("AddAllItems");
			}
		}

		public static string AddSelectedItems {
			get {
				return GetString ("AddSelectedItems");
			}
		}

		public static string EditItem {
			get {
				return GetString ("EditItem");
			}
		}

		public static string AddItem {
			get {
				return GetString ("AddItem");
			}
		}

		public static string Share {
			get {
				return GetString ("Share");
			}
		}

		public static string ShareLink {
			get {
				return GetString ("ShareLink");
			}
		}

		public static string ShareFile {
			get {
				return GetString ("ShareFile");
			}
		}

		public static string ShareText {
			get {
				return GetString ("ShareText");
			}
		}

		/// <summary>
		/// This is a message string only. Nothing in this class checks purchases; the text is
		/// fetched by name like the rest.
		/// </summary>
		public static string UnableToFindExistingPurchase {
			get {
				return GetString ("UnableToFindExistingPurchase");
			}
		}

		public static string PurchaseHasBeenRefunded {
			get {
				return GetString ("PurchaseHasBeenRefunded");
			}
		}

		public static string Price {
			get {
				return GetString ("Price");
			}
		}

		public static string DiscountedUpgradePrice {
			get {
				return GetString ("DiscountedUpgradePrice");
			}
		}

		public static string PaprikaCloudSyncUnavailable {
			get {
				return GetString ("PaprikaCloudSyncUnavailable");
			}
		}

		public static string ReachedRecipeLimit {
			get {
				return GetString ("ReachedRecipeLimit");
			}
		}

		public static string Automatically {
			get {
				return GetString ("Automatically");
			}
		}

		public static string Manually {
			get {
				return GetString ("Manually");
			}
		}

		public static string WiFiOnly {
			get {
				return GetString ("WiFiOnly");
			}
		}

		public static string SendBugReport {
			get {
				return GetString ("SendBugReport");
			}
		}

		public static string SendBugReportInstructions {
			get {
				return GetString ("SendBugReportInstructions");
			}
		}

		public static string Send {
			get {
				return GetString ("Send");
			}
		}

		public static string EmailNotConfigured {
			get {
				return GetString ("EmailNotConfigured");
			}
		}

		public static string EmailNotConfiguredDetail {
			get {
				return GetString ("EmailNotConfiguredDetail");
			}
		}

		public static string EmailSent {
			get {
				return GetString ("EmailSent");
			}
		}

		public static string Pause {
			get {
				return GetString ("Pause");
			}
		}

		public static string Resume {
			get {
				return GetString ("Resume");
			}
		}

		public static string Start {
			get {
				return GetString ("Start");
			}
		}

		public static string SoftwareUpdate {
			get {
				return GetString ("SoftwareUpdate");
			}
		}

		public static string BuyLicenseKey {
			get {
				return GetString ("BuyLicenseKey");
			}
		}

		public static string BuyLicenseKeyOnline {
			get {
				return GetString ("BuyLicenseKeyOnline");
			}
		}

		public static string AlreadyHaveLicenseKey {
			get {
				return GetString ("AlreadyHaveLicenseKey");
			}
		}

		public static string UpdateDownloadError {
			get {
				return GetString ("UpdateDownloadError");
			}
		}

		public static string UpdateInstallError {
			get {
				return GetString ("UpdateInstallError");
			}
		}

		public static string AvailableVersionInfo {
			get {
				return GetString ("AvailableVersionInfo");
			}
		}

		public static string UnableCheckUpdates {
			get {
				return GetString ("UnableCheckUpdates");
			}
		}

		public static string NoAvailableUpdates {
			get {
				return GetString ("NoAvailableUpdates");
			}
		}

		public static string TrialVersion {
			get {
				return GetString ("TrialVersion");
			}
		}

		public static string RegisteredTo {
			get {
				return GetString ("RegisteredTo");
			}
		}

		public static string DeactivateLicense {
			get {
				return GetString ("DeactivateLicense");
			}
		}

		public static string ConfirmDeactivateLicense {
			get {
				return GetString ("ConfirmDeactivateLicense");
			}
		}

		public static string UnlockFullVersion {
			get {
				return GetString ("UnlockFullVersion");
			}
		}

		public static string UnableToVerifyLicense {
			get {
				return GetString ("UnableToVerifyLicense");
			}
		}

		public static string YourLicenseKeyHasBeenDeactivated {
			get {
				return GetString ("YourLicenseKeyHasBeenDeactivated");
			}
		}

		/// <summary>
		/// The key is long and mixed-case, so its fallback would show as one run-together
		/// identifier if the resource were missing.
		/// </summary>
		public static string PaprikaIsAvailableForiOSMacOSAndroid {
			get {
				return GetString ("PaprikaIsAvailableForiOSMacOSAndroid");
			}
		}

		public static string OtherAppsSync {
			get {
				return GetString ("OtherAppsSync");
			}
		}

		/// <summary>
		/// This is plain text, like the other getters. Reading it does not restart anything.
		/// </summary>
		public static string PleaseRestartTheApp {
			get {
				return GetString ("PleaseRestartTheApp");
			}
		}

		/// <summary>
		/// Turns a stored English aisle name into display text. Stored names contain spaces and
		/// commas, so each case maps to a resource key with those removed. Any other value, such as
		/// a user-created aisle, comes back unchanged. No reverse mapping exists here, so the
		/// display text this returns cannot be turned back into the stored name by this class.
		/// </summary>
		public static string GetAisle(string aisle)
		{
			// The string switch compares exactly and is case-sensitive. For example, "Baking
			// Goods" reads the "BakingGoods" resource, but "baking goods" matches no case and is
			// returned as given. A null aisle matches no case and reaches the default.
			switch (aisle)
			{
				// The case order has no effect on the result. C# rejects duplicate case labels
				// when compiling, so each stored name maps to at most one key.
				case "Baby Products":
					return GetString("BabyProducts");
				case "Bakery":
					return GetString("Bakery");
				case "Baking Goods":
					return GetString("BakingGoods");
				case "Breads and Cereals":
					return GetString("BreadsAndCereals");
				case "Beverages":
					return GetString("Beverages");
				// Both commas and spaces are dropped when forming the key: "Beer, Wine and
				// Spirits" becomes "BeerWineAndSpirits". A resource named any other way falls back
				// to that key text.
				case "Beer, Wine and Spirits":
					return GetString("BeerWineAndSpirits");
				case "Canned and Jar Goods":
					return GetString("CannedAndJarGoods");
				case "Cleaning Supplies":
					return GetString("CleaningSupplies");
				case "Dairy":
					return GetString("Dairy");
				case "Deli":
					return GetString("Deli");
				case "Frozen Foods":
					return GetString("FrozenFoods");
				case "Health and Beauty":
					return GetString("HealthAndBeauty");
				case "Home and Garden":
					return GetString("HomeAndGarden");
				case "International Cuisine":
					return GetString("InternationalCuisine");
				case "Meat":
					return GetString("Meat");
				// This key is shared with the Miscellaneous property, so both give identical text.
				case "Miscellaneous":
					return GetString("Miscellaneous");
				case "Oils and Dressings":
					return GetString("OilsAndDressings");
				// The same punctuation rule as the other comma case applies: "Pasta, Rice and
				// Beans" reads the "PastaRiceAndBeans" resource.
				case "Pasta, Rice and Beans":
					return GetString("PastaRiceAndBeans");
				case "Pet Products":
					return GetString("PetProducts");
				case "Produce":
					return GetString("Produce");
				case "Sauces and Condiments":
					return GetString("SaucesAndCondiments");
				case "Spices and Seasonings":
					return GetString("SpicesAndSeasonings");
				case "Seafood":
					return GetString("Seafood");
				// This key is shared with the Snacks meal-type property, so the aisle and the meal
				// label always show the same translation.
				case "Snacks":
					return GetString("Snacks");
				// Unknown names pass through untouched, including null, empty strings and
				// different casing. Custom aisles therefore show as the user typed them.
				default:
					return aisle;
			}
		}

		/// <summary>
		/// Both difficulty helpers below read this property, so its key controls the round trip
		/// between stored and displayed difficulty.
		/// </summary>
		public static string Easy {
			get {
				return GetString ("Easy");
			}
		}

		/// <summary>
		/// This is used by both difficulty helpers in the same way as Easy. A missing resource
		/// returns "Medium", which still round-trips because the fallback equals the stored value.
		/// </summary>
		public static string Medium {
			get {
				return GetString ("Medium");
			}
		}

		/// <summary>
		/// This is the third value the difficulty helpers recognize. Its resource is fetched fresh
		/// on every comparison that uses it.
		/// </summary>
		public static string Hard {
			get {
				return GetString ("Hard");
			}
		}

		/// <summary>
		/// Maps the stored English difficulty to display text through the three properties above.
		/// For example, "Hard" returns the Hard resource text. Any other value, including null or
		/// "hard" in lowercase, is returned unchanged.
		/// </summary>
		public static string GetLocalizedDifficulty(string difficulty)
		{
			// The comparison is exact and case-sensitive, as with any string switch. Only the
			// three capitalized values are translated.
			switch (difficulty)
			{
				case "Easy":
					return Easy;
				case "Medium":
					return Medium;
				case "Hard":
					return Hard;
				// Passing unknown values through keeps custom or empty difficulty text visible
				// instead of replacing it.
				default:
					return difficulty;
			}
		}

		/// <summary>
		/// This is the inverse of GetLocalizedDifficulty. It compares display text against the
		/// current translations and returns the stored English value. Example: if Easy reads as
		/// some localized word W, passing W returns "Easy", and passing "Easy" to
		/// GetLocalizedDifficulty gives W again. Text that matches no translation, or null, is
		/// returned as given.
		/// </summary>
		public static string GetNonLocalizedDifficulty(string difficulty)
		{
			// The checks run in order Easy, Medium, Hard, with exact ordinal string equality, and
			// each one does a fresh resource lookup, so up to three lookups occur. If two
			// translations were identical, the earlier check would win. Text localized under an
			// earlier locale no longer matches after a locale change and passes through unchanged.
			if (difficulty == Easy)
				return "Easy";
			else if (difficulty == Medium)
				return "Medium";
			else if (difficulty == Hard)
				return "Hard";
			else
				return difficulty;
		}
	}
}
