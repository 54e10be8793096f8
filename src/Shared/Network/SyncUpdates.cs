using System;

namespace Paprika.Shared.Network
{
	/// <summary>
	/// The stored SyncUpdate setting is the enum name; no setting means Automatic.
	/// </summary>
	public static class SyncUpdates
	{
		public static SyncUpdate Parse(string value)
		{
			return Enum.TryParse(value, out SyncUpdate update) ? update : SyncUpdate.Automatic;
		}

		public static string GetTitle(this SyncUpdate update)
		{
			switch (update)
			{
				case SyncUpdate.Automatic:
					return Utils.Localized.Automatically;
				case SyncUpdate.Manual:
					return Utils.Localized.Manually;
				case SyncUpdate.Wifi:
					return Utils.Localized.WiFiOnly;
				default: return null;
			}
		}
	}
}
