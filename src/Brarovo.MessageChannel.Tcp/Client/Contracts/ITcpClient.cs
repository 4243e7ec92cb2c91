/*
 * Contract for a TCP client that sends text through SendMessageAsync, which returns a TaskResult,
 * and reports received messages, connects, disconnects and failed connection attempts through
 * events.
 */
using System;
using System.Threading.Tasks;
using Brarovo.MessageChannel.Tcp.Client.EventArguments;
using Brarovo.MessageChannel.Tcp.Common;

namespace Brarovo.MessageChannel.Tcp.Client.Contracts
{
    public interface ITcpClient
    {
        void Start();
        void Stop();
        Task<TaskResult> SendMessageAsync(string message);
        event EventHandler<ServerMessageReceivedEventArgs> MessageReceivedEvent;
        event EventHandler<ServerConnectedEventArgs> ServerConnectedEvent;
        event EventHandler<ServerDisconnectedEventArgs> ServerDisconnectedEvent;
        event EventHandler<ServerConnectionFailedEventArgs> ServerConnectionFailedEvent;
    }
}
