/*
 * Carries the generated id of a newly accepted client to subscribers.
 */
using System;

namespace Brarovo.MessageChannel.Tcp.Server.EventArguments
{
    public class ClientConnectedEventArgs: EventArgs
    {
        public string ClientId { get; set; }
    }
}
