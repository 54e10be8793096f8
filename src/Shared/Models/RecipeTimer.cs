/*
 * A recipe timer whose state follows which fields are set. A set CompletionDate means it is
 * running. Otherwise a CurrentTime means a started, paused value, and with neither it holds its
 * full TotalTime.
 */
using System;
using Paprika.Shared.Extensions;
using Paprika.Shared.Utils;

namespace Paprika.Shared.Models
{
	public class RecipeTimer : Entity
	{
		public string Name { get; set; }
		public double TotalTime { get; set; }
		public double? CurrentTime { get; set; }
		public DateTime? CompletionDate { get; set; }
		public string RecipeUid { get; set; }
		public bool IsRunning
		{
			get
			{
				return CompletionDate != null;
			}
		}

		public bool HasStarted
		{
			get
			{
				return (CompletionDate != null) || (CurrentTime != null);
			}
		}

		public bool HasElapsed
		{
			get
			{
				// True only while running with TimeLeft clamped to 0.
				return IsRunning && TimeLeft == 0;
			}
		}

		public double TimeLeft
		{
			get
			{
				if (CompletionDate != null)
				{
					// Example: a CompletionDate 90 seconds ahead gives about 90; a date in the
					// past gives 0.
					var diff = CompletionDate.Value - DateTime.Now;
					if (diff.TotalSeconds > 0)
					{
						return diff.TotalSeconds;
					}
					else
					{
						return 0;
					}
				}
				else if (CurrentTime != null)
				{
					return CurrentTime.Value;
				}
				else
				{
					return TotalTime;
				}
			}
		}

		public string DisplayName
		{
			get
			{
				return Name ?? "";
			}
		}

		public string TimeLeftString
		{
			get
			{
				return Time.TimeLeftString(TimeLeft);
			}
		}

	}
}
