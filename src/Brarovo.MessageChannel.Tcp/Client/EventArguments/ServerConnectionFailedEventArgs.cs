/*
 * Event data for ITcpClient.ServerConnectionFailedEvent, holding an attempt number and an
 * exception.
 */
using System;

namespace Brarovo.MessageChannel.Tcp.Client.EventArguments
{
    public class ServerConnectionFailedEventArgs : EventArgs
    {
        public int AttemptNumber { get; set; }
        public Exception Exception { get; set; }
    }
}
