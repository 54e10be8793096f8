/*
 * Presents an in-app web browser whose current page can be turned into a recipe, either by sending
 * the page's HTML and styles to a parsing API or by filling recipe fields one at a time from
 * selected or copied text. BrowserFragment owns the WebView and toolbar, and two nested client
 * classes update the address bar, progress bar and back, forward and reload buttons as pages load.
 * Recipe state lives in a retained child RecipeDownloaderFragment, found by the tag "downloader".
 * It holds the EditRecipeInfo being built, runs downloads and image actions, and reports back
 * through RecipeDownloaded, RecipeErrored and the RecipeImage callbacks. Edits happen in an
 * EditRecipeFragment that receives a JSON copy of that state, and its listener callbacks then
 * replace, save or reset it.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Newtonsoft.Json.Linq;
using Paprika.Android.Base;
using Paprika.Android.Billing;
using Paprika.Android.Dialogs;
using Paprika.Android.Extensions;
using Paprika.Android.Recipes;
using Paprika.Android.Trial;
using Paprika.Android.Views;
using Paprika.Shared.Extensions;
using Paprika.Shared.Managers;
using Paprika.Shared.Models;
using Paprika.Shared.Network;
using Paprika.Shared.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Path = System.IO.Path;
using File = System.IO.File;
using Environment = Android.OS.Environment;

namespace Paprika.Android.Browser
{
    using Settings = Paprika.Shared.Utils.Settings;
    /// <summary>
    /// Hosts the browser UI and acts as the target for bookmark selection, recipe editing, back
    /// presses and alert results. Recipe data is never kept in this fragment's own fields; every
    /// read and write goes through downloaderFragment, so the data survives view recreation.
    /// </summary>
    public class BrowserFragment : BaseFragment, BookmarksFragment.IOnBookmarkSelectedListener, EditRecipeFragment.IEditRecipeListener, BackButtonCallback, AlertFragment.Callback
    {
        /// <summary>
        /// Request code given to the AMP alert through SetTargetFragment. AlertAcknowledged
        /// compares against it, so the two must stay in step.
        /// </summary>
        private static int CONFIRM_LOAD_AMP = 1;

        /// <summary>
        /// Context menu item IDs. OnCreateContextMenu adds items with them and
        /// OnContextItemSelected switches on them, inside the browserContextMenu group.
        /// </summary>
        private const int CONTEXTMENU_COPY_PHOTO = 10;
        private const int CONTEXTMENU_ADD_PHOTO_TO_RECIPE = 20;
        private const int CONTEXTMENU_SAVE_PHOTO = 30;

        #region Views

        /// <summary>
        /// Created once in OnCreate and reused across view recreation. OnDestroyView detaches it
        /// from its frame so OnViewCreated can add it to the new layout.
        /// </summary>
        public WebView webView;
        private EditText addressBar;
        private ProgressBar progressBar;
        private ImageButton reloadStopButton;
        private ReviewPrompt reviewPrompt;
        private Button downloadSaveButton, resetButton;
        private ImageButton expandButton, recipeEditButton, backButton, forwardButton;
        private HorizontalScrollView clipboardContainer;
        private ImageView photoView, placeholderView;
        private ProgressBar imageProgressBar;
        private Button nameButton, descriptionButton, ingredientsButton, directionsButton;
        private Button servingsButton, prepTimeButton, cookTimeButton, totalTimeButton;
        private Button notesButton, nutritionButton;
        /// <summary>
        /// Holds the ten field buttons so a single handler, ClipboardButton_Click, can serve them
        /// all. That handler tells them apart by view Id.
        /// </summary>
        private List<Button> clipboardTextButtons;

        #endregion Views

        /// <summary>
        /// True between OnPageStarted and a non-redirect OnPageFinished. It decides whether the
        /// reload/stop button stops or reloads and which icon it shows.
        /// </summary>
        public bool isLoading;
        /// <summary>
        /// Retained child fragment that owns the recipe being built and any running download. It is
        /// looked up by tag before a new one is created.
        /// </summary>
        private RecipeDownloaderFragment downloaderFragment;
        /// <summary>
        /// Indeterminate spinner shown during a page download or an image action. It is dismissed
        /// by the matching completion or error callback, or in OnDestroyView.
        /// </summary>
        private ProgressDialog progressDialog;
        /// <summary>
        /// Script text handed to the downloader, which appends a call to PaprikaGetHtmlAndStyles to
        /// it. The file Javascript/browser.js is read through Files.ReadString only when Value is
        /// used.
        /// </summary>
        private Lazy<string> js => new Lazy<string>(() => { return Files.ReadString("Javascript/browser.js"); });

        #region Constructors

        public BrowserFragment()
        {
            // Guarantees Arguments is non-null, so OnResume can check for a "url" key without a
            // null test on every path.
            if (Arguments == null)
            {
                Arguments = new Bundle();
            }
        }

        #endregion Constructors

        #region Lifecycle

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Initialize webview once
            if (webView == null)
            {
                // The WebView is built against the Activity here rather than in OnViewCreated.
                // That lets the same instance, with its history, outlive the fragment's view.
                webView = new WebView(Activity);
                if (savedInstanceState != null)
                {
                    // Restores the back/forward list and current page from the saved bundle
                    // written by OnSaveInstanceState.
                    webView.RestoreState(savedInstanceState);
                }
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            // Cancelling the token makes a pending GetStylesAndHtml task fault as cancelled, so
            // DownloadRecipeAsync leaves through its catch and finally blocks.
            downloaderFragment?.Cts?.Cancel();
            webView?.Destroy();
            webView?.SetWebChromeClient(null);
            webView?.SetWebViewClient(null);
            // Clearing the field lets OnDestroyView and OnSaveInstanceState skip the WebView
            // through their null checks after destruction.
            webView = null;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.BrowserMainView, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // A retained child survives configuration changes, so an existing instance is reused
            // along with its in-flight download and recipe data. A new one is added only on the
            // first creation.
            downloaderFragment = ChildFragmentManager.FindFragmentByTag("downloader") as RecipeDownloaderFragment;
            if (downloaderFragment == null)
            {
                downloaderFragment = new RecipeDownloaderFragment();
                // CommitNow attaches the child synchronously, so downloaderFragment is usable on
                // the following lines, for example IsDownloading below.
                ChildFragmentManager.BeginTransaction().Add(downloaderFragment, "downloader").CommitNow();
            }

            // Menu button
            if (ShowMenuButton)
            {
                SetNavigationMode(NavigationMode.Menu);
            }

            // Initialize
            progressBar = view.FindViewById<ProgressBar>(Resource.Id.browserViewProgressBar);
            reviewPrompt = view.FindViewById<ReviewPrompt>(Resource.Id.browserReviewPrompt);
            downloadSaveButton = view.FindViewById<Button>(Resource.Id.downloadSaveButton);
            downloadSaveButton.Click += DownloadSaveButton_Click;
            resetButton = view.FindViewById<Button>(Resource.Id.resetButton);
            resetButton.Click += ResetButton_Click;
            backButton = view.FindViewById<ImageButton>(Resource.Id.backButton);
            backButton.Click += BackButton_Click;
            forwardButton = view.FindViewById<ImageButton>(Resource.Id.forwardButton);
            forwardButton.Click += ForwardButton_Click;
            recipeEditButton = view.FindViewById<ImageButton>(Resource.Id.browserResultsEditButton);
            recipeEditButton.Click += RecipeEditButton_Click;
            reloadStopButton = view.FindViewById<ImageButton>(Resource.Id.reloadStopButton);
            reloadStopButton.Click += ReloadStopButton_Click;

            // The expand button and collapsible clipboard row exist only in the phone layout.
            // Every use of expandButton is guarded by IsPhoneLayout.
            if (IsPhoneLayout)
            {
                expandButton = view.FindViewById<ImageButton>(Resource.Id.expandButton);
                expandButton.Click += ExpandButton_Click;
            }

            clipboardContainer = view.FindViewById<HorizontalScrollView>(Resource.Id.copyButtonsContainer);

            // Recipe section
            photoView = view.FindViewById<ImageView>(Resource.Id.recipe_imageView);
            placeholderView = view.FindViewById<ImageView>(Resource.Id.recipe_placeholderView);
            imageProgressBar = view.FindViewById<ProgressBar>(Resource.Id.recipe_imageSpinner);
            nameButton = view.FindViewById<Button>(Resource.Id.copyNameButton);
            descriptionButton = view.FindViewById<Button>(Resource.Id.copyDescriptionButton);
            ingredientsButton = view.FindViewById<Button>(Resource.Id.copyIngredientsButton);
            directionsButton = view.FindViewById<Button>(Resource.Id.copyDirectionsButton);
            prepTimeButton = view.FindViewById<Button>(Resource.Id.copyPrepTimeButton);
            cookTimeButton = view.FindViewById<Button>(Resource.Id.copyCookTimeButton);
            totalTimeButton = view.FindViewById<Button>(Resource.Id.copyTotalTimeButton);
            nutritionButton = view.FindViewById<Button>(Resource.Id.copyNutritionButton);
            notesButton = view.FindViewById<Button>(Resource.Id.copyNotesButton);
            servingsButton = view.FindViewById<Button>(Resource.Id.copyServingsButton);

            // Set up clipboard buttons
            clipboardTextButtons = new List<Button> { nameButton, descriptionButton, ingredientsButton, directionsButton,
                prepTimeButton, cookTimeButton, totalTimeButton, nutritionButton, notesButton, servingsButton };
            // Every field button shares one handler, which picks the recipe field by comparing the
            // sender's Id.
            clipboardTextButtons.ForEach((Button b) => b.Click += ClipboardButton_Click);

            // Webview
            var webViewFrame = view.FindViewById<FrameLayout>(Resource.Id.browser_webViewHolder);
            // Both clients keep a reference to this fragment so page events can update its
            // toolbar, progress bar and loading flag.
            webView.SetWebViewClient(new PaprikaWebViewClient(this));
            webView.SetWebChromeClient(new PaprikaWebChromeClient(this));
            // Copies the WebView's user agent string into PhotoManager.Shared, which the image
            // downloads later in this file go through.
            PhotoManager.Shared.UserAgent = webView.Settings.UserAgentString;
            webView.Settings.DisplayZoomControls = false;
            webView.Settings.BuiltInZoomControls = true;
            webView.Settings.JavaScriptEnabled = true;
            webView.Settings.SetSupportZoom(true);
            webView.Settings.UseWideViewPort = true;
            webView.Settings.DomStorageEnabled = true;
            // Long presses on the WebView raise OnCreateContextMenu, which offers photo actions
            // only when the press hits an image.
            RegisterForContextMenu(webView);
            webViewFrame.AddView(webView);

            // Toolbar
            addressBar = toolbar.FindViewById<EditText>(Resource.Id.addressEditText);
            addressBar.EditorAction += AddressBar_EditorAction;
            addressBar.KeyPress += AddressBar_KeyPress;
            addressBar.FocusChange += AddressBar_FocusChange;
            // A null Url means the WebView has not loaded anything yet. It then restores saved
            // state if there is any, or else opens the default browser URL from Settings.
            if (webView.Url == null)
            {
                if (savedInstanceState != null)
                {
                    webView.RestoreState(savedInstanceState);
                }
                else
                {
                    var url = Settings.DefaultBrowserUrl;
                    LoadUrl(url);
                }
            }
            // Re-syncs the new view's progress bar with a load that may already be running in the
            // reused WebView.
            progressBar.Progress = webView.Progress;
            progressBar.Visibility = isLoading ? ViewStates.Visible : ViewStates.Gone;
            toolbar.FindViewById<ImageButton>(Resource.Id.bookmarksButton).Click += BookmarksButton_Click;

            // Downloading spinner
            if (downloaderFragment.IsDownloading)
            {
                // A download started before the view was recreated is still running in the
                // retained child, so the spinner is shown again until RecipeDownloaded or
                // RecipeErrored dismisses it.
                progressDialog = ProgressDialog.Show(Context, "", GetString(Resource.String.indeterminateProgressSpinnerTitle), true);
            }

            UpdateWebViewControls();

            // Update button UI if we have restored data
            if (savedInstanceState != null)
            {
                // After a restore, the buttons' selected states, thumbnail and clipboard row are
                // rebuilt from the downloader's EditRecipeInfo.
                UpdateButtons();
                ShowClipboardToolsIfHasData();
            }
        }

        public override void OnResume()
        {
            base.OnResume();

            // The "url" key is removed after loading, so later resumes do not reload the same
            // page.
            if (Arguments != null && Arguments.ContainsKey("url"))
            {
                // Happens when we are returning from a view intent
                var url = Arguments.GetString("url");
                LoadUrl(url);
                Arguments.Remove("url");
            }
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            // The WebView outlives the view, so it must be removed from the old frame. Without
            // this, AddView in the next OnViewCreated would fail because the child already has a
            // parent.
            if (webView != null && webView.Parent != null)
            {
                (webView.Parent as FrameLayout)?.RemoveView(webView);
            }

            if (progressDialog != null)
            {
                // Dismissing here avoids leaving a dialog attached to a view that is being torn
                // down. OnViewCreated shows a new one if a download is still running.
                progressDialog.Dismiss();
                progressDialog = null;
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // Only the WebView's navigation state goes into this bundle. Recipe data is saved
            // separately by RecipeDownloaderFragment.
            webView?.SaveState(outState);
        }

        #endregion Lifecycle

        #region WebView

        /// <summary>
        /// Forwards page lifecycle events to the fragment's toolbar and progress UI. Each handler
        /// returns early when the fragment is detached.
        /// </summary>
        private class PaprikaWebViewClient : WebViewClient
        {
            private BrowserFragment fragment;
            /// <summary>
            /// Only ever reset to false in this class. While true, OnPageFinished skips its UI
            /// finalization and the loading flag stays as it is.
            /// </summary>
            private bool isRedirecting;

            public PaprikaWebViewClient(BrowserFragment fragment)
            {
                this.fragment = fragment;
            }

            /// <summary>
            /// Returning false lets the WebView load http and https pages itself. Any other scheme
            /// returns true, so the WebView does not load it and nothing here handles it.
            /// </summary>
            public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
            {
                // Returns false for web urls so that things like Google Sign in work and don't open apps
                if (request?.Url?.Scheme?.StartsWith("http") == true)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }

            /// <summary>
            /// String-based overload kept in step with the request overload: a URL starting with
            /// "http" loads in place and anything else is not loaded.
            /// </summary>
            public override bool ShouldOverrideUrlLoading(WebView view, string url)
            {
                // Returns false for web urls so that things like Google Sign in work and don't open apps
                if (url.StartsWith("http"))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }

            public override void OnPageStarted(WebView view, string url, Bitmap favicon)
            {
                base.OnPageStarted(view, url, favicon);

                if (fragment.IsDetached)
                {
                    return;
                }

                // Shows the URL being loaded and resets the progress bar to 0. Setting isLoading
                // before UpdateWebViewControls makes the reload button switch to its stop icon.
                fragment.addressBar.Text = url;
                fragment.progressBar.Visibility = ViewStates.Visible;
                fragment.progressBar.Progress = 0;
                fragment.isLoading = true;
                fragment.UpdateWebViewControls();
            }

            public override void OnPageFinished(WebView view, string url)
            {
                base.OnPageFinished(view, url);

                if (fragment.IsDetached)
                {
                    return;
                }

                // When no redirect is pending, the load counts as finished. The branch below then
                // shows the final URL, fills the bar to 100 and hides it.
                if (!isRedirecting)
                {
                    fragment.isLoading = false;
                }

                if (!fragment.isLoading && !isRedirecting)
                {
                    fragment.addressBar.Text = url;
                    fragment.progressBar.Progress = 100;
                    fragment.progressBar.Visibility = ViewStates.Gone;
                    fragment.UpdateWebViewControls();
                }
                else
                {
                    // A finish that arrives while redirecting consumes the flag without touching
                    // the UI. The next OnPageFinished then finalizes normally.
                    isRedirecting = false;
                }
            }
        }

        /// <summary>
        /// Feeds load progress to the fragment's progress bar and handles console output from page
        /// scripts.
        /// </summary>
        private class PaprikaWebChromeClient : WebChromeClient
        {
            private BrowserFragment fragment;

            public PaprikaWebChromeClient(BrowserFragment fragment)
            {
                this.fragment = fragment;
            }

            public override void OnProgressChanged(WebView view, int newProgress)
            {
                base.OnProgressChanged(view, newProgress);

                if (fragment.IsDetached)
                {
                    return;
                }

                // newProgress runs from 0 to 100 and maps directly onto the progress bar's value.
                fragment.progressBar.Progress = newProgress;
            }

            public override bool OnCreateWindow(WebView view, bool isDialog, bool isUserGesture, Message resultMsg)
            {
                return base.OnCreateWindow(view, isDialog, isUserGesture, resultMsg);
            }

            public override bool OnConsoleMessage(ConsoleMessage consoleMessage)
            {
                // Returning true marks every console message as handled, so the WebView does not
                // log page console output.
                return true;
            }
        }

        #endregion WebView

        #region Context Menu

        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            // The hit test describes what was under the long press. Only plain images and linked
            // images get a menu; anything else leaves the menu empty.
            var result = webView.GetHitTestResult();
            if (result.Type == HitTestResult.Image || result.Type == HitTestResult.SrcImageAnchor)
            {
                // Extra holds the image URL for these hit types. It is kept on the retained
                // downloader because the chosen action runs later, in OnContextItemSelected.
                downloaderFragment.WebViewImageUrl = result.Extra;
                menu.Add(Resource.Id.browserContextMenu, CONTEXTMENU_ADD_PHOTO_TO_RECIPE, 0, Localized.AddPhotoToRecipe);
                menu.Add(Resource.Id.browserContextMenu, CONTEXTMENU_COPY_PHOTO, 1, Localized.CopyPhotoToClipboard);
                menu.Add(Resource.Id.browserContextMenu, CONTEXTMENU_SAVE_PHOTO, 2, Localized.SaveToPhotoLibrary);
                base.OnCreateContextMenu(menu, v, menuInfo);
            }
        }

        public override bool OnContextItemSelected(IMenuItem item)
        {
            // Items from other context menus are left for other handlers by returning false.
            if (item.GroupId != Resource.Id.browserContextMenu)
            {
                return false;
            }

            switch (item.ItemId)
            {
                case CONTEXTMENU_ADD_PHOTO_TO_RECIPE:
                    downloaderFragment.AddImageUrlToRecipe();
                    return true;
                case CONTEXTMENU_COPY_PHOTO:
                    downloaderFragment.CopyImageToClipboard();
                    return true;
                case CONTEXTMENU_SAVE_PHOTO:
                    downloaderFragment.SaveImageUrlToPhotoLibrary();
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Fills one recipe field from the WebView's text selection, or from the system clipboard
        /// when nothing is selected. Example: with "2 cups flour" selected and an empty ingredients
        /// field, the field gets that text, the selection and clipboard are cleared, and the editor
        /// stays closed.
        /// </summary>
        private async void ClipboardButton_Click(object sender, EventArgs e)
        {
            var text = await GetSelectionAsync();
            var clipboard = Activity.GetSystemService(Context.ClipboardService) as ClipboardManager;
            if (string.IsNullOrEmpty(text))
            {
                text = clipboard.Text;
            }
            // Stays true when there is no text at all, so tapping a field button with nothing
            // selected or copied opens the editor.
            var shouldEdit = true;

            if (!string.IsNullOrEmpty(text))
            {
                // Tabs become spaces and the ends are trimmed before storing. For example,
                // "Serves\t4 " becomes "Serves 4".
                text = text.Replace("\t", " ").Trim();
                var button = sender as Button;
                // Checked before the update. The editor opens only when the field already had
                // content, meaning the new text was merged into or replaced existing data; a first
                // fill just marks the button selected.
                shouldEdit = HasText(button);
                UpdateClipboardFieldWithText(button, text);
                ClearSelection();
                // Emptying the clipboard stops the same copied text from being reused by the next
                // button tap.
                clipboard.Text = "";
                UpdateButtons();
            }

            if (shouldEdit)
            {
                ShowEditRecipe();
            }
        }

        /// <summary>
        /// Reports whether the recipe field tied to a button already has content. It returns false
        /// when there is no recipe or when the button matches none of the ten fields.
        /// </summary>
        private bool HasText(Button clipboardButton)
        {
            var recipe = downloaderFragment.EditRecipeInfo?.Recipe;
            if (recipe == null) { return false; }

            if (clipboardButton.Id == nameButton.Id)
            {
                return recipe.Name.HasContent();
            }
            else if (clipboardButton.Id == prepTimeButton.Id)
            {
                return recipe.PrepTime.HasContent();
            }
            else if (clipboardButton.Id == cookTimeButton.Id)
            {
                return recipe.CookTime.HasContent();
            }
            else if (clipboardButton.Id == totalTimeButton.Id)
            {
                return recipe.TotalTime.HasContent();
            }
            else if (clipboardButton.Id == servingsButton.Id)
            {
                return recipe.Servings.HasContent();
            }
            else if (clipboardButton.Id == descriptionButton.Id)
            {
                return recipe.Description.HasContent();
            }
            else if (clipboardButton.Id == ingredientsButton.Id)
            {
                return recipe.Ingredients.HasContent();
            }
            else if (clipboardButton.Id == directionsButton.Id)
            {
                return recipe.Directions.HasContent();
            }
            else if (clipboardButton.Id == notesButton.Id)
            {
                return recipe.Notes.HasContent();
            }
            else if (clipboardButton.Id == nutritionButton.Id)
            {
                return recipe.NutritionalInfo.HasContent();
            }

            return false;
        }

        /// <summary>
        /// Writes text into the field matching the button. Single-line fields are replaced after
        /// CleanAndCollapse, and multi-line fields get the text appended after a separator.
        /// </summary>
        private void UpdateClipboardFieldWithText(Button clipboardButton, string text)
        {
            if (downloaderFragment.EditRecipeInfo == null)
            {
                // Lets a recipe be built field by field without a prior download; the first tap
                // creates the EditRecipeInfo.
                downloaderFragment.EditRecipeInfo = new EditRecipeInfo();
            }

            var recipe = downloaderFragment.EditRecipeInfo.Recipe;

            if (clipboardButton.Id == nameButton.Id)
            {
                recipe.Name = text.CleanAndCollapse();
            }
            else if (clipboardButton.Id == prepTimeButton.Id)
            {
                recipe.PrepTime = text.CleanAndCollapse();
            }
            else if (clipboardButton.Id == cookTimeButton.Id)
            {
                recipe.CookTime = text.CleanAndCollapse();
            }
            else if (clipboardButton.Id == totalTimeButton.Id)
            {
                recipe.TotalTime = text.CleanAndCollapse();
            }
            else if (clipboardButton.Id == servingsButton.Id)
            {
                recipe.Servings = text.CleanAndCollapse();
            }
            else if (clipboardButton.Id == descriptionButton.Id)
            {
                recipe.Description = Append(recipe.Description, "\n\n");
            }
            else if (clipboardButton.Id == ingredientsButton.Id)
            {
                // Ingredients are joined with a single newline so each one stays on its own line.
                // Description, directions, notes and nutrition get a blank line between additions.
                recipe.Ingredients = Append(recipe.Ingredients, "\n");
            }
            else if (clipboardButton.Id == directionsButton.Id)
            {
                recipe.Directions = Append(recipe.Directions, "\n\n");
            }
            else if (clipboardButton.Id == notesButton.Id)
            {
                recipe.Notes = Append(recipe.Notes, "\n\n");
            }
            else if (clipboardButton.Id == nutritionButton.Id)
            {
                recipe.NutritionalInfo = Append(recipe.NutritionalInfo, "\n\n");
            }

            // The page being viewed becomes the recipe's source if none is set yet.
            AddSourceIfNeeded();

            // Local helper that captures text. With a null or empty field the result is just the
            // trimmed text: ("" + "\n" + "1 egg").Trim() gives "1 egg". With "1 egg" already
            // present it gives "1 egg\n2 cups flour".
            string Append(string value, string sep = "\n\n")
            {
                return ((value ?? "") + sep + text).Trim();
            }
        }

        /// <summary>
        /// Syncs the toolbar and clipboard row with the current EditRecipeInfo. With no recipe,
        /// every button is deselected, the thumbnail is cleared and the placeholder is shown.
        /// </summary>
        private void UpdateButtons()
        {
            // The main button saves when partial or downloaded data exists and downloads
            // otherwise; DownloadSaveButton_Click branches on the same HasData test.
            downloadSaveButton.Text = downloaderFragment.EditRecipeInfo?.HasData == true ? Localized.Save : Localized.Download;

            var recipe = downloaderFragment.EditRecipeInfo?.Recipe;
            nameButton.Selected = recipe?.Name.HasContent() ?? false;
            descriptionButton.Selected = recipe?.Description.HasContent() ?? false;
            ingredientsButton.Selected = recipe?.Ingredients.HasContent() ?? false;
            directionsButton.Selected = recipe?.Directions.HasContent() ?? false;
            prepTimeButton.Selected = recipe?.PrepTime.HasContent() ?? false;
            cookTimeButton.Selected = recipe?.CookTime.HasContent() ?? false;
            totalTimeButton.Selected = recipe?.TotalTime.HasContent() ?? false;
            nutritionButton.Selected = recipe?.NutritionalInfo.HasContent() ?? false;
            notesButton.Selected = recipe?.Notes.HasContent() ?? false;
            servingsButton.Selected = recipe?.Servings.HasContent() ?? false;

            // The thumbnail comes from PhotoManager for the current recipe. The placeholder stays
            // visible whenever no bitmap is returned.
            var bitmap = recipe == null ? null : PhotoManager.Shared.GetRecipeThumbnail(recipe, true);
            photoView.SetImageBitmap(bitmap);
            placeholderView.Visibility = bitmap == null ? ViewStates.Visible : ViewStates.Invisible;
        }

        /// <summary>
        /// Fills Source and SourceUrl from the WebView's current URL, but only when SourceUrl is
        /// null or blank, so a downloaded recipe keeps the URL it was parsed from.
        /// </summary>
        private void AddSourceIfNeeded()
        {
            var recipe = downloaderFragment.EditRecipeInfo?.Recipe;

            if (recipe != null && (recipe.SourceUrl == null || recipe.SourceUrl.IsBlank()))
            {
                var url = webView.Url;
                if (url != null)
                {
                    // Source falls back to the whole URL when Domain() returns null.
                    recipe.Source = url.Domain() ?? url;
                    recipe.SourceUrl = url;
                }
            }
        }

        private void ReloadStopButton_Click(object sender, EventArgs e)
        {
            // The button doubles as stop while a page is loading; UpdateWebViewControls swaps its
            // icon to match.
            if (isLoading)
            {
                webView.StopLoading();
            }
            else
            {
                webView.Reload();
            }
        }

        private void RecipeEditButton_Click(object sender, EventArgs e)
        {
            ShowEditRecipe();
        }

        private void ForwardButton_Click(object sender, EventArgs e)
        {
            webView.GoForward();
        }

        private void BackButton_Click(object sender, EventArgs e)
        {
            webView.GoBack();
        }

        private void ExpandButton_Click(object sender, EventArgs e)
        {
            // Toggles the phone-only clipboard row and rotates the arrow 180 degrees when it is
            // open and back to 0 when it is closed.
            if (clipboardContainer.Visibility == ViewStates.Visible)
            {
                clipboardContainer.Visibility = ViewStates.Gone;
                expandButton.Animate().Rotation(0).Start();
            }
            else
            {
                clipboardContainer.Visibility = ViewStates.Visible;
                expandButton.Animate().Rotation(180).Start();
            }
        }

        /// <summary>
        /// Opens the clipboard row on phones once the recipe has data, so the user sees which
        /// fields are filled. It never closes the row.
        /// </summary>
        private void ShowClipboardToolsIfHasData()
        {
            if (IsPhoneLayout)
            {
                if (downloaderFragment.EditRecipeInfo?.HasData == true && clipboardContainer.Visibility == ViewStates.Gone)
                {
                    clipboardContainer.Visibility = ViewStates.Visible;
                    expandButton.Animate().Rotation(180).Start();
                }
            }
        }

        private void DownloadSaveButton_Click(object sender, EventArgs e)
        {
            // Ignores taps while a download is already running, so only one download is in flight
            // at a time.
            if (downloaderFragment.IsDownloading)
            {
                return;
            }

            // When the recipe limit check fails, the purchase screen is shown and nothing is
            // downloaded or saved.
            if (!PurchaseManager.Shared.CheckRecipeLimit())
            {
                new PurchaseFragment(isPhoneLayout: false, shouldShowTrial: true).Show(FragmentManager, "purchase");
                return;
            }

            if (downloaderFragment.EditRecipeInfo?.HasData == true)
            {
                // Saving consumes the EditRecipeInfo, and Reset then clears the buttons and
                // collapses the clipboard row.
                downloaderFragment.SaveRecipeData();
                Reset();
            }
            else
            {
                var url = webView.Url;
                if (string.IsNullOrEmpty(url))
                {
                    this.ShowAlert(Localized.ErrorProcessingRecipe, Localized.ErrorProcessingRecipeDesc);
                }
                else if (url.Contains("google.com/amp/"))
                {
                    var alert = new AlertFragment(Localized.Error, Localized.GoogleAmpInstructions, Localized.Load, Localized.Cancel);
                    alert.SetTargetFragment(this, CONFIRM_LOAD_AMP);
                    alert.Show(FragmentManager, "alert");
                }
                else if (url.Contains("recipeapp.example/sites/"))
                {
                    this.ShowAlert(Localized.ErrorProcessingRecipe, Localized.IncorrectBrowserDownload);
                }
                else
                {
                    // The spinner stays up until the downloader calls RecipeDownloaded or
                    // RecipeErrored. The download itself runs without being awaited here.
                    progressDialog = ProgressDialog.Show(Context, "", GetString(Resource.String.indeterminateProgressSpinnerTitle), true);
                    downloaderFragment.DownloadRecipeAsync(webView, js.Value);
                }
            }
        }

        private void ResetButton_Click(object sender, EventArgs e)
        {
            Reset();
        }

        #endregion Context Menu

        #region Toolbar

        private void BookmarksButton_Click(object sender, EventArgs e)
        {
            // Passes the current page's URL and title so the bookmarks dialog can offer to save
            // them. Selecting a bookmark comes back through OnBookmarkSelected.
            var bookmarksFragment = new BookmarksFragment();
            var arguments = new Bundle();
            arguments.PutString("url", webView.Url);
            arguments.PutString("title", webView.Title);
            bookmarksFragment.Arguments = arguments;
            bookmarksFragment.SetTargetFragment(this, 0);
            bookmarksFragment.Show(FragmentManager, "bookmarks_dialog");
        }

        private void AddressBar_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            // Losing focus counts as confirming the typed address, so the text is loaded.
            if (sender == addressBar && !e.HasFocus)
            {
                LoadAddressBarText();
            }
        }

        private void AddressBar_KeyPress(object sender, View.KeyEventArgs e)
        {
            // Only Enter on key down triggers a load. Every other key is marked unhandled so the
            // EditText still processes it as normal typing.
            if (e.Event.Action == KeyEventActions.Down && e.KeyCode == Keycode.Enter)
            {
                LoadAddressBarText();
            }
            else
            {
                e.Handled = false;
            }
        }

        /// <summary>
        /// Clearing focus and hiding the keyboard return the screen to the page after a URL is
        /// submitted.
        /// </summary>
        private void LoadAddressBarText()
        {
            addressBar.ClearFocus();
            LoadAddressBarUrl();
            this.HideSoftKeyboard();
        }

        private void AddressBar_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            LoadAddressBarText();
            e.Handled = true;
        }

        #endregion Toolbar

        #region Interaction

        public override bool BackPressed()
        {
            // The back key walks the WebView's history first. Only when there is no earlier page
            // does it fall through to the base fragment behaviour.
            if (webView.CanGoBack())
            {
                webView.GoBack();
                return true;
            }

            return base.BackPressed();
        }

        /// <summary>
        /// Called after page starts and finishes. It enables back and forward from the WebView's
        /// history and dims disabled buttons to 30% opacity.
        /// </summary>
        public void UpdateWebViewControls()
        {
            var backEnabled = webView.CanGoBack();
            var forwardEnabled = webView.CanGoForward();
            backButton.Enabled = backEnabled;
            forwardButton.Enabled = forwardEnabled;
            backButton.Alpha = backButton.Enabled ? 1.0f : 0.3f;
            forwardButton.Alpha = forwardButton.Enabled ? 1.0f : 0.3f;

            if (isLoading)
            {
                reloadStopButton.SetImageDrawable(Context.GetDrawable(Resource.Drawable.cancel));
            }
            else
            {
                reloadStopButton.SetImageDrawable(Context.GetDrawable(Resource.Drawable.reload));
            }
        }

        private void LoadAddressBarUrl()
        {
            LoadUrl(addressBar.Text.Trim());
        }

        private void LoadUrl(string txt)
        {
            // Blank input does nothing, so an empty address bar submitted on focus loss does not
            // navigate.
            if (string.IsNullOrWhiteSpace(txt))
            {
                return;
            }

            // Assume a Search
            if (txt.Contains(" ") || !txt.Contains("."))
            {
                var search = WebUtility.UrlEncode(txt);
                var url = "http://www.google.com/search?q=" + search;
                webView.LoadUrl(url);
                return;
            }
            // Load as url
            else
            {
                var url = txt.StartsWith("http") ? txt : "http://" + txt;
                webView.LoadUrl(url);
            }
        }

        /// <summary>
        /// EvaluateJavascript hands back the script's result JSON-encoded, so the selection arrives
        /// wrapped in quotes; GetSelectionAsync unwraps it.
        /// </summary>
        private void GetSelection(Action<string> result)
        {
            webView.EvaluateJavascript("window.getSelection().toString()", new JavascriptResult(result));
        }

        /// <summary>
        /// Wraps the callback-based selection query in a task. An empty selection yields an empty
        /// string, and ClipboardButton_Click treats it like null, falling back to the clipboard.
        /// </summary>
        private Task<string> GetSelectionAsync()
        {
            var tcs = new TaskCompletionSource<string>();
            GetSelection((result) =>
            {
                var text = result?.ToString();
                if (string.IsNullOrEmpty(text))
                {
                    tcs.TrySetResult(null);
                }
                else
                {
                    // JToken.Parse turns the JSON string literal back into plain text, undoing
                    // quote wrapping and escapes.
                    var value = (string)JToken.Parse(text);
                    tcs.TrySetResult(value);
                }
            });
            return tcs.Task;
        }

        private void ClearSelection()
        {
            webView.EvaluateJavascript("window.getSelection().removeAllRanges()", null);
        }

        public void OnBookmarkSelected(string url)
        {
            webView.LoadUrl(url);
        }

        #endregion Interaction

        #region Downloader

        /// <summary>
        /// Retained across configuration changes, it keeps recipe data, the pending image URL and
        /// running tasks alive while BrowserFragment's view is rebuilt. It reaches the browser
        /// through ParentFragment, so results are dropped if it has no parent at that moment.
        /// </summary>
        private class RecipeDownloaderFragment : AndroidX.Fragment.App.Fragment
        {
            /// <summary>
            /// The recipe being assembled. Null means nothing is in progress, and the UI shows
            /// Download rather than Save.
            /// </summary>
            public EditRecipeInfo EditRecipeInfo;
            public bool IsDownloading = false;
            public string WebViewImageUrl;
            /// <summary>
            /// Set only while the page HTML is being pulled from the WebView and cleared once that
            /// step completes; OnDestroy in the parent cancels it.
            /// </summary>
            public CancellationTokenSource Cts;

            public RecipeDownloaderFragment()
            {
                RetainInstance = true;
            }

            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);

                if (savedInstanceState != null)
                {
                    // Rebuilds the recipe from JSON after process death, where the retained
                    // instance itself is lost.
                    EditRecipeInfo = EditRecipeInfo.FromJSON(savedInstanceState.GetString("edit_recipe_info"));
                }
            }

            public override void OnSaveInstanceState(Bundle outState)
            {
                if (EditRecipeInfo != null)
                {
                    // Nothing is written when there is no recipe, so OnCreate gets no
                    // "edit_recipe_info" key back in that case.
                    outState.PutString("edit_recipe_info", EditRecipeInfo.ToJSON());
                }

                base.OnSaveInstanceState(outState);
            }

            public void ResetRecipeData()
            {
                // Cancels pending edits before dropping the reference, so changes made to the
                // recipe object are discarded.
                EditRecipeInfo?.CancelEdits();
                EditRecipeInfo = null;
            }

            public void SaveRecipeData()
            {
                EditRecipeInfo?.SaveRecipe();
                EditRecipeInfo = null;
            }

            /// <summary>
            /// Clears any partial recipe, extracts HTML and CSS from the page, sends them to the
            /// parsing API, fills a new recipe and fetches its main image. It ends by calling
            /// RecipeDownloaded or RecipeErrored on the parent, and IsDownloading is reset whatever
            /// the outcome.
            /// </summary>
            public async void DownloadRecipeAsync(WebView webView, string js)
            {
                Log.Info($"Downloading from {webView.Url}...");
                EditRecipeInfo = null;
                IsDownloading = true;

                // The URL is captured before any await, so navigation during the download cannot
                // change the source URL sent to the API or stored on the recipe.
                var currentUrl = webView.Url;

                try
                {
                    // Get the HTML from the WebView
                    Cts = new CancellationTokenSource();
                    Log.Info($"Retrieving HTML from {currentUrl}");
                    var (css, html) = await GetStylesAndHtml(webView, js, Cts.Token);
                    // Cancellation applies only to the JavaScript extraction step; the API call
                    // and image download below cannot be cancelled through this token.
                    Cts = null;

                    // Parse recipe via API
                    Log.Info("Parsing HTML");
                    var json = await ApiClient.Shared.ParseRecipeAsync(currentUrl, html, css);
                    EditRecipeInfo = new EditRecipeInfo();
                    var recipe = EditRecipeInfo.Recipe;
                    UpdateRecipeWithJson(recipe, json, currentUrl);
                    Log.Info($"Recipe downloaded: {recipe.Name} from {currentUrl}");

                    // Get recipe image
                    if (!string.IsNullOrEmpty(recipe.ImageUrl))
                    {
                        Log.Debug($"Recipe image found: {recipe.ImageUrl}");

                        // Load image
                        try
                        {
                            // An image failure does not fail the recipe: the thumbnail is deleted
                            // and the recipe is still reported as downloaded.
                            var data = await PhotoManager.Shared.DownloadWebImageAsync(recipe.ImageUrl);
                            EditRecipeInfo.AddThumbnail(data, recipe.ImageUrl);
                        }
                        catch (Exception e)
                        {
                            Log.Error($"Image at {recipe.ImageUrl} could not be downloaded. Error: {e.Message}");
                            EditRecipeInfo.DeleteThumbnail();
                        }
                    }

                    (ParentFragment as BrowserFragment)?.RecipeDownloaded();
                }
                catch (Exception e)
                {
                    Log.Error($"Error downloading recipe: {currentUrl}. Error: {e.Message}");
                    (ParentFragment as BrowserFragment)?.RecipeErrored(e);
                }
                finally
                {
                    IsDownloading = false;
                }
            }

            /// <summary>
            /// Downloads the long-pressed image and adds it as a photo on the current recipe,
            /// creating the recipe if none exists. The parent shows a spinner while it runs.
            /// </summary>
            public async void AddImageUrlToRecipe()
            {
                if(WebViewImageUrl == null) { return; }

                if(EditRecipeInfo == null)
                {
                    EditRecipeInfo = new EditRecipeInfo();
                }

                try
                {
                    (ParentFragment as BrowserFragment)?.RecipeImageDownloading();

                    var data = await PhotoManager.Shared.DownloadWebImageAsync(WebViewImageUrl);
                    EditRecipeInfo.AddPhoto(data, PhotoManager.ExifOrientation.Normal, true);

                    (ParentFragment as BrowserFragment)?.RecipeImageDownloaded();
                }
                catch (Exception e)
                {
                    Log.Error($"Error downloading image: {WebViewImageUrl}. Error: {e.Message}");
                    (ParentFragment as BrowserFragment)?.RecipeImageErrored(e);
                }
                finally
                {
                    // Each image action consumes the stored URL, so a later menu choice cannot act
                    // on an image from an earlier long press.
                    WebViewImageUrl = null;
                }
            }

            /// <summary>
            /// Saves the long-pressed image into the public Pictures directory and passes the file
            /// path to Files.ScanFile. Failures surface through RecipeImageErrored as a toast.
            /// </summary>
            public async void SaveImageUrlToPhotoLibrary()
            {
                if (WebViewImageUrl == null) { return; }

                try
                {
                    (ParentFragment as BrowserFragment)?.RecipeImageDownloading();
                    var data = await PhotoManager.Shared.DownloadWebImageAsync(WebViewImageUrl);
                    
                    // Save
                    var directory = Environment.GetExternalStoragePublicDirectory(Environment.DirectoryPictures);
                    var filepath = GetFullPathForImageUrl(directory.AbsolutePath);
                    File.WriteAllBytes(filepath, data);
                    Files.ScanFile(filepath);

                    (ParentFragment as BrowserFragment)?.RecipeImageDownloaded();
                }
                catch (Exception e)
                {
                    Log.Error($"Error downloading image: {WebViewImageUrl}. Error: {e.Message}");
                    (ParentFragment as BrowserFragment)?.RecipeImageErrored(e);
                }
                finally
                {
                    WebViewImageUrl = null;
                }
            }

            /// <summary>
            /// Copies the long-pressed image to the clipboard. The file is written under the
            /// external cache directory and shared as a FileProvider content URI rather than a file
            /// path.
            /// </summary>
            public async void CopyImageToClipboard()
            {
                if (WebViewImageUrl == null) { return; }

                try
                {
                    (ParentFragment as BrowserFragment)?.RecipeImageDownloading();
                    var data = await PhotoManager.Shared.DownloadWebImageAsync(WebViewImageUrl);

                    var directory = Path.Combine(global::Android.App.Application.Context.ExternalCacheDir.Path, "ClipboardImages");
                    // The ClipboardImages folder is created on first use; CreateDirectory is
                    // skipped once it exists.
                    if (!Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }
                    var path = GetFullPathForImageUrl(directory);
                    File.WriteAllBytes(path, data);
                    var image = new Java.IO.File(path);
                    var contentUri = AndroidX.Core.Content.FileProvider.GetUriForFile(Context, Files.Authority, image);
                    var clipboard = Context.GetSystemService(Context.ClipboardService) as ClipboardManager;
                    var clip = ClipData.NewUri(Context.ContentResolver, "paprika web image", contentUri);
                    clipboard.PrimaryClip = clip;

                    (ParentFragment as BrowserFragment)?.RecipeImageDownloaded();
                }
                catch (Exception e)
                {
                    Log.Error($"Error downloading image: {WebViewImageUrl}. Error: {e.Message}");
                    (ParentFragment as BrowserFragment)?.RecipeImageErrored(e);
                }
                finally
                {
                    WebViewImageUrl = null;
                }
            }

            /// <summary>
            /// Builds a file path from the image URL's last path segment, with the query and
            /// fragment removed by GetLeftPart. For example, a path ending "/img/cake.jpg?w=600"
            /// gives "&lt;new guid&gt;-cake.jpg", so repeated saves do not overwrite each other.
            /// </summary>
            private string GetFullPathForImageUrl(string directoryPath)
            {
                var filename = Path.GetFileName(new Uri(WebViewImageUrl).GetLeftPart(UriPartial.Path));
                filename = filename == null ? PhotoManager.Shared.NewFilename() : $"{Guid.NewGuid().ToString()}-{filename}";
                return Path.Combine(directoryPath, filename);
            }

            /// <summary>
            /// Runs the browser script plus a call to PaprikaGetHtmlAndStyles in the page and
            /// completes with its styles and html members. A result of "null" faults the task, and
            /// cancelling the token cancels it.
            /// </summary>
            private Task<(string, string)> GetStylesAndHtml(WebView webView, string js, CancellationToken token)
            {
                var tcs = new TaskCompletionSource<(string, string)>();
                // TrySet is used throughout because cancellation and the script callback can both
                // race to complete the same task.
                token.Register(() => tcs.TrySetCanceled());

                webView.EvaluateJavascript(js + "; PaprikaGetHtmlAndStyles();", new JavascriptResult((result) =>
                {
                    if (result == "null")
                    {
                        tcs.TrySetException(new Exception("Unable to parse HTML."));
                    }
                    else
                    {
                        // The script is expected to return an object with "styles" and "html"
                        // members. A missing member comes back as null rather than throwing.
                        var json = JObject.Parse(result);
                        var css = (string)json["styles"];
                        var html = (string)json["html"];
                        tcs.TrySetResult((css, html));
                    }
                }));

                return tcs.Task;
            }

            /// <summary>
            /// Copies the parsed fields onto the recipe. Keys absent from the API response become
            /// null, and Source and SourceUrl always come from the page URL instead of the
            /// response.
            /// </summary>
            private void UpdateRecipeWithJson(Recipe recipe, JToken json, string url)
            {
                // Update
                recipe.Name = (string)json["name"];
                recipe.CookTime = (string)json["cook_time"];
                recipe.PrepTime = (string)json["prep_time"];
                recipe.TotalTime = (string)json["total_time"];
                recipe.Difficulty = (string)json["difficulty"];
                recipe.Servings = (string)json["servings"];
                recipe.Ingredients = (string)json["ingredients"];
                recipe.Directions = (string)json["directions"];
                recipe.Notes = (string)json["notes"];
                recipe.NutritionalInfo = (string)json["nutritional_info"];
                recipe.Description = (string)json["description"];
                recipe.Source = url.DisplaySource();
                recipe.SourceUrl = url;
                recipe.ImageUrl = (string)json["image_url"];
            }
        }

        #endregion Downloader

        #region IEditRecipeListener

        /// <summary>
        /// Called by the downloader on success. It drops the spinner and opens the editor with the
        /// parsed recipe.
        /// </summary>
        public void RecipeDownloaded()
        {
            progressDialog?.Dismiss();
            ShowEditRecipe();
        }

        /// <summary>
        /// Opens the editor on a JSON copy of the current recipe, creating an empty one first if
        /// needed. Because the editor works on a copy, its changes come back only through the
        /// listener callbacks, for example EditRecipeCollapsed.
        /// </summary>
        private void ShowEditRecipe()
        {
            if (downloaderFragment.EditRecipeInfo == null)
            {
                downloaderFragment.EditRecipeInfo = new EditRecipeInfo();
            }
            AddSourceIfNeeded();
            var editRecipeFragment = new EditRecipeFragment();
            Bundle arguments = new Bundle();
            arguments.PutString("edit_recipe_info", downloaderFragment.EditRecipeInfo.ToJSON());
            // Tells the editor it was opened from the browser.
            arguments.PutBoolean("is_browser", true);
            editRecipeFragment.Arguments = arguments;
            editRecipeFragment.SetTargetFragment(this, 0);
            editRecipeFragment.Show(FragmentManager, "editRecipe");
        }

        /// <summary>
        /// The exception is not shown; any failure, cancellation included, gives the same generic
        /// processing error.
        /// </summary>
        public void RecipeErrored(Exception error)
        {
            progressDialog?.Dismiss();
            this.ShowAlert(Localized.ErrorProcessingRecipe, Localized.ErrorProcessingRecipeDesc);
        }

        /// <summary>
        /// Cancels and drops the current recipe, refreshes the buttons and thumbnail, and on phones
        /// collapses the clipboard row with the arrow turned back.
        /// </summary>
        private void Reset()
        {
            downloaderFragment.ResetRecipeData();
            UpdateButtons();

            if (IsPhoneLayout)
            {
                clipboardContainer.Visibility = ViewStates.Gone;
                expandButton.Animate().Rotation(0).Start();
            }
        }

        #endregion IEditRecipeListener

        #region Images

        /// <summary>
        /// Shared completion path for all three image actions. It dismisses the spinner and
        /// refreshes the UI, since adding a photo can change the thumbnail and the data state.
        /// </summary>
        public void RecipeImageDownloaded()
        {
            progressDialog?.Dismiss();
            progressDialog = null;

            UpdateButtons();
            ShowClipboardToolsIfHasData();
        }

        public void RecipeImageErrored(Exception e)
        {
           progressDialog?.Dismiss();
           progressDialog = null;

            // The specific error is not shown; a short toast reports any image failure.
            Toast.MakeText(Context, Resource.String.browser_error_processing_image, ToastLength.Short).Show();
        }

        public void RecipeImageDownloading()
        {
            // Assigns a new spinner each time. The matching Downloaded or Errored callback
            // dismisses it and clears the field.
            progressDialog = ProgressDialog.Show(Context, "", Localized.Downloading, true);
        }

        #endregion Images

        #region Edit Recipe Listener

        /// <summary>
        /// The editor was closed without saving. Its copy of the recipe replaces the downloader's,
        /// so later field taps and saves build on the user's edits.
        /// </summary>
        public void EditRecipeCollapsed(EditRecipeInfo editRecipeInfo)
        {
            downloaderFragment.EditRecipeInfo = editRecipeInfo;
            UpdateButtons();
            ShowClipboardToolsIfHasData();
        }

        public void EditRecipeSaved(EditRecipeInfo editRecipeInfo)
        {
            // After the editor saves, the browser's copy is discarded and the UI reset. A review
            // prompt may then be shown if PurchaseManager allows it.
            Reset();

            if (PurchaseManager.Shared.ShouldShowReviewPrompt())
            {
                reviewPrompt?.Show();
            }
        }

        public void EditRecipeReset()
        {
            Reset();
        }

        /// <summary>
        /// Cancelling keeps the browser's current recipe unchanged.
        /// </summary>
        public void EditRecipeCancel()
        {
        }

        public void AlertAcknowledged(int requestCode, DialogButtonType button)
        {
            if (requestCode == CONFIRM_LOAD_AMP && button == DialogButtonType.Positive)
            {
                // Only the AMP alert's positive button acts. It sends the page to the URL in its
                // rel=canonical link, so Download can then run on that page.
                webView.EvaluateJavascript("javascript:window.location=document.querySelector('link[rel=canonical]').href", null);
            }
        }
        #endregion Edit Recipe Listener
    }
}
