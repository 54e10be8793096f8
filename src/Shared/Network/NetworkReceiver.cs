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
}
