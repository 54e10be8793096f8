using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Paprika.Android;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace App.Tests
{
	/// <summary>What the screen tests do on the phone: press a toolbar's menu item, find a list row by its name.</summary>
	internal static class Screen
	{
		public static void Menu(View screen, int toolbarId, int itemId)
		{
			var toolbar = screen.FindViewById<Toolbar>(toolbarId);
			toolbar.PerformMenuItemClick(toolbar.Menu.FindItem(itemId));
			Host.Run();
		}

		public static View Row(View screen, string text)
		{
			var list = screen.FindViewById<RecyclerView>(Resource.Id.recyclerView);
			return Enumerable.Range(0, list.ChildCount).Select(list.GetChildAt).FirstOrDefault(v => v.FindViewById<TextView>(Resource.Id.name)?.Text == text);
		}
	}
}
