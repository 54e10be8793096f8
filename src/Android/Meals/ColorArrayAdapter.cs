/*
 * Shows meal type colors in a spinner, with each entry drawn as its name in its own color in both
 * the closed spinner and its drop-down list.
 */
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Paprika.Android.Meals
{
	public class ColorArrayAdapter : ArrayAdapter<Shared.Models.MealTypeColor>
	{
		public ColorArrayAdapter(Context context, List<Shared.Models.MealTypeColor> colors) : base(context, 0, colors)
		{
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// A recycled view is reused only when it is a TextView. Otherwise the platform's
			// simple spinner item layout is inflated and cast to a TextView.
			if (!(convertView is TextView textView))
			{
				textView = (TextView)LayoutInflater.From(parent.Context).Inflate(global::Android.Resource.Layout.SimpleSpinnerItem, parent, false);
			}

			Shared.Models.MealTypeColor item = GetItem(position);
			textView.Text = item.Name;
			// The item's hex string is parsed into the color used for the label text.
			textView.SetTextColor(Utils.Colors.Parse(item.Hex));
			return textView;
		}

		public override View GetDropDownView(int position, View convertView, ViewGroup parent)
		{
			if (!(convertView is TextView textView))
			{
				// This matches GetView but inflates the platform's drop-down item layout.
				textView = (TextView)LayoutInflater.From(parent.Context).Inflate(global::Android.Resource.Layout.SimpleSpinnerDropDownItem, parent, false);
			}

			Shared.Models.MealTypeColor item = GetItem(position);
			textView.Text = item.Name;
			textView.SetTextColor(Utils.Colors.Parse(item.Hex));
			return textView;
		}
	}
}
