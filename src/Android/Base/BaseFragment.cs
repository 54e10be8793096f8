/*
 * Provides base fragment behavior that works both embedded and as a dialog: OnCreate reads layout
 * flags from resources, OnViewCreated wires the optional toolbar and action bar, and OnStart sizes
 * the dialog window on phones. On tablets a layout listener caps the dialog's height at
 * MaxDialogHeight dp. Toolbar navigation acts on NavigationMode by opening the drawer, popping the
 * back stack or dismissing. BackPressed first hides a visible action bar and then dismisses a
 * dialog. BaseDialog passes the system back key to a BackButtonCallback.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using Java.Lang;
using Paprika.Android.Extensions;
using Paprika.Android.Messages;
using Paprika.Android.Utils;
using Paprika.Shared.Utils;
using System;
using AndroidX.RecyclerView.Widget;
using View = Android.Views.View;

namespace Paprika.Android.Base
{
	/// <summary>
	/// Controls how OnStart sizes a dialog window: WrapContent leaves the size alone, while on
	/// phones WrapContentVertical gives full width with content height and MatchParent fills the
	/// screen.
	/// </summary>
	public enum DialogMode
	{
		WrapContent,
		WrapContentVertical,
		MatchParent
	}

	/// <summary>
	/// Picks both the toolbar icon in SetNavigationMode and the action NavigationClicked takes;
	/// Menu is the default value 0.
	/// </summary>
	public enum NavigationMode
	{
		Menu,
		Back,
		Close,
	}

	/// <summary>
	/// Returns true when the back press was handled.
	/// </summary>
	public interface BackButtonCallback
	{
		bool BackPressed();
	}

	public class BaseFragment : DialogFragment, BackButtonCallback
	{
		protected Toolbar toolbar;
		protected Toolbar actionbar;

		protected DialogMode DialogMode = DialogMode.MatchParent;
		/// <summary>
		/// Height cap in dp for tablet dialogs; zero or less turns the cap off.
		/// </summary>
		protected int MaxDialogHeight = 600;

		/// <summary>
		/// Set from resources in OnCreate and false until then.
		/// </summary>
		protected bool IsTabletLayout;
		protected bool IsPhoneLayout;
		protected bool ShowMenuButton;
		protected bool IsDualPane;

		protected NavigationMode NavigationMode;

		public bool IsDialog
		{
			get
			{
				// A fragment hosted in a Navigator reports the navigator's dialog state; otherwise
				// it is a dialog exactly when it has its own Dialog.
				if (ParentFragment is Navigator navigator)
					return navigator.IsDialog;

				return Dialog != null;
			}
		}



        #region Lifecycle events

        public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Resource booleans can differ per configuration qualifier, so these flags follow the
			// current device and orientation.
			IsTabletLayout = Resources.GetBoolean(Resource.Boolean.layout_shows_tablet_layout);
			IsPhoneLayout = !IsTabletLayout;

			ShowMenuButton = Resources.GetBoolean(Resource.Boolean.layout_shows_menu_button);
			IsDualPane = Resources.GetBoolean(Resource.Boolean.layout_show_dual_pane);

			// SetStyle only affects a dialog created afterwards, so it is called here before the
			// dialog is built: no title bar and the default theme.
			SetStyle(StyleNoTitle, 0);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			// Both bars are optional in the layout, and handlers are attached only when the view
			// exists.
			toolbar = view.FindViewById<Toolbar>(Resource.Id.toolbar);
			if (toolbar != null)
			{
				toolbar.NavigationClick += NavigationClicked;
				toolbar.MenuItemClick += MenuItemClicked;
			}

			actionbar = view.FindViewById<Toolbar>(Resource.Id.actionbar);
			if (actionbar != null)
			{
				// The action bar always shows a back arrow, and its navigation click hides the bar
				// instead of navigating.
				actionbar.SetNavigationIcon(Resource.Drawable.ic_action_navigation_arrow_back);
				actionbar.NavigationClick += DismissActionBarClicked;
				actionbar.MenuItemClick += ActionItemClicked;
			}

			// Height capping is wired only for tablet dialogs; phone dialogs and embedded
			// fragments get no layout listener.
			if (IsTabletLayout && Dialog != null)
				view.LayoutChange += LayoutChanged;
		}

		public override void OnStart()
		{
			base.OnStart();

			// Embedded fragments and WrapContent dialogs keep whatever window size they already
			// have.
			if (Dialog == null)
				return;

			if (DialogMode == DialogMode.WrapContent)
				return;

			if (IsPhoneLayout)
			{
				if (DialogMode == DialogMode.WrapContentVertical)
				{
					Dialog.Window.SetLayout(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				}
				else if (DialogMode == DialogMode.MatchParent)
				{
					Dialog.Window.SetLayout(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
				}
			}
			else
			{
				// On tablets the window size is left alone, and the window only resizes for the
				// soft keyboard.
				Dialog.Window.SetSoftInputMode(SoftInput.AdjustResize);
			}
		}

		#endregion



		/// <summary>
		/// Dereferences toolbar without a null check, so call it only after OnViewCreated has found
		/// a toolbar.
		/// </summary>
		protected void SetNavigationMode(NavigationMode mode)
		{
			NavigationMode = mode;
			switch (mode)
			{
				case NavigationMode.Menu:
					toolbar.SetNavigationIcon(Resource.Drawable.ic_action_navigation_menu);
					break;

				case NavigationMode.Back:
					toolbar.SetNavigationIcon(Resource.Drawable.ic_action_navigation_arrow_back);
					break;

				case NavigationMode.Close:
					toolbar.SetNavigationIcon(Resource.Drawable.ic_action_remove);
					break;
			}
		}

		protected virtual void LayoutChanged(object sender, View.LayoutChangeEventArgs e)
		{
			// Runs on every layout pass and shrinks the window only when the view is taller than
			// MaxDialogHeight dp. Example: if PxToDp reports 750 for the view height and the cap
			// is 600, the window height becomes DpToPx(600); at 550 nothing changes.
			if (IsTabletLayout && Dialog != null && MaxDialogHeight > 0)
			{
				if (Context.PxToDp(View.Height) > MaxDialogHeight)
				{
					WindowManagerLayoutParams windowAttributes = new WindowManagerLayoutParams();
					// Copies the current attributes so only the height changes, then reassigns
					// them so the window applies the new value.
					windowAttributes.CopyFrom(Dialog.Window.Attributes);
					windowAttributes.Height = Context.DpToPx(MaxDialogHeight);
					Dialog.Window.Attributes = windowAttributes;
				}
			}
		}

		protected virtual void NavigationClicked(object sender, Toolbar.NavigationClickEventArgs e)
		{
			if (NavigationMode == Base.NavigationMode.Menu)
			{
				// Menu asks for the navigation drawer through the shared messenger.
				Paprika.Shared.Utils.Messenger.Shared.Send(new ShowNavigationDrawer());
			}
			else if (NavigationMode == Base.NavigationMode.Back)
			{
				// With an empty back stack the back arrow does nothing.
				if (FragmentManager.BackStackEntryCount > 0)
				{
					FragmentManager.PopBackStack();
				}
			}
			else if (NavigationMode == NavigationMode.Close)
			{
				Dismiss();
			}
		}

		/// <summary>
		/// Does nothing unless a subclass overrides it; ActionItemClicked below works the same way.
		/// </summary>
		protected virtual void MenuItemClicked(object sender, Toolbar.MenuItemClickEventArgs e)
		{
		}

		protected virtual void DismissActionBarClicked(object sender, Toolbar.NavigationClickEventArgs e)
		{
			HideActionBar();
		}

		public virtual void HideActionBar()
		{
			if (actionbar != null)
			{
				// Invisible keeps the bar's layout space, unlike Gone.
				actionbar.Visibility = ViewStates.Invisible;
			}
		}

		public virtual void ShowActionBar()
		{
			if (actionbar != null)
			{
				actionbar.Visibility = ViewStates.Visible;
			}
		}

		protected virtual void ActionItemClicked(object sender, Toolbar.MenuItemClickEventArgs e)
		{
		}

		public virtual bool BackPressed()
		{
			// The order matters: one back press hides a visible action bar, and the next one
			// dismisses the dialog. An embedded fragment with no visible action bar returns false,
			// so the caller handles the press.
			if (actionbar != null && actionbar.Visibility == ViewStates.Visible)
			{
				HideActionBar();

				return true;
			}

			if (Dialog != null)
			{
				Dismiss();

				return true;
			}

			return false;
		}

		public void ShowAlert(string title, string message)
		{
			// Shows an OK-only alert through this fragment's manager under the tag alert.
			new Dialogs.AlertFragment(title, message, Localized.OK).Show(FragmentManager, "alert");
		}
	}

	public class BaseDialog : global::Android.App.Dialog
	{
		public BackButtonCallback Callback { get; set; }

		public BaseDialog(Context context) : base(context)
		{
		}

		public BaseDialog(Context context, int themeResId) : base(context, themeResId)
		{
		}

		/// <summary>
		/// Does not call base, so default back handling never closes this dialog. With no Callback
		/// the press is ignored, and the callback's result is discarded.
		/// </summary>
		public override void OnBackPressed()
		{
            Callback?.BackPressed();
        }
	}
}
