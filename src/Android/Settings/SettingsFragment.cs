/*
 * This is the main settings screen. Each row is wired to a handler that pushes a sub-screen
 * through the parent Navigator, shows a dialog, or opens a web page with a view intent. Preference
 * values go through SettingsDataStore. Summaries are filled from Settings at creation and
 * refreshed by the change handlers. OnViewCreated handles the show_sync_settings argument and
 * shows the purchase rows only when the full version isn't owned.
 */
using Android.Content;
using Android.Net;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using AndroidX.Fragment.App;
using AndroidX.Preference;
using Paprika.Android.Base;
using Paprika.Android.Billing;
using Paprika.Android.Dialogs;
using Paprika.Android.Groceries;
using Paprika.Android.Meals;
using Paprika.Android.Trial;
using Paprika.Shared.Network;
using Paprika.Shared.Utils;
using System;

namespace Paprika.Android.Settings {
    using Settings = Paprika.Shared.Utils.Settings;

    public class SettingsFragment : BaseSettingsFragment {
        #region Lifecycle

        /// <summary>
        /// The constructor makes sure an Arguments bundle exists, so a caller can set
        /// show_sync_settings on it without creating one.
        /// </summary>
        public SettingsFragment() {
            if (Arguments == null) {
                Arguments = new global::Android.OS.Bundle();
            }
        }

        public override void OnCreatePreferences(global::Android.OS.Bundle savedInstanceState, string rootKey) {
            // The data store must be set before inflating so the rows read their values from
            // Settings.
            PreferenceManager.PreferenceDataStore = new SettingsDataStore();
            SetPreferencesFromResource(Resource.Xml.Settings, rootKey);

            // Local Storage
            FindPreference("CloudSync").PreferenceClick += CloudSyncClicked;
            FindPreference("ImportRecipes").PreferenceClick += ImportClicked;
            FindPreference("ExportRecipes").PreferenceClick += ExportClicked;
            FindPreference("Aisles").PreferenceClick += AislesClicked;
            FindPreference("MealTypes").PreferenceClick += MealTypesClicked;
            FindPreference("ClearCache").PreferenceClick += ClearCacheClicked;

            // Help
            FindPreference("HelpCenter").PreferenceClick += HelpCenterClicked;
            FindPreference("UserGuide").PreferenceClick += UserGuideClicked;

            // Legal
            FindPreference("UnlockFullVersion").PreferenceClick += UnlockFullVersionClicked;
            FindPreference("PrivacyPolicy").PreferenceClick += PrivacyPolicyClicked;
            FindPreference("TermsOfUse").PreferenceClick += TermsOfUseClicked;

            FindPreference("DefaultBrowserUrl").Summary = Settings.DefaultBrowserUrl;
            FindPreference("DefaultRecipeEmail").Summary = Settings.DefaultRecipeEmail;
            // The stored font size string is parsed and shown as its title.
            FindPreference("FontSize").Summary = FontSizes.GetTitle(FontSizes.Parse(Settings.FontSize));
            // The stored week start value is shown as a localized day name.
            FindPreference("WeekStartDay").Summary = Date.LocalizedDayName(Settings.WeekStartDay);

            // These handlers only refresh the summary text from the new value.
            FindPreference("DefaultBrowserUrl").PreferenceChange += PreferenceChanged;
            FindPreference("DefaultRecipeEmail").PreferenceChange += PreferenceChanged;
            FindPreference("FontSize").PreferenceChange += FontSizeChanged;
            FindPreference("WeekStartDay").PreferenceChange += WeekStartDayChanged;

            (FindPreference("WeekStartDay") as ListPreference).SetEntries(Date.WeekdayNames);

            // Version
            try {
                // If the version lookup fails, the exception is caught and the About summary stays
                // as it is.
                string version = Activity.PackageManager.GetPackageInfo(Activity.PackageName, 0).VersionName;
                FindPreference("About").Summary = string.Format(Localized.PaprikaVersionNumber, version);
            } catch (Exception) {
            }

            // The Debug row is kept hidden.
            FindPreference("Debug").Visible = false;
        }

        public override void OnViewCreated(View view, global::Android.OS.Bundle savedInstanceState) {
            base.OnViewCreated(view, savedInstanceState);

            toolbar.SetTitle(Resource.String.FeatureSettings);

            // Show close button on tablets.
            if (Resources.GetBoolean(Resource.Boolean.tablet)) {
                // The tablet resource flag decides whether a close icon is added to the toolbar.
                toolbar.SetNavigationIcon(Resource.Drawable.ic_close_white);
            }

            // Show sync settings? (Set by notification)
            if ((Arguments != null) && (Arguments.GetBoolean("show_sync_settings"))) {
                ShowSetupSync();
                Arguments.Remove("show_sync_settings");
            }

            // Toggle full version.
            bool isFullVersion = PurchaseManager.Shared.IsFullVersion;
            // Both purchase rows follow the current full-version state each time the view is
            // created.
            FindPreference("FullVersion").Visible = !isFullVersion;
            FindPreference("UnlockFullVersion").Visible = !isFullVersion;
        }

