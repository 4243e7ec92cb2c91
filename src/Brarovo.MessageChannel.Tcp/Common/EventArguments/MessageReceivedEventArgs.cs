/*
 * Event data that TcpStreamReaderWriter raises with each decoded message body.
 */
using System;

namespace Brarovo.MessageChannel.Tcp.Common.EventArguments
{
    public class MessageReceivedEventArgs : EventArgs
    {
        public string Message { get; set; }
    }
}
