/*
 * Opens an email composer with subject, body, an optional attachment and recipients, falling back
 * to the default recipient setting when none is given.
 */
using Android.Content;
using Android.Runtime;
using Java.Lang;
using Paprika.Shared.Utils;
using System;

namespace Paprika.Android.Utils
{
    using Settings = Paprika.Shared.Utils.Settings;
    public class Mail
    {
        public static void Send(Context context, string subject, string text, global::Android.Net.Uri attachment = null, string attachmentType = null, string recipient = null)
        {
            var intent = new Intent(Intent.ActionSend, global::Android.Net.Uri.Parse("mailto:"));
            intent.PutExtra(Intent.ExtraSubject, subject);
            intent.PutExtra(Intent.ExtraText, text);
            intent.SetType("text/plain");
            if (attachment != null)
            {
                // The attachment travels as a stream extra; attachmentType is not applied to the
                // intent.
                intent.PutExtra(Intent.ExtraStream, attachment);
            }
            // Only a null recipient uses the default; an empty string, given or from the setting,
            // sends no recipient.
            if (recipient == null) { recipient = Settings.DefaultRecipeEmail; }
            if (!string.IsNullOrEmpty(recipient))
            {
                // A value with two comma-separated entries becomes a two-element array; spaces
                // around the entries are not trimmed.
                var addresses = recipient.Split(',');
                intent.PutExtra(Intent.ExtraEmail, addresses);
            }

            try
            {
                context.StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            {
                context.StartActivity(Intent.CreateChooser(intent, Localized.Email));
            }
        }
    }
}
