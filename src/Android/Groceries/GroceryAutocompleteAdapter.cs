/*
 * Dropdown suggestions for ingredient names. The adapter shows each string in Results using the
 * platform's single-line dropdown layout, and each read of Filter returns a new
 * GroceryAutocompleteFilter bound to this adapter. The filter fetches matches from GroceryManager,
 * wraps them in a Java ArrayList, and then unwraps them, replaces Results and notifies the
 * adapter.
 */
using Android.Widget;
using Java.Lang;
using Java.Util;
using Paprika.Shared.Groceries;
using System.Collections.Generic;
using System.Linq;

namespace Paprika.Android.Groceries
{
    public class GroceryAutocompleteAdapter : BaseAdapter, IFilterable
    {
        public List<string> Results { get; set; } = new List<string>();

        public override int Count
        {
            get { return Results.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            // The string is converted implicitly to a Java object for the platform list.
            return Results[position];
        }

        public override long GetItemId(int position)
        {
            // The position serves as the id, so ids are not stable across result changes.
            return position;
        }

        public override global::Android.Views.View GetView(int position, global::Android.Views.View convertView, global::Android.Views.ViewGroup parent)
        {
            // A recycled row is reused when it is a TextView. Otherwise a new row is inflated.
            var view = convertView as TextView;

            if (view == null)
            {
                view = (TextView)global::Android.Views.LayoutInflater.From(parent.Context).Inflate(global::Android.Resource.Layout.SimpleDropDownItem1Line, parent, false);
            }

            view.Text = Results[position];
            return view;
        }    

        public Filter Filter
        {
            get { return new GroceryAutocompleteFilter(this); }
        }
    }
    
    public class GroceryAutocompleteFilter : Filter
    {
        GroceryAutocompleteAdapter Adapter;

        public GroceryAutocompleteFilter(GroceryAutocompleteAdapter adapter)
        {
            Adapter = adapter;
        }

        protected override FilterResults PerformFiltering(Java.Lang.ICharSequence constraint)
        {
            // A null constraint is passed on as null. Android runs this method on a worker thread.
            var results = GroceryManager.Shared.FindAutocompleteIngredients(constraint?.ToString());
            
            return new FilterResults
            {
                Values = new ArrayList(results),
                Count = results.Count,
            };
        }

        protected override void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results)
        {
            // Android calls this on the UI thread, where replacing Results and notifying the
            // adapter is allowed.
            var ingredients = ((ArrayList)results.Values).ToEnumerable<string>().ToList();
            
            Adapter.Results = ingredients;
            Adapter.NotifyDataSetChanged();
        }
    }
}
