/*
 * Carries the exception and local time of a failed client connection.
 */
using System;

namespace Brarovo.MessageChannel.Tcp.Server.EventArguments
{
    public class ClientConnectionFailedEventArgs: EventArgs
    {
        public DateTime TimeStamp { get; set; }

        public Exception Exception { get; set; }
    }
}
