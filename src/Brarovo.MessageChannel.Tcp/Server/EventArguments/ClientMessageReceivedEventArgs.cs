/*
 * Carries one received text message together with the id of its sending client.
 */
using System;

namespace Brarovo.MessageChannel.Tcp.Server.EventArguments
{
    public class ClientMessageReceivedEventArgs : EventArgs
	{
        public string Message { get; set; }

        public string ClientId { get; set; }
	}
}
