/*
 * Declares one public string constant, DefaultRemindersList, for other code to share.
 */
namespace Paprika.Shared.Managers
{
	class CalendarManager
	{
		public const string DefaultRemindersList = "Paprika";
	}
}
