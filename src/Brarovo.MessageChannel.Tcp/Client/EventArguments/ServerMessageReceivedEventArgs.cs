/*
 * Event data for ITcpClient.MessageReceivedEvent, holding one received text message.
 */
using System;

namespace Brarovo.MessageChannel.Tcp.Client.EventArguments
{
    public class ServerMessageReceivedEventArgs : EventArgs
    {
        public string Message { get; set; }
    }
}
