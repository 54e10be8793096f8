using System;
using Paprika.Android.Views;
using Paprika.Shared.Utils;

namespace Paprika.Android.Billing
{
	using Settings = Paprika.Shared.Utils.Settings;

	public partial class PurchaseManager
	{
		const int ReviewPromptIntervalDays = 30;

		/// <summary>
		/// Full version users are asked until they have sent a review or feedback, at most once per
		/// interval after the prompt was last closed.
		/// </summary>
		public bool ShouldShowReviewPrompt()
		{
			var response = (ReviewPrompt.ReviewPromptResponse)Settings.LastReviewPromptResponse;
			if (!IsFullVersion || response == ReviewPrompt.ReviewPromptResponse.SentReview || response == ReviewPrompt.ReviewPromptResponse.SentFeedback)
				return false;
			var lastDate = Date.FromPosix(Settings.LastReviewPromptDate);
			return lastDate == null || (DateTime.Now - lastDate.Value).TotalDays >= ReviewPromptIntervalDays;
		}
	}
}
