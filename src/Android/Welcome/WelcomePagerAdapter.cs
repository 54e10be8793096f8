/*
 * Supplies the three welcome pages, which are start, sync and apps, from instances built once in
 * the constructor. WelcomeSyncFragment reuses the setup-sync screen without its toolbar. It opens
 * the login or create-account dialog with itself as target and, once either finishes, advances the
 * parent WelcomeFragment and refreshes its own views.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using Paprika.Android.Base;
using Paprika.Android.Extensions;

namespace Paprika.Android.Welcome
{
	public class WelcomePagerAdapter: FragmentStatePagerAdapter
	{
		/// <summary>
		/// List order sets the page index, and Count follows the list size.
		/// </summary>
		public List<AndroidX.Fragment.App.Fragment> Fragments = new List<AndroidX.Fragment.App.Fragment>();
		public WelcomePagerAdapter(FragmentManager fm) : base(fm) {
			Fragments.Add(new WelcomeStartFragment());
			Fragments.Add(new WelcomeSyncFragment());
			Fragments.Add(new WelcomeAppsFragment());
		}
		public override int Count => Fragments.Count;

		public override AndroidX.Fragment.App.Fragment GetItem(int position) {
			return Fragments[position];
		}

		/// <summary>
		/// Returning PositionNone for every page makes the pager rebuild all pages whenever the
		/// data set is reported as changed.
		/// </summary>
		public override int GetItemPosition(Java.Lang.Object @object) {
			return PositionNone;
		}
	}

	class WelcomeStartFragment: BaseFragment {

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
			return inflater.Inflate(Resource.Layout.welcome_start_fragment, container, false);
		}
	}

	class WelcomeSyncFragment: Settings.SetupSyncFragment {

		TextView SyncCaptionText;
		TextView EmailText;
		TextView SignupLabelText;
		/// <summary>
		/// Runs after the base so that the inherited toolbar, loginButton and signupButton are
		/// already available.
		/// </summary>
		public override void OnViewCreated(View view, Bundle savedInstanceState) {
			base.OnViewCreated(view, savedInstanceState);

			SyncCaptionText = view.FindViewById<TextView>(Resource.Id.SyncCaptionText);
			EmailText = view.FindViewById<TextView>(Resource.Id.EmailText);
			SignupLabelText = view.FindViewById<TextView>(Resource.Id.SignupLabelText);

			toolbar.SetVisible(false);
			UpdateViews();
		}

		protected override void LoginClicked(object sender, EventArgs e) {
			var loginFragment = new Settings.LoginFragment();
			// Makes this fragment the dialog's target; LoginCompleted below receives the dialog as
			// sender.
			loginFragment.SetTargetFragment(this, 0);
			loginFragment.Show(FragmentManager, "login");
		}

		protected override void SignupClicked(object sender, EventArgs e) {
			var createAccountFragment = new Settings.CreateAccountFragment();
			createAccountFragment.SetTargetFragment(this, 0);
			createAccountFragment.Show(FragmentManager, "create_account");
		}

		/// <summary>
		/// Dismisses the dialog and moves the pager forward only when the parent is a
		/// WelcomeFragment, then refreshes the views.
		/// </summary>
		public override void LoginCompleted(Settings.LoginFragment sender) {
			sender.Dismiss();
			(ParentFragment as WelcomeFragment)?.NavigateForward();
			UpdateViews();
		}
		public override void AccountCreated(Settings.CreateAccountFragment sender) {
			sender.Dismiss();
			(ParentFragment as WelcomeFragment)?.NavigateForward();
			UpdateViews();
		}
		/// <summary>
		/// When logged in, shows the email and hides the login, signup and signup label. The
		/// caption switches between the optional-sync text and the already-have-account text.
		/// </summary>
		private void UpdateViews() {
			var loggedIn = Shared.Network.SyncManager.Shared.IsLoggedIn;

			EmailText.SetVisible(loggedIn);
			loginButton.SetVisible(!loggedIn);
			signupButton.SetVisible(!loggedIn);
			SignupLabelText.SetVisible(!loggedIn);

			EmailText.Text = Shared.Network.SyncManager.Shared.SyncEmail;
			SyncCaptionText.Text = !loggedIn ? Shared.Utils.Localized.CloudSyncOptional : Shared.Utils.Localized.CloudSyncAlreadyHaveAccount;
		}
	}
}
