using System;
using System.Threading.Tasks;
using Brarovo.MessageChannel.Tcp.Common;
using Brarovo.MessageChannel.Tcp.Server.EventArguments;

namespace Brarovo.MessageChannel.Tcp.Server.Contracts
{
    /// <summary>
    /// Clients are addressed only by the string ClientId carried in the connect, message and
    /// disconnect event arguments, so a caller must keep that id from one of those events before
    /// sending. The contract also extends IDisposable, separately from Stop.
    /// </summary>
    public interface ITcpServer: IDisposable
    {
        /// <summary>
        /// Start TCP server
        /// </summary>
        void Start();

        /// <summary>
        /// Stop TCP server
        /// </summary>
        void Stop();

        /// <summary>
        /// Send message to client (async)
        /// </summary>
        /// <param name="clientId">Client id, received as part of <see cref="ITcpServer.MessageReceivedEvent"/> event'a arguments</param>
        /// <param name="message">Message</param>
        /// <returns>Task with send operation result, <see cref="TaskResult"/></returns>
        Task<TaskResult> SendMessageAsync(string clientId, string message);

        /// <summary>
        /// Send message to client (sync)
        /// </summary>
        /// <param name="clientId">Client id, received as part of <see cref="ITcpServer.MessageReceivedEvent"/> event'a arguments</param>
        /// <param name="message">Message</param>
        void SendMessage(string clientId, string message);

        /// <summary>
        /// Incoming message event
        /// </summary>
        event EventHandler<ClientMessageReceivedEventArgs> MessageReceivedEvent;

        /// <summary>
        /// Client connected event
        /// </summary>
        event EventHandler<ClientConnectedEventArgs> ClientConnectedEvent;

        /// <summary>
        /// Client disconnected event
        /// </summary>
        event EventHandler<ClientDisconnectedEventArgs> ClientDisconnectedEvent;
    }
}
