/*
 * Shows a three-step review prompt as a small state machine. It starts by asking whether the user
 * likes the app: a yes moves it to asking for a store rating, and a no moves it to asking for
 * feedback by mail. Each answer is logged to analytics. A final answer stores the outcome and the
 * time in shared settings, and then the view slides and fades out. Show must be called to reset
 * the state and make the view visible, and Hide's end-of-animation listener makes it invisible
 * again.
 */
namespace Paprika.Android.Views;

using System;
using System.Collections.Generic;
using global::Android.Animation;
using global::Android.Content;
using global::Android.Util;
using global::Android.Widget;
using Extensions;
using AApplication = global::Android.App.Application;
using Object = Java.Lang.Object;
using Uri = global::Android.Net.Uri;

public class ReviewPrompt : LinearLayout
{
    /// <summary>
    /// The current step. UpdateText and both click handlers switch on it, and only LikeApp leads on
    /// to another step.
    /// </summary>
    public enum PromptState
    {
        LikeApp,
        SendFeedback,
        RateApp
    }

    /// <summary>
    /// Stored as its int value in LastReviewPromptResponse, so None is 0 through SentReview at 4.
    /// Reordering the members changes what saved values mean.
    /// </summary>
    public enum ReviewPromptResponse
    {
        None,
        RejectedFeedback,
        SentFeedback,
        RejectedReview,
        SentReview
    }

    public ReviewPrompt(Context context) : base(context)
    {
        Initialize();
    }

    public ReviewPrompt(Context context, IAttributeSet attrs) : base(context, attrs)
    {
        Initialize();
    }

