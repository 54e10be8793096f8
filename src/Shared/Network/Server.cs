using Paprika.Shared.Utils;

namespace Paprika.Shared.Network
{
	/// <summary>
	/// Address of the sync server, read from the settings: the HTTP API under /api and the push
	/// socket under /socket on the same host.
	/// </summary>
	public class Server
	{
		public static Server Default => new Server(Settings.SyncServerUrl);

		public string Url { get; }

		public Server(string url)
		{
			Url = url.TrimEnd('/');
		}

		public string Api => Url + "/api/";

		/// <summary>
		/// http becomes ws and https becomes wss.
		/// </summary>
		public string Socket => "ws" + Url.Substring(4) + "/socket";
	}
}
