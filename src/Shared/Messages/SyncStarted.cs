/*
 * Message carrying a Network.SyncType fixed at construction, which outside code can only read.
 */
using System;

namespace Paprika.Shared.Messages
{
    public class SyncStarted
    {
        public Network.SyncType Type { get; private set; }

        public SyncStarted(Network.SyncType type)
        {
            Type = type;
        }
    }
}
