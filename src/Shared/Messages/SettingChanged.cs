/*
 * Message naming, through Settings.Key, which setting changed.
 */
using Paprika.Shared.Utils;

namespace Paprika.Shared.Messages
{
	class SettingChanged
	{
		public Settings.Key Key { get; set; }
		public SettingChanged(Settings.Key key)
		{
			Key = key;
		}
	}
}