    public ReviewPrompt(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
    {
        Initialize();
    }

    Button NoButton;
    Button YesButton;
    TextView TextView;
    ReviewPromptAnimationListener Listener;

    /// <summary>
    /// Show resets this to LikeApp, so a reopened prompt always begins with the first question.
    /// </summary>
    PromptState State = PromptState.LikeApp;
    Random Random = new Random();
    /// <summary>
    /// Picked once per instance and kept for every Show. It selects the long or short rating text
    /// and is sent with RateApp answers as "Long" or "Short".
    /// </summary>
    bool UseLongPrompt;

    void Initialize()
    {
        Inflate(Context, Resource.Layout.review_prompt, this);
        NoButton = FindViewById<Button>(Resource.Id.no_button);
        YesButton = FindViewById<Button>(Resource.Id.yes_button);
        TextView = FindViewById<TextView>(Resource.Id.text_view);
        NoButton.Click += NoClicked;
        YesButton.Click += YesClicked;
        // Next(0, 2) returns 0 or 1, giving an even chance of the long text.
        UseLongPrompt = Random.Next(0, 2) == 0;
        // Made once and reused by every Hide call, so the same callback marks the view invisible
        // each time.
        Listener = new ReviewPromptAnimationListener(this);
    }

    void NoClicked(object sender, EventArgs e)
    {
        switch (State)
        {
            case PromptState.LikeApp:
                Shared.Utils.Analytics.Log(
                    "ReviewPrompt.LikeApp",
                    new Dictionary<string, string>
                    {
                        { "Answer", "No" },
                    }
                );
                // A "No" to liking the app asks for feedback rather than a rating. The prompt
                // stays open and only its text changes.
                State = PromptState.SendFeedback;
                UpdateText();
                break;
            case PromptState.RateApp:
                Shared.Utils.Analytics.Log(
                    "ReviewPrompt.RateApp",
                    new Dictionary<string, string>
                    {
                        { "Answer", "No" },
                        { "Prompt", UseLongPrompt ? "Long" : "Short" },
                    }
                );
                // Declining a rating is stored before closing, so the settings record the last
                // outcome.
                Shared.Utils.Settings.LastReviewPromptResponse = (int)ReviewPromptResponse.RejectedReview;
                Close();
                break;
            case PromptState.SendFeedback:
                Shared.Utils.Analytics.Log(
                    "ReviewPrompt.SendFeedback",
                    new Dictionary<string, string>
                    {
                        { "Answer", "No" },
                    }
                );
                Shared.Utils.Settings.LastReviewPromptResponse = (int)ReviewPromptResponse.RejectedFeedback;
                Close();
                break;
        }
    }

    void YesClicked(object sender, EventArgs e)
    {
        switch (State)
        {
            case PromptState.LikeApp:
                Shared.Utils.Analytics.Log(
                    "ReviewPrompt.LikeApp",
                    new Dictionary<string, string>
                    {
                        { "Answer", "Yes" },
                    }
                );
                // A "Yes" moves on to the rating request in place, without closing.
                State = PromptState.RateApp;
                UpdateText();
                break;
            case PromptState.RateApp:
                Shared.Utils.Analytics.Log(
                    "ReviewPrompt.RateApp",
                    new Dictionary<string, string>
                    {
                        { "Answer", "Yes" },
                        { "Prompt", UseLongPrompt ? "Long" : "Short" },
                    }
                );
                RateApp();
                break;
            case PromptState.SendFeedback:
                Shared.Utils.Analytics.Log(
                    "ReviewPrompt.SendFeedback",
                    new Dictionary<string, string>
                    {
                        { "Answer", "Yes" },
                    }
                );
                SendFeedback();
                break;
        }
    }

    public void Show()
    {
        State = PromptState.LikeApp;
        // The text must be refreshed here because State was just reset, and the labels may still
        // show a later step.
        UpdateText();
        this.SetVisible(true);
        // The view starts transparent and one view height lower, then animates up to its laid-out
        // position at full opacity.
        Alpha = 0;
        TranslationY = Height;
        // SetListener(null) clears the hide listener from the view's animator, which is reused
        // across calls. Otherwise the end of this show animation would make the view invisible
        // again.
        Animate()
            .TranslationY(0)
            .Alpha(1)
            .SetListener(null);
    }

    public void Hide()
    {
        // Hide starts from fully shown and slides down by the view's own height while fading. The
        // listener sets Invisible only when the animation ends, and a cancelled hide leaves the
        // view visible.
        Alpha = 1;
        TranslationY = 0;
        Animate()
            .TranslationY(Height)
            .Alpha(0)
            .SetListener(Listener);
    }

    void RateApp()
    {
        // This is recorded first, so SentReview is kept even if launching the store fails.
        Shared.Utils.Settings.LastReviewPromptResponse = (int)ReviewPromptResponse.SentReview;
        try
        {
            // The market: scheme opens the store app. If no activity handles it, StartActivity
            // throws ActivityNotFoundException and the catch opens the same listing on the web
            // instead.
            var intent = new Intent(
                Intent.ActionView,
                Uri.Parse($"market://details?id={AApplication.Context.PackageName}")
            );
            Context.StartActivity(intent);
        }
        catch (ActivityNotFoundException _)
        {
            var intent = new Intent(
                Intent.ActionView,
                Uri.Parse($"http://play.google.com/store/apps/details?id={AApplication.Context.PackageName}")
            );
            Context.StartActivity(intent);
        }
        Close();
    }

    void SendFeedback()
    {
        Shared.Utils.Settings.LastReviewPromptResponse = (int)ReviewPromptResponse.SentFeedback;
        // Opens a mail draft with only the subject set. The body is empty and the remaining
        // arguments are passed as null.
        Utils.Mail.Send(Context, "Paprika 3 Feedback", "", null, null, null);
        Close();
    }

    void UpdateText()
    {
        switch (State)
        {
            case PromptState.LikeApp:
                TextView.SetText(Resource.String.review_prompt_like_app);
                YesButton.SetText(Resource.String.yes);
                NoButton.SetText(Resource.String.no_exclamatory);
                break;
            case PromptState.RateApp:
                // Only this step depends on UseLongPrompt; the other two steps use fixed strings.
                TextView.SetText(
                    UseLongPrompt
                        ? Resource.String.review_prompt_rate_app_long
                        : Resource.String.review_prompt_rate_app_short
                );
                YesButton.SetText(Resource.String.ok);
                NoButton.SetText(Resource.String.no_thanks);
                break;
            case PromptState.SendFeedback:
                TextView.SetText(Resource.String.review_prompt_send_feedback);
                YesButton.SetText(Resource.String.ok);
                NoButton.SetText(Resource.String.no_thanks);
                break;
        }
    }

    void Close()
    {
        Hide();
        // The time is stored as POSIX time taken from local DateTime.Now. It is written when the
        // hide starts, not when it ends.
        Shared.Utils.Settings.LastReviewPromptDate = Shared.Utils.Date.ToPosix(DateTime.Now);
    }
}

class ReviewPromptAnimationListener : Object, Animator.IAnimatorListener
{
    ReviewPrompt Prompt;

    public ReviewPromptAnimationListener(ReviewPrompt prompt)
    {
        Prompt = prompt;
    }

    public void OnAnimationCancel(Animator animation) { }

    public void OnAnimationEnd(Animator animation)
    {
        // Invisible rather than Gone, so the view keeps its space in the layout and Height stays
        // set for the next Show offset.
        Prompt.Visibility = global::Android.Views.ViewStates.Invisible;
    }

    public void OnAnimationRepeat(Animator animation) { }

    public void OnAnimationStart(Animator animation) { }
}
