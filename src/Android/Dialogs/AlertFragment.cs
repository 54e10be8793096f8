/*
 * Shows a simple alert dialog built from a title, an optional message and up to three optional
 * button labels, and reports which button was pressed. The constructor stores the texts in the
 * fragment's argument bundle, OnCreateDialog reads them back into fields and adds only the parts
 * that are present, and OnClick forwards the press to the target fragment through the Callback
 * interface, passing along the target request code.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Fragment.App;

namespace Paprika.Android.Dialogs
{
    class AlertFragment : DialogFragment, IDialogInterfaceOnClickListener
    {
        /// <summary>
        /// Implemented by the target fragment so it can tell several alerts apart by request code.
        /// </summary>
        public interface Callback
        {
            void AlertAcknowledged(int requestCode, DialogButtonType button);
        }

        string Title, Message, PositiveButton, NegativeButton, NeutralButton;

        /// <summary>
        /// The framework re-creates fragments through a parameterless constructor, so the texts
        /// must come back from Arguments, not from constructor parameters.
        /// </summary>
        public AlertFragment() { }

        /// <summary>
        /// Only non-null optional texts are stored, so a missing key later reads back as null and
        /// that part of the dialog is left out.
        /// </summary>
        public AlertFragment(string title, string message = null, string positiveButton = null, string negativeButton = null, string neutralButton = null)
        {
            var args = new Bundle();
            args.PutString("title", title);
            if (message != null) { args.PutString("message", message); }
            if (positiveButton != null) { args.PutString("positive_button", positiveButton); }
            if (negativeButton != null) { args.PutString("negative_button", negativeButton); }
            if (neutralButton != null) { args.PutString("neutral_button", neutralButton); }
            Arguments = args;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            if (Arguments != null)
            {
                Title = Arguments.GetString("title");
                Message = Arguments.GetString("message");
                PositiveButton = Arguments.GetString("positive_button");
                NegativeButton = Arguments.GetString("negative_button");
                NeutralButton = Arguments.GetString("neutral_button");
            }

            var builder = new AlertDialog.Builder(this.Context);
            if (Title != null) { builder.SetTitle(Title); }
            if (Message != null) { builder.SetMessage(Message); }
            if (PositiveButton != null) { builder.SetPositiveButton(PositiveButton, this); }
            if (NegativeButton != null) { builder.SetNegativeButton(NegativeButton, this); }
            if (NeutralButton != null) { builder.SetNeutralButton(NeutralButton, this); }
            return builder.Create();
        }

        /// <summary>
        /// If no target fragment is set, or it does not implement Callback, the press is silently
        /// dropped.
        /// </summary>
        public void OnClick(IDialogInterface dialog, int which)
        {
            (TargetFragment as Callback)?.AlertAcknowledged(TargetRequestCode, (DialogButtonType)which);
        }
    }
}
