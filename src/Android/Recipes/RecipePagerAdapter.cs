/*
 * Pages between two scroll views supplied by the caller, ingredients at position 0 and directions
 * at position 1. Views are not created here: InstantiateItem adds the given view to the pager and
 * returns that same view as the page key, which is why IsViewFromObject compares by reference and
 * DestroyItem removes the key as a view. Page titles come from localized strings and are null for
 * any other position.
 */
using System;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Paprika.Android.Extensions;
using Paprika.Android.Trial;
using Paprika.Shared.Utils;
using Xamarin.Google.Android.Material.Chip;

namespace Paprika.Android.Recipes
{
    public class RecipePagerAdapter : AndroidX.ViewPager.Widget.PagerAdapter
    {
        private AndroidX.Core.Widget.NestedScrollView ingredientsContainer;
        private AndroidX.Core.Widget.NestedScrollView directionsContainer;

        public RecipePagerAdapter(AndroidX.Core.Widget.NestedScrollView ingredientsContainer, AndroidX.Core.Widget.NestedScrollView directionsContainer)
        {
            this.ingredientsContainer = ingredientsContainer;
            this.directionsContainer = directionsContainer;
        }

        /// <summary>
        /// Fixed at two pages; these positions match the two cases in InstantiateItem and
        /// GetPageTitleFormatted.
        /// </summary>
        public override int Count => 2;

        public override bool IsViewFromObject(View view, Java.Lang.Object obj) => view == obj;

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            View view = null;

            // The pager only requests positions below Count, so only 0 and 1 arrive here.
            switch (position)
            {
                case 0:
                    view = ingredientsContainer;
                    break;
                case 1:
                    view = directionsContainer;
                    break;
            }

            // The same view object is attached each time its page is created and detached again in
            // DestroyItem.
            container.AddView(view);
            return view;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object obj)
        {
            container.RemoveView((View)obj);
        }

        public override Java.Lang.ICharSequence GetPageTitleFormatted(int position)
        {
            switch (position)
            {
                case 0:
                    return new Java.Lang.String(Localized.Ingredients);
                case 1:
                    return new Java.Lang.String(Localized.Directions);
                default:
                    return null;
            }
        }
    }
}
