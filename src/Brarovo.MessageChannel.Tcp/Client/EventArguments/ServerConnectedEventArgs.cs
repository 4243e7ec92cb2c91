/*
 * Empty event data raised through ITcpClient.ServerConnectedEvent.
 */
using System;

namespace Brarovo.MessageChannel.Tcp.Client.EventArguments
{
    public class ServerConnectedEventArgs : EventArgs
    {
    }
}
