/*
 * Event data that TcpStreamReaderWriter raises, with the exception, when reading ends on an
 * unexpected error.
 */
using System;

namespace Brarovo.MessageChannel.Tcp.Common.EventArguments
{
    public class ConnectionFailedEventArgs : EventArgs
    {
        public Exception Exception { get; set; }
    }
}
