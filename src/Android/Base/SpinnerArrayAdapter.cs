/*
 * The closed spinner and its open list both go through Bind, which differ only in the platform
 * layout they inflate. A recycled TextView is reused as is, so only its text changes, and any
 * other recycled view is replaced by a new one.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Paprika.Android.Base
{
	/// <summary>
	/// Spinner adapter over a list; each row shows title(item), and positions index the same list.
	/// </summary>
	public class SpinnerArrayAdapter<T> : ArrayAdapter<T>
	{
		readonly Func<T, string> title;

		/// <summary>
		/// Layout id 0 only reaches the base adapter; both view methods below inflate their own
		/// platform layout instead.
		/// </summary>
		public SpinnerArrayAdapter(Context context, List<T> items, Func<T, string> title) : base(context, 0, items)
		{
			this.title = title;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			return Bind(position, convertView, parent, global::Android.Resource.Layout.SimpleSpinnerItem);
		}

		public override View GetDropDownView(int position, View convertView, ViewGroup parent)
		{
			return Bind(position, convertView, parent, global::Android.Resource.Layout.SimpleSpinnerDropDownItem);
		}

		View Bind(int position, View convertView, ViewGroup parent, int layout)
		{
			if (!(convertView is TextView textView))
			{
				textView = (TextView)LayoutInflater.From(parent.Context).Inflate(layout, parent, false);
			}

			textView.Text = title(GetItem(position));
			return textView;
		}
	}
}
