/*
 * Base for settings screens that finds the toolbar once the view exists and hooks up its clicks.
 * The back arrow pops one fragment off the back stack, or, when the stack is empty, sends a
 * message asking for the navigation drawer.
 */
using Android.OS;
using AndroidX.AppCompat.Widget;
using AndroidX.Preference;
using Android.Views;
using Paprika.Shared.Utils;
using Paprika.Shared.Messages;
using Paprika.Android.Utils;
using Paprika.Android.Messages;

namespace Paprika.Android.Settings
{
 public abstract class BaseSettingsFragment : PreferenceFragmentCompat
 {
  /// <summary>
  /// Null when the layout has no toolbar view, and then neither click handler is attached.
  /// </summary>
  protected Toolbar toolbar;

  public override void OnViewCreated(View view, Bundle savedInstanceState)
  {
   base.OnViewCreated(view, savedInstanceState);

   toolbar = view.FindViewById<Toolbar>(Resource.Id.toolbar);

   if (toolbar != null)
   {
    toolbar.NavigationClick += NavigationClicked;
    toolbar.MenuItemClick += MenuItemClicked;
   }
  }

  protected virtual void NavigationClicked(object sender, Toolbar.NavigationClickEventArgs e)
  {
   if (FragmentManager.BackStackEntryCount > 0)
   {
    FragmentManager.PopBackStack();
   }
   else
   {
    Messenger.Shared.Send(new ShowNavigationDrawer());
   }
  }

  protected virtual void MenuItemClicked(object sender, Toolbar.MenuItemClickEventArgs e)
  {
  }
 }
}
