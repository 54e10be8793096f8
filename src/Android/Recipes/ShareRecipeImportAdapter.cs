/*
 * Lists file names offered for import, each row showing the name without its folder or extension
 * beside a checkbox. Every entry starts selected: the constructor fills the selection list from
 * the RecyclerAdapter base with one true per name. Rows come from view holders that receive the
 * adapter's Callback, and GetItem returns the full name so the selected items can be read back as
 * the original strings.
 */
using System.Collections.Generic;
using System.IO;
using Android.Views;
using Android.Widget;
using Paprika.Android.Base;

namespace Paprika.Android.Recipes
{
    public class ShareRecipeImportAdapter : RecyclerAdapter
    {
        List<string> RecipeNames;

        public ShareRecipeImportAdapter(List<string> recipes)
        {
            RecipeNames = recipes;
            // One flag per name in the same order, so selection[i] belongs to RecipeNames[i]; an
            // empty list gives no rows.
            selection = new List<bool>(new bool[recipes.Count]);

            for (int i = 0; i < recipes.Count; i++)
            {
                selection[i] = true;
            }
        }

        public override int ItemCount => RecipeNames.Count;

        public override object GetItem(int position)
        {
            return RecipeNames[position];
        }

        public override void OnBindViewHolder(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder holder, int position)
        {
            base.OnBindViewHolder(holder, position);

            // Only the displayed text is shortened, e.g. "dir/Soup.txt" shows as "Soup"; GetItem
            // still returns the full string.
            var name = Path.GetFileNameWithoutExtension(RecipeNames[position]);

            var vh = holder as ShareRecipeImportViewHolder;
            vh.NameText.Text = name;
            // The checkbox mirrors the adapter's selection state for this position on every bind,
            // so recycled rows show the right state.
            vh.Checkbox.Checked = IsSelected(position);
            vh.SetSelected(false);
        }

        public override AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.cell_import_recipe, parent, false);
            // The holder receives the adapter's current Callback, which the fragment sets before
            // attaching the adapter.
            return new ShareRecipeImportViewHolder(view, Callback);
        }

        public class ShareRecipeImportViewHolder : RecyclerViewHolder
        {
            public TextView NameText { get; private set; }
            public CheckBox Checkbox { get; private set; }

            public ShareRecipeImportViewHolder(View view, Callback callback)
                : base(view, callback)
            {
                NameText = view.FindViewById<TextView>(Resource.Id.name_text);
                Checkbox = view.FindViewById<CheckBox>(Resource.Id.checkbox);
            }
        }
    }
}
