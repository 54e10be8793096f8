/*
 * The view model runs BookmarksQuery off the UI thread and keeps the result as a live collection.
 * Each load then builds a fresh adapter over that collection. Adding or reordering goes straight
 * to the bookmarks repository, and the collection shows an addition because it follows the
 * EntityUpdated message sent afterwards.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Paprika.Android.Base;
using Paprika.Shared.Database;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Messages;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;

namespace Paprika.Android.Browser
{
    /// <summary>
    /// Bookmarks dialog of the browser. "Add" saves the page named by the "url" and "title"
    /// arguments; a tap opens a bookmark through the target's listener; a long press selects rows
    /// to delete, and the drag handle reorders them.
    /// </summary>
    public class BookmarksFragment : FetchedRecyclerFragment<BookmarksAdapter, BookmarksViewModel>
    {
        /// <summary>
        /// The target fragment implements this to receive the URL of the tapped bookmark.
        /// </summary>
        public interface IOnBookmarkSelectedListener
        {
            void OnBookmarkSelected(string url);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.layout_recyclerview, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            SetNavigationMode(NavigationMode.Close);
            toolbar.SetTitle(Resource.String.bookmarks_title);
            toolbar.InflateMenu(Resource.Menu.menu_bookmarks);
            actionbar.InflateMenu(Resource.Menu.menu_menulist_actions);

            // This comes after the toolbar setup, so a view model kept from an earlier view is
            // reused and a recreated dialog does not fetch again.
            SetupViewModel();
        }

        protected override void FetchComplete()
        {
            base.FetchComplete();

            adapter = new BookmarksAdapter(vm.Collection);
            // Editing shows the rows' edit buttons, and dragging enables reordering; drag handles
            // only appear while editing, as RecyclerAdapter binds them.
            adapter.AllowEditing = true;
            adapter.Callback = this;
            adapter.ConfigureForDragging(recyclerView);
            recyclerView.SetAdapter(adapter);
        }

        protected override void AddClicked()
        {
            // With no arguments or no page URL, Add does nothing.
            var url = Arguments?.GetString("url");
            if (string.IsNullOrEmpty(url))
                return;

            var title = Arguments.GetString("title");
            var bookmark = new Bookmark
            {
                Title = string.IsNullOrWhiteSpace(title) ? Localized.NewBookmark : title,
                Url = url,
                OrderFlag = Repository.Bookmarks.NextOrderFlag()
            };
            Repository.Bookmarks.Save(bookmark, true);
            // While subscribed, the view model's collection follows this message, which is how the
            // new row appears without a reload.
            Messenger.Shared.Send(new EntityUpdated(bookmark, ChangeType.Add), typeof(Bookmark));
        }

        public override void ItemClicked(int position, RecyclerView.ViewHolder vh)
        {
            // While editing, a tap selects or deselects as in the base class; otherwise it opens
            // the bookmark and closes the dialog.
            if (adapter.IsEditing)
            {
                base.ItemClicked(position, vh);
                return;
            }

            var bookmark = (Bookmark)adapter.GetItem(position);
            (TargetFragment as IOnBookmarkSelectedListener)?.OnBookmarkSelected(bookmark.Url);
            Dismiss();
        }
    }

    public class BookmarksViewModel : FetchedViewModel<Bookmark>
    {
        public BookmarksQuery Query { get; set; } = new BookmarksQuery();

        protected override void PerformLoad()
        {
            // The collection is filled before it is assigned, so Collection is only set once it
            // holds results.
            var collection = new FetchedCollection<Bookmark>(Query);
            collection.ProcessResults(Repository.Bookmarks.Fetch(Query));
            Collection = collection;
        }
    }

    public class BookmarksAdapter : ObservableRecyclerAdapter
    {
        public BookmarksAdapter(FetchedCollection<Bookmark> bookmarks) : base(bookmarks)
        {
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            base.OnBindViewHolder(holder, position);

            // Rows show only the title; the base call has already set the selection, edit and drag
            // state.
            holder.ItemView.FindViewById<TextView>(Resource.Id.name).Text = ((Bookmark)collection[position]).Title;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.row_bookmark, parent, false);
            return new RecyclerViewHolder(view, Callback);
        }

        public override void OnItemMove(int fromPosition, int toPosition)
        {
            base.OnItemMove(fromPosition, toPosition);
            // The base call first marks the drag as the user's, so collection events during it do
            // not move the row again; the move then goes to ProcessItemMove with the bookmarks
            // repository.
            ProcessItemMove<Bookmark>(fromPosition, toPosition, Repository.Bookmarks);
        }
    }
}
