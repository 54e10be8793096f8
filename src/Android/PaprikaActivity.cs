/*
 * Hosts the app's main screen: a navigation drawer, an optional menu bar and toolbar, and one
 * content area where each app section lives as a fragment tagged with the section's name.
 * Switching sections detaches the current fragment and then either reattaches that section's
 * earlier fragment or adds a new one. The drawer, the menu bar and the back-stack listener all
 * keep the highlighted section in step through UpdateSelectedSection. OnResume handles shared
 * links and incoming recipe files or data from the current intent, which OnNewIntent replaces.
 * OnCreate and the drawer setup subscribe to the shared messenger, purchase manager and timer
 * ticks, and OnDestroy undoes those subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.DrawerLayout.Widget;
using Google.Android.Material.Navigation;
using Paprika.Android.Billing;
using Paprika.Android.Extensions;
using Paprika.Android.Messages;
using Paprika.Android.Recipes;
using Paprika.Android.Timers;
using Paprika.Android.Utils;
using Paprika.Android.Views;
using Paprika.Shared.Managers;
using Paprika.Shared.Models;
using Paprika.Shared.Network;
using Paprika.Shared.Utils;
using Fragment = AndroidX.Fragment.App.Fragment;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Paprika.Android
{
    /// <summary>
    /// Launcher activity in single-task mode, so an intent sent while it already runs goes to
    /// OnNewIntent instead of creating a second instance. The filters accept shared plain text,
    /// shared http or https links, recipe files matched by path pattern, several recipe MIME types
    /// and generic binary streams.
    /// </summary>
    [Activity(Label = "Paprika 3", MainLauncher = true, LaunchMode = LaunchMode.SingleTask, Exported = true)]
    [IntentFilter(new[]{ Intent.ActionSend }, Categories = new[]{ Intent.CategoryDefault, Intent.CategoryBrowsable }, DataMimeType = "text/plain")]
    [IntentFilter(new[]{ Intent.ActionSend }, Categories = new[]{ Intent.CategoryDefault, Intent.CategoryBrowsable }, DataSchemes = new[]{ "http", "https" })]
    [IntentFilter(new[]{ Intent.ActionView }, Categories = new[]{ Intent.CategoryDefault }, DataScheme = ContentResolver.SchemeFile, DataHost = "*", DataPathPattern = ".*\\\\.paprikarecipes")]
    [IntentFilter(new[]{ Intent.ActionView }, Categories = new[]{ Intent.CategoryDefault }, DataMimeType = "application/paprikarecipe")]
    [IntentFilter(new[]{ Intent.ActionView }, Categories = new[]{ Intent.CategoryDefault }, DataMimeType = "application/paprikarecipes")]
    [IntentFilter(new[]{ Intent.ActionView }, Categories = new[]{ Intent.CategoryDefault }, DataMimeType = "application/octet-stream")]
    public class PaprikaActivity : AppCompatActivity
    {
        DrawerLayout drawerLayout;
        NavigationView navigationView;
        ViewGroup MenuBar;
        Toolbar MenuToolbar;
        AccountInfoView AccountInfoView;
        // Snapshot of the timer list taken when the drawer is configured. TimerTick removes
        // finished timers from this list and from the drawer submenu together.
        List<RecipeTimer> Timers;
        // Holds one menu-bar button per section and is filled only when the layout has a menu bar.
        // Otherwise it stays empty, and UpdateSelectedSection then only changes the drawer.
        Dictionary<AppSection, ImageButton> MenuButtons = new Dictionary<AppSection, ImageButton>();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Phones are locked to portrait, and tablets keep the default orientation handling.
            var isTablet = Resources.GetBoolean(Resource.Boolean.is_tablet);
            if (!isTablet)
                RequestedOrientation = ScreenOrientation.Portrait;
            
            SetContentView(Resource.Layout.Paprika);

            drawerLayout = FindViewById<DrawerLayout>(Resource.Id.DrawerLayout);
            drawerLayout.DrawerStateChanged += DrawerStateChanged;
            drawerLayout.DrawerClosed += DrawerClosed;

            navigationView = FindViewById<NavigationView>(Resource.Id.NavigationView);
            navigationView.NavigationItemSelected += NavigationItemSelected;

            // The menu bar and the toolbar exist only in some layouts, so each is looked up and
            // wired up only when present.
            MenuBar = FindViewById<ViewGroup>(Resource.Id.MenuBar);
            if (MenuBar != null)
                SetupMenuBar();

            MenuToolbar = FindViewById<Toolbar>(Resource.Id.MenuToolbar);
            if (MenuToolbar != null)
            {
                MenuToolbar.SetNavigationIcon(Resource.Drawable.menu);
                MenuToolbar.NavigationClick += NavigationClicked;
            }

            // The drawer header view and the fragment manager are handed to AccountInfoView, whose
            // Destroy is called in OnDestroy.
            var headerView = navigationView.GetHeaderView(0) as ViewGroup;
            AccountInfoView = new AccountInfoView(headerView, SupportFragmentManager);

            SupportFragmentManager.BackStackChanged += BackStackChanged;

            Messenger.Shared.Subscribe<ShowNavigationDrawer>(ShowNavigationDrawer);
            Messenger.Shared.Subscribe<HideNavigationDrawer>(HideNavigationDrawer);
            Messenger.Shared.Subscribe<Navigate>(Navigate);
            Messenger.Shared.Subscribe<Paprika.Shared.Messages.SyncManagerActivated>(SyncManagerActivated);

            PurchaseManager.Shared.Activate(this);
            ApiClient.Shared.SetUserAgent();

            // After a recreation the fragment manager restores the content fragment, so an
            // existing one is reused. Only on a fresh start is Recipes added, with no back-stack
            // entry, so pressing back on the first screen leaves the activity instead of popping
            // to an empty container.
            Fragment fragment = GetCurrentFragment();
            fragment ??= SelectTab(AppSection.Recipes, addToBackStack: false);

            // The fragment's tag is the section name set by SelectTab, and GetSection turns it
            // back into the AppSection that gets highlighted.
            AppSection section = GetSection(fragment.Tag);
            UpdateSelectedSection(section);

            var (width, height) = GetScreenSize();
            Paprika.Shared.Utils.Log.Debug($"Current screen size: {width}dp x {height}dp");
         }

        protected override void OnResume()
        {
            base.OnResume();

            PurchaseManager.Shared.CheckForPurchases();

            // If the activity resumes with the drawer already open, DrawerStateChanged will not
            // fire. The menu contents, the tick subscription and the status bar are therefore
            // refreshed here.
            if (drawerLayout.IsDrawerOpen((int)GravityFlags.Left))
            {
                ConfigureNavigationDrawer();
                ConfigureStatusBar(true);
            }

            // Intent holds the latest intent because OnNewIntent assigns it. Each branch clears
            // the part it consumed, so a later resume does not handle the same share or file
            // again.
            if (Intent.Action == Intent.ActionSend)
            {
                var text = Intent.GetStringExtra(Intent.ExtraText);
                Intent.PutExtra(Intent.ExtraText, "");
                Paprika.Shared.Utils.Log.Debug($"Received text: {text}");
                // Only an absolute http or https URL opens the Browser tab; other shared text is
                // just logged. The URL goes into the fragment's arguments because the tab switch
                // is committed asynchronously and the fragment may not be attached yet.
                if (!string.IsNullOrEmpty(text) && Uri.TryCreate(text, UriKind.Absolute, out var uri) &&
                    (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                {
                    var fragment = SelectTab(AppSection.Browser, addToBackStack: true);
                    fragment.Arguments.PutString("url", uri.AbsoluteUri);
                    return;
                }
            }
            else if (Intent.Data is {} data)
            {
                // Intent data that did not come from a send, such as an opened recipe file, is
                // shown in an import dialog.
                Intent.SetData(null);
                new ShareRecipeImportFragment(data).Show(SupportFragmentManager, "import");
            }
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            // With single-task launch mode new intents arrive here. Replacing Intent lets the
            // OnResume that follows process them.
            Intent = intent;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Handlers added to shared objects are removed here, because the messenger, purchase
            // and timer singletons would otherwise keep references to this destroyed activity.
            SupportFragmentManager.BackStackChanged -= BackStackChanged;

            // The tick handler is attached only while the drawer is open, and removing an absent
            // handler from a C# event has no effect.
            TimersManager.Shared.TimerTick -= TimerTick;

            AccountInfoView.Destroy();

            Messenger.Shared.Unsubscribe<ShowNavigationDrawer>(ShowNavigationDrawer);
            Messenger.Shared.Unsubscribe<HideNavigationDrawer>(HideNavigationDrawer);
            Messenger.Shared.Unsubscribe<Navigate>(Navigate);
            Messenger.Shared.Unsubscribe<Paprika.Shared.Messages.SyncManagerActivated>(SyncManagerActivated);

            PurchaseManager.Shared.Dectivate();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
        }

        public override void OnBackPressed()
        {
            if (drawerLayout.IsDrawerOpen((int)GravityFlags.Left))
            {
                // Close the drawer if it's open, no questions asked.
                drawerLayout.CloseDrawers();
                return;
            }

            // A content fragment that implements BackButtonCallback gets the first chance. If its
            // BackPressed returns true the press is consumed; otherwise the default pops the back
            // stack or finishes the activity.
            var fragment = GetCurrentFragment();
            if (fragment is Base.BackButtonCallback callback)
            {
                if (callback.BackPressed())
                    return;
            }

            base.OnBackPressed();
        }

        void NavigationItemSelected(object sender, NavigationView.NavigationItemSelectedEventArgs e)
        {
            // Main-menu item ids double as AppSection values, so the id is cast straight to a
            // section. UpdateSelectedSection uses the same mapping when it checks the item.
            if (e.MenuItem.GroupId == Resource.Id.main_menu)
            {
                var section = (AppSection)e.MenuItem.ItemId;
                SelectTab(section, addToBackStack: true);
            }
            else if (e.MenuItem.GroupId == Resource.Id.pinned_menu)
            {
                // A pinned item's menu id is the recipe id, set in AddPinnedRecipeToMenu.
                long id = e.MenuItem.ItemId;
                var current = GetCurrentFragment();
                // When Recipes is already showing, the recipe is pushed onto its navigator
                // directly.
                if (GetSection(current.Tag) == AppSection.Recipes)
                {
                    var nav = (Base.Navigator)current;
                    var fragment = new RecipeFragment(id);
                    nav.ShowFragment(fragment, null);
                }
                else
                {
                    // Otherwise the Recipes tab is selected and the id is left in the child's
                    // arguments, since the switch is committed asynchronously. The key depends on
                    // the child type: recipe_id for the split view and id for a single recipe.
                    var navigator = (Base.Navigator)SelectTab(AppSection.Recipes, addToBackStack: true);
                    if (navigator.ChildFragment is Fragments.RecipesSplitFragment split)
                    {
                        split.Arguments.PutLong("recipe_id", id);
                    }
                    else if (navigator.ChildFragment is RecipeFragment recipeFragment)
                    {
                        recipeFragment.Arguments.PutLong("id", id);
                    }
                }
            }
            else if (e.MenuItem.GroupId == Resource.Id.timers_menu)
            {
                // A timer item's menu id is the timer id, set in AddTimerToMenu.
                new TimerFragment(e.MenuItem.ItemId).Show(SupportFragmentManager, "timer");
            }
            else if (e.MenuItem.ItemId == Resource.Id.upgrade_to_full_version)
            {
                new Paprika.Android.Trial.PurchaseFragment().Show(SupportFragmentManager, "purchase");
            }
            
            // Every selection closes the drawer, including one that matches no branch.
            drawerLayout.CloseDrawers();
        }

        void DrawerStateChanged(object sender, DrawerLayout.DrawerStateChangedEventArgs e)
        {
            // The drawer is filled only as it starts to open, when it is dragging or settling from
            // closed. Its pins and timers are then current, without a rebuild on every state
            // change while it stays open.
            if (!drawerLayout.IsDrawerOpen((int)GravityFlags.Left))
            {
                if (e.NewState == DrawerLayout.StateDragging || e.NewState == DrawerLayout.StateSettling)
                {
                    ConfigureNavigationDrawer();
                    ConfigureStatusBar(true);
                }
            }
        }

        void DrawerClosed(object sender, DrawerLayout.DrawerClosedEventArgs e)
        {
            // Ticks are followed only while the drawer is visible. Closing it drops the
            // subscription that ConfigureNavigationDrawer added and restores the normal status bar
            // color.
            TimersManager.Shared.TimerTick -= TimerTick;
            ConfigureStatusBar(false);
        }

        void NavigationClicked(object sender, Toolbar.NavigationClickEventArgs e)
        {
            drawerLayout.OpenDrawer((int)GravityFlags.Left);
        }

        void TimerTick(object sender, EventArgs e)
        {
            var menu_item = navigationView.Menu.FindItem(Resource.Id.timers_menu);
            // The loop runs backwards so RemoveAt never moves an index not yet visited. With
            // timers at 0, 1 and 2 and timer 1 finished, timer 2 shifts to index 1 but has already
            // been updated.
            for (int i = Timers.Count - 1; i >= 0; i--)
            {
                var timer = Timers[i];
                // A finished timer is removed from the submenu by its id and from the list. Every
                // other timer gets its remaining time written into the TextView action view that
                // AddTimerToMenu attached.
                if (timer.TimeLeft == 0)
                {
                    menu_item.SubMenu.RemoveItem((int)timer.Id);
                    Timers.RemoveAt(i);
                }
                else
                {
                    var timer_view = menu_item.SubMenu.GetItem(i).ActionView as TextView;
                    timer_view.Text = timer.TimeLeftString;
                }
            }
        }

        void BackStackChanged(object sender, EventArgs e)
        {
            // Runs after every back-stack change, pops included, so the highlight follows whatever
            // fragment now fills the content area.
            var fragment = GetCurrentFragment();
            var section = GetSection(fragment.Tag);
            UpdateSelectedSection(section);
        }

        void ShowNavigationDrawer(ShowNavigationDrawer message)
        {
            drawerLayout.OpenDrawer((int)GravityFlags.Left);
        }

        void HideNavigationDrawer(HideNavigationDrawer message)
        {
            drawerLayout.CloseDrawers();
        }

        void Navigate(Navigate message)
        {
            var fragment = SelectTab(message.Section, addToBackStack: true);
            if (message.Section == AppSection.Browser && message.Url != null)
            {
                // Uses the same url argument key as the shared-link path in OnResume.
                fragment.Arguments.PutString("url", message.Url);
            }
            else if (message.Section == AppSection.Settings && message.ShowSyncSettings)
            {
                // CreateFragment wraps Settings in a Navigator, so this cast matches how the tab
                // is built.
                var navigator = fragment as Base.Navigator;
                // An added navigator is driven directly. If the settings root is not its current
                // child, the navigator pops its deeper screens immediately, then repeats the check
                // before calling ShowSetupSync.
                if (navigator.IsAdded)
                {
                    if (navigator.ChildFragment is Settings.SettingsFragment settings)
                    {
                        settings.ShowSetupSync();
                    }
                    else
                    {
                        navigator.PopToRootImmediate();
                        if (navigator.ChildFragment is Settings.SettingsFragment child)
                            child.ShowSetupSync();
                    }
                }
                else
                {
                    // When the navigator is not yet added, the request is stored as the
                    // show_sync_settings argument of the settings fragment.
                    if (navigator.ChildFragment is Settings.SettingsFragment settings)
                        settings.Arguments.PutBoolean("show_sync_settings", true);
                }
            }
        }

        void SyncManagerActivated(Paprika.Shared.Messages.SyncManagerActivated message)
        {
            // Sync activation is logged to analytics only for full-version users, with the login
            // state as a string.
            if (PurchaseManager.Shared.IsFullVersion)
                Paprika.Shared.Utils.Analytics.Log("SyncManager.Activate", new Dictionary<string, string>
                {
                    { "IsLoggedIn", message.IsLoggedIn.ToString() }
                });
        }

        // Switches the content area to a section and returns that section's fragment; reselecting
        // the current section returns it with no transaction. Otherwise one transaction detaches
        // the current fragment and either reattaches the section's fragment found by tag or adds a
        // new one tagged with the section name. Detached fragments stay in the manager, so a
        // section keeps its instance. The optional back-stack entry lets back return to the
        // previous section. The commit is asynchronous, so callers pass data through the returned
        // fragment's Arguments.
        Fragment SelectTab(AppSection section, bool addToBackStack = true)
        {
            var current = GetCurrentFragment();
            if (current?.Tag == section.ToString())
                return current;

            var tx = SupportFragmentManager.BeginTransaction();
            if (current != null)
                tx.Detach(current);

            var fragment = GetFragment(section);
            if (fragment != null)
                tx.Attach(fragment);
            else
            {
                fragment = CreateFragment(section);
                tx.Add(Resource.Id.MainFragment, fragment, section.ToString());
            }

            if (addToBackStack)
                tx.AddToBackStack(null);
            
            tx.Commit();

            return fragment;
        }

        Fragment GetCurrentFragment()
        {
            // Returns null before any section fragment has been added to the content area.
            return SupportFragmentManager.FindFragmentById(Resource.Id.MainFragment);
        }

        Fragment GetFragment(AppSection section)
        {
            // Detached section fragments can still be found by tag, which is how SelectTab reuses
            // them.
            return SupportFragmentManager.FindFragmentByTag(section.ToString());
        }

        Fragment CreateFragment(AppSection section)
        {
            // Recipes, Pantry, Meals, Menus and Settings are wrapped in a Navigator that hosts
            // their inner screens. Browser and Groceries are used directly, and any other section
            // yields null.
            return section switch
            {
                AppSection.Recipes => new Paprika.Android.Base.Navigator(new Paprika.Android.Fragments.RecipesSplitFragment()),
                AppSection.Browser => new Browser.BrowserFragment(),
                AppSection.Groceries => new Paprika.Android.Groceries.GroceriesSplitFragment(),
                AppSection.Pantry => new Paprika.Android.Base.Navigator(new Paprika.Android.Fragments.PantryFragment()),
                AppSection.Meals => new Paprika.Android.Base.Navigator(new Paprika.Android.Meals.MealsFragment()),
                AppSection.Menus => new Paprika.Android.Base.Navigator(new Paprika.Android.Menus.MenusSplitFragment()),
                AppSection.Settings => new Paprika.Android.Base.Navigator(new Paprika.Android.Settings.SettingsFragment()),
                _ => null
            };
        }

        AppSection GetSection(string tag)
        {
            // Reverses the tags set in SelectTab; an unknown or null tag maps to AppSection.None.
            return tag switch
            {
                nameof(AppSection.Recipes) => AppSection.Recipes,
                nameof(AppSection.Browser) => AppSection.Browser,
                nameof(AppSection.Groceries) => AppSection.Groceries,
                nameof(AppSection.Pantry) => AppSection.Pantry,
                nameof(AppSection.Meals) => AppSection.Meals,
                nameof(AppSection.Menus) => AppSection.Menus,
                nameof(AppSection.Settings) => AppSection.Settings,
                _ => AppSection.None
            };
        }

        void ConfigureNavigationDrawer()
        {
            // The upgrade item is visible only when the full version is not owned.
            var isTrial = !PurchaseManager.Shared.IsFullVersion;
            navigationView.Menu.FindItem(Resource.Id.upgrade_to_full_version).SetVisible(isTrial);

            var pinned_menu = navigationView.Menu.FindItem(Resource.Id.pinned_menu);
            // Both submenus are cleared and rebuilt on every call, so pins and timers from earlier
            // openings do not linger.
            pinned_menu.SubMenu.Clear();
            foreach (Shared.Models.Recipe recipe in PinnedRecipesManager.Shared.PinnedRecipes)
            {
                AddPinnedRecipeToMenu(pinned_menu, recipe);
            }

            var timers_menu = navigationView.Menu.FindItem(Resource.Id.timers_menu);
            timers_menu.SubMenu.Clear();

            var timers = TimersManager.Shared.Timers;
            // A new list copied from the manager's timers, which TimerTick then shrinks on its
            // own.
            Timers = timers.Cast<RecipeTimer>().ToList();
            foreach (var timer in Timers)
            {
                AddTimerToMenu(timers_menu, timer);
            }

            // Removing the handler before adding it keeps exactly one tick handler, however many
            // times the drawer is configured.
            TimersManager.Shared.TimerTick -= TimerTick;
            TimersManager.Shared.TimerTick += TimerTick;
        }

        void ConfigureStatusBar(bool isShowingDrawer)
        {
            // A fixed color is used while the drawer is shown, and the colorPrimaryDark resource
            // otherwise.
            if (isShowingDrawer)
                Window.SetStatusBarColor(new global::Android.Graphics.Color(0, 0, 0, 5));
            else
                Window.SetStatusBarColor(this.GetColorObj(Resource.Color.colorPrimaryDark));
        }

        void AddPinnedRecipeToMenu(IMenuItem menu, Shared.Models.Recipe recipe)
        {
            int order = 0;
            // The recipe id, cast to int, becomes the menu item id that NavigationItemSelected
            // reads back. Every item uses order 0.
            var item = menu.SubMenu.Add(Resource.Id.pinned_menu, (int)recipe.Id, order, recipe.DisplayName);
            item.SetIcon(Resource.Drawable.pin);
        }

        void AddTimerToMenu(IMenuItem menu, RecipeTimer timer)
        {
            int order = 0;
            // Timers use the same id scheme. The TimerMenuView action view is the TextView that
            // TimerTick updates.
            var item = menu.SubMenu.Add(Resource.Id.timers_menu, (int)timer.Id, order, timer.DisplayName);
            item.SetIcon(Resource.Drawable.timers);
            item.SetActionView(Resource.Layout.TimerMenuView);
        }

        void SetupMenuBar()
        {
            // The menu-bar button view ids are also used as AppSection values, so each button maps
            // to its section by a cast, here and in MenuButtonClicked.
            int[] ids = new int[]
            {
                Resource.Id.MenuButtonRecipes,
                Resource.Id.MenuButtonBrowser,
                Resource.Id.MenuButtonGroceries,
                Resource.Id.MenuButtonPantry,
                Resource.Id.MenuButtonMeals,
                Resource.Id.MenuButtonMenus,
                Resource.Id.MenuButtonSettings,
            };

            foreach (var id in ids)
            {
                var button = MenuBar.FindViewById<ImageButton>(id);
                button.Click += MenuButtonClicked;
                var section = (AppSection)id;
                MenuButtons[section] = button;
            }
        }

        void MenuButtonClicked(object sender, EventArgs e)
        {
            var button = sender as ImageButton;
            // The clicked button's view id is turned back into its section.
            var section = (AppSection)button.Id;
            SelectTab(section, addToBackStack: true);
        }

        void UpdateSelectedSection(AppSection section)
        {
            // The section value doubles as the drawer menu item id.
            int id = (int)section;
            navigationView.SetCheckedItem(id);

            foreach (var pair in MenuButtons)
            {
                // Only the button for the given section is marked selected; all the others are
                // cleared.
                pair.Value.Selected = pair.Key == section;
            }
        }

        (int Width, int Height) GetScreenSize()
        {
            // Measures the default display in pixels and converts each side with the PxToDp
            // extension. OnCreate only writes the result to the debug log.
            var display_metrics = new DisplayMetrics();
            WindowManager.DefaultDisplay.GetMetrics(display_metrics);
            int width = this.PxToDp(display_metrics.WidthPixels);
            int height = this.PxToDp(display_metrics.HeightPixels);
            return (width, height);
        }
    }
}
