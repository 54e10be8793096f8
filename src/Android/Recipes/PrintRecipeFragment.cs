/*
 * Lets the user choose print layout options for one or more recipes, builds the recipe HTML off
 * the UI thread, renders it in a WebView and hands it to the Android print framework.
 * PrintRecipeFragment copies its spinners, steppers and checkboxes into RecipeHtmlOptions, saves
 * them as defaults, and asks a retained child PrintTask to generate the HTML. The task survives
 * view recreation, so a rebuilt fragment can show the progress dialog again. PrintTask wraps the
 * HTML in a RecipePrintRequest. For full pages, that request starts the print job when the WebView
 * finishes loading. For other page types it waits for the page's script to call renderComplete
 * through the "paprika" JavaScript interface. Cancelling the progress dialog sets IsCancelled, so
 * a later render completion does not start a job.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Print;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Java.Interop;
using Paprika.Android.Base;
using Paprika.Android.Extensions;
using Paprika.Android.Utils;
using Paprika.Android.Views;
using Paprika.Shared.Ingredients;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;
using Orientation = Paprika.Shared.Utils.Orientation;

namespace Paprika.Android.Recipes
{
    public class PrintRecipeFragment : BaseFragment
    {
        /// <summary>
        /// Holds the chosen settings. Defaults are loaded only in the recipe-list constructor, and
        /// PrintClicked overwrites every field from the controls before printing.
        /// </summary>
        private RecipeHtmlOptions Options = new RecipeHtmlOptions();

        private ViewGroup PaperSizeContainer;
        private ViewGroup OrientationContainer;
        private ViewGroup PageMarginsContainer;
        private ViewGroup CardOptionsContainer;
        private ViewGroup DividerTypeContainer;
        private ViewGroup LayoutTypeContainer;
        private ViewGroup PhotoOptionsContainer;
        private ViewGroup PhotoTypeContainer;
        private ViewGroup ThumbnailSizeContainer;
        private ViewGroup ThumbnailPositionContainer;
        private ViewGroup PhotoSizeContainer;

        private Spinner PageTypeSpinner;
        private Spinner PaperSizeSpinner;
        private Spinner OrientationSpinner;
        private Spinner FontSizeSpinner;
        private Spinner CardSizeSpinner;
        private Spinner DividerTypeSpinner;
        private Spinner LayoutTypeSpinner;
        private Spinner PhotoTypeSpinner;
        private Spinner ThumbnailSizeSpinner;
        private Spinner ThumbnailPositionSpinner;
        private Spinner PhotoSizeSpinner;

        private Stepper PageMarginStepper;
        private Stepper CardMarginStepper;

        private CheckBox ShowInfoCheckbox;
        private CheckBox ShowNotesCheckbox;
        private CheckBox ShowNutritionCheckbox;

        private Button PrintButton;

        /// <summary>
        /// Retained child fragment registered under the tag "task". Its IsProcessing and
        /// IsCancelled flags outlive this fragment's view.
        /// </summary>
        private PrintTask Task;

        private ProgressDialog progressDialog;

        /// <summary>
        /// Needed so the framework can recreate the fragment. All per-instance input is read back
        /// from Arguments.
        /// </summary>
        public PrintRecipeFragment()
        {
        }

        /// <summary>
        /// Only the recipe IDs and the optional measurement system go into the Arguments bundle, so
        /// they survive recreation. The measurement system is stored as an int, and it is left out
        /// entirely when null, which is how PrintClicked tells "no override" apart.
        /// </summary>
        public PrintRecipeFragment(List<Recipe> recipes, MeasurementSystem? measurementSystem = null) : this()
        {
            var recipeIds = recipes.Select(o => o.Id).ToArray();
            var args = new Bundle();
            args.PutLongArray("recipe_ids", recipeIds);
            if (measurementSystem != null)
            {
                args.PutInt("measurement_system", (int)measurementSystem);
            }
            Arguments = args;

            Options.LoadDefaults();
            Options.HtmlType = HtmlType.Print;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_print_options, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            PaperSizeContainer = view.FindViewById<ViewGroup>(Resource.Id.containerPaperSize);
            OrientationContainer = view.FindViewById<ViewGroup>(Resource.Id.containerOrientation);
            PageMarginsContainer = view.FindViewById<ViewGroup>(Resource.Id.containerPageMargins);
            CardOptionsContainer = view.FindViewById<ViewGroup>(Resource.Id.containerCardSize);
            DividerTypeContainer = view.FindViewById<ViewGroup>(Resource.Id.containerDividerType);
            LayoutTypeContainer = view.FindViewById<ViewGroup>(Resource.Id.containerLayoutType);
            PhotoOptionsContainer = view.FindViewById<ViewGroup>(Resource.Id.containerPhotoOptions);
            PhotoTypeContainer = view.FindViewById<ViewGroup>(Resource.Id.containerPhotoType);
            ThumbnailPositionContainer = view.FindViewById<ViewGroup>(Resource.Id.containerThumbnailPosition);
            ThumbnailSizeContainer = view.FindViewById<ViewGroup>(Resource.Id.containerThumbnailSize);
            PhotoSizeContainer = view.FindViewById<ViewGroup>(Resource.Id.containerPhotoSize);

            PageTypeSpinner = view.FindViewById<Spinner>(Resource.Id.spinnerPageType);
            PaperSizeSpinner = view.FindViewById<Spinner>(Resource.Id.spinnerPaperSize);
            OrientationSpinner = view.FindViewById<Spinner>(Resource.Id.spinnerOrientation);
            FontSizeSpinner = view.FindViewById<Spinner>(Resource.Id.spinnerFontSize);
            CardSizeSpinner = view.FindViewById<Spinner>(Resource.Id.spinnerCardSize);
            DividerTypeSpinner = view.FindViewById<Spinner>(Resource.Id.spinnerDividerType);
            LayoutTypeSpinner = view.FindViewById<Spinner>(Resource.Id.spinnerLayoutType);
            PhotoTypeSpinner = view.FindViewById<Spinner>(Resource.Id.spinnerPhotoType);
            ThumbnailSizeSpinner = view.FindViewById<Spinner>(Resource.Id.spinnerThumbnailSize);
            ThumbnailPositionSpinner = view.FindViewById<Spinner>(Resource.Id.spinnerThumbnailPosition);
            PhotoSizeSpinner = view.FindViewById<Spinner>(Resource.Id.spinnerPhotoSize);

            CardMarginStepper = view.FindViewById<Stepper>(Resource.Id.stepperCardMargins);
            PageMarginStepper = view.FindViewById<Stepper>(Resource.Id.stepperPageMargins);

            ShowInfoCheckbox = view.FindViewById<CheckBox>(Resource.Id.checkShowInfo);
            ShowNotesCheckbox = view.FindViewById<CheckBox>(Resource.Id.checkShowNotes);
            ShowNutritionCheckbox = view.FindViewById<CheckBox>(Resource.Id.checkShowNutrition);

            PrintButton = view.FindViewById<Button>(Resource.Id.btnPrint);
            PrintButton.Click += PrintClicked;

            toolbar.SetTitle(Resource.String.title_print_options);

            // Each spinner lists the matching All collection and starts at the IndexOf of the
            // current option. PrintClicked and UpdateOptions map positions back through the same
            // lists, so adapter order and list order must stay identical.
            PageTypeSpinner.Adapter = new SpinnerArrayAdapter<PageType>(Activity, PageTypes.All, o => PageTypes.GetTitle(o));
            PageTypeSpinner.SetSelection(PageTypes.All.IndexOf(Options.PageType));
            // Page type and photo type changes re-run UpdateOptions, which shows or hides the
            // dependent option groups.
            PageTypeSpinner.ItemSelected += PageTypeSelected;

            PaperSizeSpinner.Adapter = new SpinnerArrayAdapter<PaperSize>(Activity, PaperSizes.All, o => PaperSizes.GetTitle(o));
            PaperSizeSpinner.SetSelection(PaperSizes.All.IndexOf(Options.PaperSize));

            OrientationSpinner.Adapter = new SpinnerArrayAdapter<Orientation>(Activity, Orientations.All, o => Orientations.GetTitle(o));
            OrientationSpinner.SetSelection(Orientations.All.IndexOf(Options.Orientation));

            FontSizeSpinner.Adapter = new SpinnerArrayAdapter<FontSize>(Activity, FontSizes.All, o => FontSizes.GetTitle(o));
            FontSizeSpinner.SetSelection(FontSizes.All.IndexOf(Options.FontSize));

            CardSizeSpinner.Adapter = new SpinnerArrayAdapter<CardSize>(Activity, CardSizes.All, o => CardSizes.GetTitle(o));
            CardSizeSpinner.SetSelection(CardSizes.All.IndexOf(Options.CardSize));

            DividerTypeSpinner.Adapter = new SpinnerArrayAdapter<DividerType>(Activity, DividerTypes.All, o => DividerTypes.GetTitle(o));
            DividerTypeSpinner.SetSelection(DividerTypes.All.IndexOf(Options.DividerType));

            LayoutTypeSpinner.Adapter = new SpinnerArrayAdapter<LayoutType>(Activity, LayoutTypes.All, o => LayoutTypes.GetTitle(o));
            LayoutTypeSpinner.SetSelection(LayoutTypes.All.IndexOf(Options.LayoutType));

            PhotoTypeSpinner.Adapter = new SpinnerArrayAdapter<PhotoType>(Activity, PhotoTypes.All, o => PhotoTypes.GetTitle(o));
            PhotoTypeSpinner.SetSelection(PhotoTypes.All.IndexOf(Options.PhotoType));
            PhotoTypeSpinner.ItemSelected += PhotoTypeSelected;

            ThumbnailSizeSpinner.Adapter = new SpinnerArrayAdapter<ThumbnailSize>(Activity, ThumbnailSizes.All, o => ThumbnailSizes.GetTitle(o));
            ThumbnailSizeSpinner.SetSelection(ThumbnailSizes.All.IndexOf(Options.ThumbnailSize));

            ThumbnailPositionSpinner.Adapter = new SpinnerArrayAdapter<ThumbnailPosition>(Activity, ThumbnailPositions.All, o => ThumbnailPositions.GetTitle(o));
            ThumbnailPositionSpinner.SetSelection(ThumbnailPositions.All.IndexOf(Options.ThumbnailPosition));

            PhotoSizeSpinner.Adapter = new SpinnerArrayAdapter<PhotoSize>(Activity, PhotoSizes.All, o => PhotoSizes.GetTitle(o));
            PhotoSizeSpinner.SetSelection(PhotoSizes.All.IndexOf(Options.PhotoSize));

            // Both margin steppers move in 0.05-inch steps up to 4.0 inches and display their
            // value through Localized.InchMargins.
            CardMarginStepper.Increment = 0.05M;
            CardMarginStepper.MaxValue = 4.0M;
            CardMarginStepper.Formatter = o => string.Format(Localized.InchMargins, o);
            CardMarginStepper.Value = Options.CardMargins;

            PageMarginStepper.Increment = 0.05M;
            PageMarginStepper.MaxValue = 4.0M;
            PageMarginStepper.Formatter = o => string.Format(Localized.InchMargins, o);
            PageMarginStepper.Value = Options.PageMargins;

            ShowInfoCheckbox.Checked = Options.ShowInfo;
            ShowNotesCheckbox.Checked = Options.ShowNotes;
            ShowNutritionCheckbox.Checked = Options.ShowNutrition;

            // After recreation the retained task is found by its tag. If it is still generating or
            // rendering, the progress dialog is shown again, posted through Dispatcher.Main.
            // Otherwise a new task is added with CommitNow, so it is attached before any Print
            // click can reach it.
            Task = ChildFragmentManager.FindFragmentByTag("task") as PrintTask;
            if (Task != null)
            {
                if (Task.IsProcessing)
                {
                    Dispatcher.Main(() => ShowProgressDialog());
                }
            }
            else
            {
                Task = new PrintTask();
                ChildFragmentManager.BeginTransaction().Add(Task, "task").CommitNow();
            }
        }

        /// <summary>
        /// Dismisses the dialog that belongs to the old view. OnViewCreated shows a new one if the
        /// task is still processing.
        /// </summary>
        public override void OnDestroyView()
        {
            base.OnDestroyView();
            if (progressDialog != null)
            {
                progressDialog.Dismiss();
                progressDialog = null;
            }
        }

        /// <summary>
        /// Both selection handlers only refresh visibility; the options object is not touched until
        /// Print is clicked.
        /// </summary>
        private void PageTypeSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            UpdateOptions();
        }

        private void PhotoTypeSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            UpdateOptions();
        }

        /// <summary>
        /// Copies every control into Options, indexing each All list by the spinner position.
        /// Defaults are saved before the measurement system override is applied from Arguments.
        /// </summary>
        private void PrintClicked(object sender, EventArgs e)
        {
            Options.PageType = PageTypes.All[PageTypeSpinner.SelectedItemPosition];
            Options.PaperSize = PaperSizes.All[PaperSizeSpinner.SelectedItemPosition];
            Options.Orientation = Orientations.All[OrientationSpinner.SelectedItemPosition];
            Options.CardSize = CardSizes.All[CardSizeSpinner.SelectedItemPosition];
            Options.FontSize = FontSizes.All[FontSizeSpinner.SelectedItemPosition];
            Options.DividerType = DividerTypes.All[DividerTypeSpinner.SelectedItemPosition];
            Options.LayoutType = LayoutTypes.All[LayoutTypeSpinner.SelectedItemPosition];
            Options.PhotoType = PhotoTypes.All[PhotoTypeSpinner.SelectedItemPosition];
            Options.ThumbnailSize = ThumbnailSizes.All[ThumbnailSizeSpinner.SelectedItemPosition];
            Options.ThumbnailPosition = ThumbnailPositions.All[ThumbnailPositionSpinner.SelectedItemPosition];
            Options.PhotoSize = PhotoSizes.All[PhotoSizeSpinner.SelectedItemPosition];
            Options.CardMargins = CardMarginStepper.Value;
            Options.PageMargins = PageMarginStepper.Value;
            Options.ShowInfo = ShowInfoCheckbox.Checked;
            Options.ShowNotes = ShowNotesCheckbox.Checked;
            Options.ShowNutrition = ShowNutritionCheckbox.Checked;
            Options.SaveDefaults();

            if (Arguments.ContainsKey("measurement_system"))
            {
                Options.MeasurementSystem = (MeasurementSystem)Arguments.GetInt("measurement_system");
            }

            LoadHtml();
        }

        /// <summary>
        /// Flags are set before the load begins, so a cancel arriving during generation is seen by
        /// RenderComplete.
        /// </summary>
        private void LoadHtml()
        {
            ShowProgressDialog();
            Task.IsProcessing = true;
            Task.IsCancelled = false;
            var recipeIds = Arguments.GetLongArray("recipe_ids");
            Task.PerformLoad(recipeIds, Options);
        }

        /// <summary>
        /// Receives the progress dialog's cancel, because ShowProgressDialog registers this
        /// fragment as its listener. The HTML work keeps running, but RenderComplete will skip the
        /// print job.
        /// </summary>
        public override void OnCancel(IDialogInterface dialog)
        {
            base.OnCancel(dialog);
            Task.IsCancelled = true;
            Task.IsProcessing = false;
        }

        /// <summary>
        /// Visibility rules. IndexCards hides paper size, orientation and page margins and shows
        /// card options. FullPage does the reverse and also shows layout and photo options. A page
        /// type that is neither shows both paper and card groups. Thumbnail size and position need
        /// FullPage and a photo type other than None. Photo size needs FullPage with AllPhotos. The
        /// divider choice appears only for more than one recipe.
        /// </summary>
        private void UpdateOptions()
        {
            var page = PageTypes.All[PageTypeSpinner.SelectedItemPosition];
            var photo = PhotoTypes.All[PhotoTypeSpinner.SelectedItemPosition];

            PaperSizeContainer.SetVisible(page != PageType.IndexCards);
            OrientationContainer.SetVisible(page != PageType.IndexCards);
            PageMarginsContainer.SetVisible(page != PageType.IndexCards);

            CardOptionsContainer.SetVisible(page != PageType.FullPage);

            var recipeIds = Arguments.GetLongArray("recipe_ids");
            DividerTypeContainer.SetVisible(recipeIds.Length > 1);

            LayoutTypeContainer.SetVisible(page == PageType.FullPage);
            PhotoOptionsContainer.SetVisible(page == PageType.FullPage);
            PhotoTypeContainer.SetVisible(page == PageType.FullPage);

            ThumbnailSizeContainer.SetVisible(page == PageType.FullPage && photo != PhotoType.None);
            PhotoSizeContainer.SetVisible(page == PageType.FullPage && photo == PhotoType.AllPhotos);
            ThumbnailPositionContainer.SetVisible(page == PageType.FullPage && photo != PhotoType.None);
        }

        /// <summary>
        /// The dialog is cancellable, and its cancel is routed to OnCancel above. Because the
        /// reference is replaced without dismissing, callers show it only when no dialog is up.
        /// </summary>
        public void ShowProgressDialog()
        {
            progressDialog = ProgressDialog.Show(Context, "", Localized.Processing);
            progressDialog.SetCancelable(true);
            progressDialog.SetOnCancelListener(this);
        }

        public void HideProgressDialog()
        {
            if (progressDialog != null)
            {
                progressDialog.Dismiss();
                progressDialog = null;
            }
        }
    }

    /// <summary>
    /// UI-less fragment that keeps RetainInstance set, so its flags and in-flight load persist
    /// across configuration changes of the parent.
    /// </summary>
    public class PrintTask : AndroidX.Fragment.App.Fragment
    {
        private bool Debug;

        public bool IsCancelled { get; set; }
        public bool IsProcessing { get; set; }

        public PrintTask()
        {
            RetainInstance = true;
        }

        /// <summary>
        /// The HTML is built on the thread pool. Any page type other than FullPage uses the index
        /// card generator. The await resumes on the caller's synchronization context, which is the
        /// UI thread when called from the Print click, before the WebView-based request is created.
        /// </summary>
        public async void PerformLoad(long[] recipeIds, RecipeHtmlOptions options)
        {
            var html = await Task.Run(() => (options.PageType != PageType.FullPage) ? Html.IndexCardHtml(recipeIds, options) : Html.RecipeHtml(recipeIds, options));
            // When Debug is true, the generated HTML is also written to recipe.html in the local
            // data directory.
            if (Debug)
            {
                File.WriteAllText(Path.Combine(Files.LocalDataDirectory, "recipe.html"), html, Encoding.UTF8);
            }

            // Picks the singular or plural format by count. For example, 3 recipes gives
            // NumRecipesPlural formatted with 3.
            var documentName = string.Format((recipeIds.Length == 1) ? Localized.NumRecipesSingular : Localized.NumRecipesPlural, recipeIds.Length);
            var request = new RecipePrintRequest(Context, this, html, documentName, options);
            Printer.Shared.AddRequest(request);
            request.Print();
        }
    }

    /// <summary>
    /// Print request specialised for recipe HTML. It decides when rendering is finished and which
    /// page size the print job uses.
    /// </summary>
    public class RecipePrintRequest : PrintRequest
    {
        private PrintTask Task;
        private RecipeHtmlOptions Options;

        public RecipePrintRequest(Context context, PrintTask task, string html, string documentName, RecipeHtmlOptions options) : base(context, html, documentName)
        {
            Task = task;
            Options = options;
        }

        /// <summary>
        /// Does nothing once the dialog has been cancelled. Otherwise it clears the processing flag
        /// and hides the dialog on the parent fragment, which may be null if it is gone, before
        /// starting the print job.
        /// </summary>
        public void RenderComplete()
        {
            if (Task.IsCancelled == false)
            {
                Task.IsProcessing = false;
                (Task.ParentFragment as PrintRecipeFragment)?.HideProgressDialog();
                BeginPrintJob();
            }
        }

        /// <summary>
        /// Full pages count as rendered once the WebView finishes loading. Other page types wait
        /// for the script callback instead.
        /// </summary>
        public void OnPageFinished()
        {
            if (Options.PageType == PageType.FullPage)
            {
                RenderComplete();
            }
        }

        /// <summary>
        /// JavaScript must be on so the page can call paprika.renderComplete(). The client forwards
        /// page-finished events back to this request.
        /// </summary>
        protected override void ConfigureWebView()
        {
            WebView.Settings.JavaScriptEnabled = true;
            WebView.SetWebViewClient(new RecipePrintWebViewClient(this));
            WebView.AddJavascriptInterface(new RecipePrintJavascriptInterface(this), "paprika");
        }

        public override void Print()
        {
            // The base URL is the photos directory with a trailing slash, so a relative image path
            // such as "x.jpg" in the HTML resolves to a file in that directory.
            WebView.LoadDataWithBaseURL("file://" + Files.PhotosDirectory + "/", Html, "text/html", "utf-8", null);
        }

        /// <summary>
        /// Index cards use 3x5 or 4x6 media in landscape; any other card size leaves the media size
        /// unset. Paper pages map PaperSize to a media size, falling back to Letter, then apply
        /// portrait only for Portrait and landscape for every other orientation.
        /// </summary>
        protected override PrintAttributes CreatePrintAttributes()
        {
            var builder = new PrintAttributes.Builder();
            if (Options.PageType == PageType.IndexCards)
            {
                switch (Options.CardSize)
                {
                    case CardSize.Card3x5:
                        builder.SetMediaSize(PrintAttributes.MediaSize.NaIndex3x5.AsLandscape());
                        break;
                    case CardSize.Card4x6:
                        builder.SetMediaSize(PrintAttributes.MediaSize.NaIndex4x6.AsLandscape());
                        break;
                }
            }
            else
            {
                var size = PrintAttributes.MediaSize.NaLetter;
                switch (Options.PaperSize)
                {
                    case PaperSize.Letter:
                        size = PrintAttributes.MediaSize.NaLetter;
                        break;
                    case PaperSize.Legal:
                        size = PrintAttributes.MediaSize.NaLegal;
                        break;
                    case PaperSize.A4:
                        size = PrintAttributes.MediaSize.IsoA4;
                        break;
                    case PaperSize.A5:
                        size = PrintAttributes.MediaSize.IsoA5;
                        break;
                    case PaperSize.A6:
                        size = PrintAttributes.MediaSize.IsoA6;
                        break;
                }

                if (Options.Orientation == Orientation.Portrait)
                {
                    builder.SetMediaSize(size.AsPortrait());
                }
                else
                {
                    builder.SetMediaSize(size.AsLandscape());
                }
            }
            // Minimum margins are zero.
            builder.SetMinMargins(PrintAttributes.Margins.NoMargins);
            return builder.Build();
        }
    }

    /// <summary>
    /// Bridge exposed to page script as "paprika". Its methods need both Export and
    /// JavascriptInterface to be callable from JavaScript.
    /// </summary>
    public class RecipePrintJavascriptInterface : Java.Lang.Object
    {
        private RecipePrintRequest Request;

        public RecipePrintJavascriptInterface(RecipePrintRequest request)
        {
            Request = request;
        }

        /// <summary>
        /// WebView calls interface methods on a background thread, so the work is marshalled to the
        /// main thread before touching the request and the UI.
        /// </summary>
        [Export]
        [JavascriptInterface]
        public void renderComplete()
        {
            Dispatcher.Main(() =>
            {
                Request.RenderComplete();
            });
        }
    }

    /// <summary>
    /// Forwards only the page-finished event; RecipePrintRequest decides whether that event means
    /// rendering is complete.
    /// </summary>
    public class RecipePrintWebViewClient : WebViewClient
    {
        private RecipePrintRequest Request;

        public RecipePrintWebViewClient(RecipePrintRequest request)
        {
            Request = request;
        }

        public override void OnPageFinished(WebView view, string url)
        {
            Request.OnPageFinished();
        }
    }
}