        void PreferenceChanged(object sender, Preference.PreferenceChangeEventArgs e) {
            // The new value's text becomes the summary unchanged.
            e.Preference.Summary = e.NewValue.ToString();
        }

        void FontSizeChanged(object sender, Preference.PreferenceChangeEventArgs e) {
            e.Preference.Summary = FontSizes.GetTitle(FontSizes.Parse(e.NewValue.ToString()));
        }

        void WeekStartDayChanged(object sender, Preference.PreferenceChangeEventArgs e) {
            e.Preference.Summary = Date.LocalizedDayName(e.NewValue.ToString());
        }

        #endregion

        #region Events

        void ExportClicked(object sender, Preference.PreferenceClickEventArgs e) {
            ExportRecipesFragment fragment = new ExportRecipesFragment();

            (ParentFragment as Navigator)?.ShowFragment(fragment);
        }

        void ImportClicked(object sender, Preference.PreferenceClickEventArgs e) {
            ImportRecipesFragment fragment = new ImportRecipesFragment();

            (ParentFragment as Navigator)?.ShowFragment(fragment);
        }
        void MealTypesClicked(object sender, Preference.PreferenceClickEventArgs e) {
            MealTypesFragment fragment = new MealTypesFragment();

            (ParentFragment as Navigator)?.ShowFragment(fragment);
        }
        void AislesClicked(object sender, Preference.PreferenceClickEventArgs e) {
            GroceryAislesFragment fragment = new GroceryAislesFragment();

            (ParentFragment as Navigator)?.ShowFragment(fragment);
        }

        /// <summary>
        /// Cloud sync needs the full version. A logged-in user gets the manage screen and anyone
        /// else gets setup; without the full version, the purchase dialog opens instead.
        /// </summary>
        void CloudSyncClicked(object sender, Preference.PreferenceClickEventArgs e) {
            // Ensure full version.
            if (PurchaseManager.Shared.IsFullVersion) {
                if (SyncManager.Shared.IsLoggedIn) {
                    ManageSyncFragment syncFragment = new ManageSyncFragment();

                    (ParentFragment as Navigator)?.ShowFragment(syncFragment);
                } else {
                    SetupSyncFragment setupFragment = new SetupSyncFragment();

                    (ParentFragment as Navigator)?.ShowFragment(setupFragment);
                }
            } else {
                PurchaseFragment fragment = new PurchaseFragment(true, false);

                fragment.Show(FragmentManager, "purchase");
            }
        }

        void ClearCacheClicked(object sender, Preference.PreferenceClickEventArgs e) {
            // A throwaway WebView is created only to call ClearCache(true), which also removes the
            // cache files on disk.
            WebView webView = new WebView(Context);
            webView.ClearCache(true);

            // The confirmation has no message and only an OK button.
            AlertFragment alert = new AlertFragment(Localized.CacheCleared, null, Localized.OK, null);
            alert.Show(FragmentManager, "confirm_cache_cleared");
        }

        void HelpCenterClicked(object sender, Preference.PreferenceClickEventArgs e) {
            // This and the three handlers below differ only in the page they open with a view
            // intent.
            Intent browserIntent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse("http://www.cookbook-app.example/help/"));
            StartActivity(browserIntent);
        }

        void UserGuideClicked(object sender, Preference.PreferenceClickEventArgs e) {
            Intent browserIntent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse("http://www.cookbook-app.example/help/android/"));
            StartActivity(browserIntent);
        }

        void PrivacyPolicyClicked(object sender, Preference.PreferenceClickEventArgs e) {
            Intent browserIntent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse("http://www.cookbook-app.example/privacy/"));
            StartActivity(browserIntent);
        }

        void TermsOfUseClicked(object sender, Preference.PreferenceClickEventArgs e) {
            Intent browserIntent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse("http://www.cookbook-app.example/terms/"));
            StartActivity(browserIntent);
        }
        #endregion

        #region Child Fragments

        /// <summary>
        /// This is public so other code can open sync setup. OnViewCreated also calls it for the
        /// show_sync_settings flag.
        /// </summary>
        public void ShowSetupSync() {
            SetupSyncFragment fragment = new SetupSyncFragment();

            (ParentFragment as Navigator)?.ShowFragment(fragment);
        }

        void DebugClicked(object sender, Preference.PreferenceClickEventArgs e) {
            DebugFragment fragment = new DebugFragment();

            (ParentFragment as Navigator)?.ShowFragment(fragment);
        }

        void UnlockFullVersionClicked(object sender, Preference.PreferenceClickEventArgs e) {
            // The parameterless PurchaseFragment is used here, unlike the two-argument one opened
            // from cloud sync.
            PurchaseFragment purchaseFragment = new PurchaseFragment();

            purchaseFragment.Show(FragmentManager, "purchase");
        }

        #endregion
    }
}
