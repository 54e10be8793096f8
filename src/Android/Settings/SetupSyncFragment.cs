/*
 * This is the sync entry screen for a user with no account. It pushes a login or a create-account
 * screen through the parent Navigator, with itself as the target. When that screen reports
 * success, it pops the child screen and itself from the back stack and opens ManageSyncFragment.
 * The buttons are protected and the handlers virtual, so a subclass can change the flow.
 */
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Paprika.Android.Base;
using Paprika.Shared.Network;
using Paprika.Shared.Utils;
using System;
using Enum = System.Enum;

namespace Paprika.Android.Settings
{
	public class SetupSyncFragment : BaseFragment, LoginFragment.Callback, CreateAccountFragment.Callback
	{
		protected Button loginButton;
		protected Button signupButton;

		#region Lifecycle

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, global::Android.OS.Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.fragment_setupsync, container, false);
		}

		public override void OnViewCreated(View view, global::Android.OS.Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			// Get our views.
			loginButton = view.FindViewById<Button>(Resource.Id.LoginButton);
			signupButton = view.FindViewById<Button>(Resource.Id.SignupButton);

			// Add our event handler.
			loginButton.Click += LoginClicked;
			signupButton.Click += SignupClicked;

            // Toolbar.
            toolbar.SetTitle(Resource.String.SettingsManageSync);

            // Add back button to toolbar.
            SetNavigationMode(NavigationMode.Back);

        }

        #endregion

        #region Events

        protected virtual void LoginClicked(object sender, EventArgs e)
		{
			LoginFragment fragment = new LoginFragment();
			// LoginFragment finds this screen through TargetFragment and calls LoginCompleted on
			// it.
			fragment.SetTargetFragment(this, 0);

            (ParentFragment as Navigator)?.ShowFragment(fragment);
		}

		protected virtual void SignupClicked(object sender, EventArgs e)
		{
			CreateAccountFragment fragment = new CreateAccountFragment();
			// CreateAccountFragment gets this screen as its target and calls AccountCreated on it.
			fragment.SetTargetFragment(this, 0);

            (ParentFragment as Navigator)?.ShowFragment(fragment);
        }

        #endregion

        #region LoginFragment.Callback

        /// <summary>
        /// LoginFragment calls this after SyncManager has logged in. The manage screen that
        /// replaces both screens therefore shows the new account.
        /// </summary>
        public virtual void LoginCompleted(LoginFragment sender)
		{
			// Pop both setup and login off the stack.
			FragmentManager.PopBackStack();
			FragmentManager.PopBackStack();

            // Show manage sync settings.
            ManageSyncFragment fragment = new ManageSyncFragment();

            (ParentFragment as Navigator)?.ShowFragment(fragment);
        }

        #endregion

        #region CreateAccountFragment.Callback

        /// <summary>
        /// This mirrors LoginCompleted for a new account: the child screen and this one are popped,
        /// then the manage screen is pushed.
        /// </summary>
        public virtual void AccountCreated(CreateAccountFragment sender)
        {
            // Pop both setup and create account off the stack.
            FragmentManager.PopBackStack();
            FragmentManager.PopBackStack();

            // Show manage sync settings.
            ManageSyncFragment fragment = new ManageSyncFragment();

            (ParentFragment as Navigator)?.ShowFragment(fragment);
        }

        #endregion
    }
}
