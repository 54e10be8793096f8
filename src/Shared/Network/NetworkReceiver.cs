using Android.Content;
using Android.Net;

namespace Paprika.Shared.Network
{
	/// <summary>
	/// Connection state passed to NetworkReceiverCallback.
	/// </summary>
	public enum NetworkStatus
	{
		Wifi,
		Mobile,
		Disconnected
	}

	public interface NetworkReceiverCallback
	{
		void NetworkStatusChanged(NetworkStatus status);
	}

	/// <summary>
	/// Registered for connectivity changes while sync runs on Wi-Fi only; each change is passed to
	/// the callback as the current status.
	/// </summary>
	public class NetworkReceiver : BroadcastReceiver
	{
		readonly NetworkReceiverCallback callback;

		public NetworkReceiver(NetworkReceiverCallback callback)
		{
			this.callback = callback;
		}

		public override void OnReceive(Context context, Intent intent)
		{
			callback?.NetworkStatusChanged(GetNetworkStatus(context));
		}

		public NetworkStatus GetNetworkStatus(Context context)
		{
			var info = (context.GetSystemService(Context.ConnectivityService) as ConnectivityManager)?.ActiveNetworkInfo;
			if (info == null || !info.IsConnected)
				return NetworkStatus.Disconnected;
			return info.Type == ConnectivityType.Wifi ? NetworkStatus.Wifi : NetworkStatus.Mobile;
		}
	}
}
