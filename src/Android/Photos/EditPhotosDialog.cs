/*
 * Binds one photo cell's views and forwards its taps and long presses to a shared callback, along
 * with the cell's current layout position. It also provides a dialog whose back press first tells
 * its owning fragment that the photos were dismissed, and only then closes as usual.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Paprika.Android.Base;

namespace Paprika.Android.Photos
{
    public class EditPhotosViewHolder : RecyclerView.ViewHolder
    {
        public ImageView ImageView;
        public ImageView PlaceholderView;
        public TextView InfoText;
        public RecyclerViewHolder.Callback Callback;
        public ImageView AddCheckbox;
        public ProgressBar ProgressBar;

        public EditPhotosViewHolder(View view, RecyclerViewHolder.Callback callback) : base(view)
        {
            Callback = callback;

            ImageView = view.FindViewById<ImageView>(Resource.Id.recipeImage);
            PlaceholderView = view.FindViewById<ImageView>(Resource.Id.recipePlaceholderImage);
            InfoText = view.FindViewById<TextView>(Resource.Id.infoText);
            AddCheckbox = view.FindViewById<ImageView>(Resource.Id.addCheckbox);
            ProgressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar);

            // LayoutPosition is read when the click happens rather than captured here, so the
            // reported index follows items that have moved since binding.
            view.Click += (sender, e) =>
            {
                callback.ItemClicked(LayoutPosition, this);
            };

            view.LongClick += (sender, e) =>
            {
                callback.ItemLongClicked(LayoutPosition, this);
            };
        }
    }

    public class EditPhotosDialog : Dialog
    {
        public EditPhotosFragment Fragment { get; set; }

        public EditPhotosDialog(Context context) : base(context) { }

        public EditPhotosDialog(Context context, int themeResId) : base(context, themeResId) { }

        public override void OnBackPressed()
        {
            // Fragment must be assigned before back is pressed. The notification runs before
            // base.OnBackPressed dismisses the dialog.
            Fragment.OnPhotosDismissed();
            base.OnBackPressed();
        }
    }
}
