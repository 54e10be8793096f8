/*
 * Message reporting that a sync of a given SyncType ended, whether it was canceled, and any
 * exception; only the constructor sets these.
 */
using System;
using Paprika.Shared.Network;

namespace Paprika.Shared.Messages
{
	public class SyncFinished
	{
		public SyncType Type { get; private set; }
		public bool IsCanceled { get; private set; }
		public Exception Error { get; private set; }
		public SyncFinished(SyncType type, bool isCanceled, Exception error)
		{
			Type = type;
			IsCanceled = isCanceled;
			Error = error;
		}
	}
}
