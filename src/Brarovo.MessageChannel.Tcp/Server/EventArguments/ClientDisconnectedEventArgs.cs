/*
 * Carries the id of a client whose connection has ended.
 */
using System;

namespace Brarovo.MessageChannel.Tcp.Server.EventArguments
{
    public class ClientDisconnectedEventArgs : EventArgs
    {
        public string ClientId { get; set; }
    }
}
