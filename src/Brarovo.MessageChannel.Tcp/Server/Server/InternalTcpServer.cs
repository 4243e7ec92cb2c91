/*
 * Wraps one accepted TCP connection, giving it a fresh GUID string as its client id and relaying
 * the message, disconnect and failure events of a TcpStreamReaderWriter built over the
 * connection's stream. The owner constructs it, subscribes to its events, then calls Start to
 * begin reading, while sends are passed straight to the reader-writer. The relayed message and
 * disconnect events carry this object's Id so the owner can tell connections apart. Stop or
 * Dispose detach the handlers before releasing the reader-writer and the client.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using Brarovo.MessageChannel.Tcp.Common;
using Brarovo.MessageChannel.Tcp.Common.EventArguments;
using Brarovo.MessageChannel.Tcp.Server.EventArguments;
using NLog;
using ClientConnectionFailedEventArgs = Brarovo.MessageChannel.Tcp.Server.EventArguments.ClientConnectionFailedEventArgs;
using ClientDisconnectedEventArgs = Brarovo.MessageChannel.Tcp.Server.EventArguments.ClientDisconnectedEventArgs;
using ClientMessageReceivedEventArgs = Brarovo.MessageChannel.Tcp.Server.EventArguments.ClientMessageReceivedEventArgs;

namespace Brarovo.MessageChannel.Tcp.Server.Server
{
    internal class InternalTcpServer: IDisposable
    {
        #region Private fields

        /// <summary>
        /// The accepted connection, which Dispose disposes together with the reader-writer.
        /// </summary>
        private readonly TcpClient tcpClient;

        private readonly ILogger logger;

        private readonly object lockingObject = new object();

        private TcpStreamReaderWriter tcpStreamReaderWriter;

        #endregion

        #region Public fields

        /// <summary>
        /// Random GUID text created once per connection; the owner uses it as its map key, and it
        /// is set as ClientId in the message and disconnect events raised here.
        /// </summary>
        public readonly string Id;

        #endregion

        #region Public events

        public event EventHandler<ClientConnectionFailedEventArgs> ClientConnectionFailedEvent;

        public event EventHandler<ClientDisconnectedEventArgs> ClientDisconnectedEvent;

        public event EventHandler<ClientMessageReceivedEventArgs> MessageReceivedEvent;

        #endregion

        /// <summary>
        /// Throws ArgumentNullException for a null client; the logger may be null because every log
        /// call uses ?. on it. The stream is taken and the handlers attached here, so reading can
        /// begin as soon as Start is called.
        /// </summary>
        public InternalTcpServer(TcpClient tcpClient, ILogger logger = null)
        {
            this.tcpClient = tcpClient ?? throw new ArgumentNullException(nameof(tcpClient));
            this.logger = logger;

            Id = Guid.NewGuid().ToString();

            tcpStreamReaderWriter = new TcpStreamReaderWriter(tcpClient.GetStream(), logger);

            SubscribeToReaderWriterEvents();
        }

        #region IDisposable region

        public void Dispose()
        {
            // Handlers are detached before disposal so the reader-writer cannot call back into
            // this object while it is being torn down.
            UnsubscribeFromReaderWriterEvents();

            tcpStreamReaderWriter?.Dispose();
            tcpClient?.Dispose();
        }

        #endregion

        public string ServerId => Id;

        #region Public methods

        /// <summary>
        /// A failure to start reading is logged and reported through ClientConnectionFailedEvent
        /// instead of being thrown, so the caller only sees it by subscribing.
        /// </summary>
        public void Start()
        {
            try
            {
                tcpStreamReaderWriter.StartReading();
            }
            catch (Exception e)
            {
                logger?.Error(e, $"[{nameof(InternalTcpServer)}::{nameof(Start)}] method failed: {e.Message}.");
                OnConnectionFailed(e);
            }
        }

        public void Stop()
        {
            try
            {
                // Any exception from disposal is swallowed, so Stop itself does not throw.
                Dispose();
            }
            catch(Exception) {}
        }

        /// <summary>
        /// Returns the reader-writer's task unchanged; no client-level bookkeeping happens here.
        /// </summary>
        public Task<TaskResult> SendMessageAsync(string message)
        {
            return tcpStreamReaderWriter.SendMessageAsync(message);
        }

        public void SendMessage(string message)
        {
            tcpStreamReaderWriter.SendMessage(message);
        }
        #endregion

        #region Event handlers

        private void SubscribeToReaderWriterEvents()
        {
            tcpStreamReaderWriter.MessageReceivedEvent += MessageReceivedEventHandler;
            tcpStreamReaderWriter.DisconnectedEvent += DisconnectedEventHandler;
            tcpStreamReaderWriter.ConnectionFailedEvent += ConnectionFailedEventHandler;
        }

        private void UnsubscribeFromReaderWriterEvents()
        {
            if (tcpStreamReaderWriter != null)
            {
                tcpStreamReaderWriter.MessageReceivedEvent -= MessageReceivedEventHandler;
                tcpStreamReaderWriter.DisconnectedEvent -= DisconnectedEventHandler;
                tcpStreamReaderWriter.ConnectionFailedEvent -= ConnectionFailedEventHandler;
            }
        }

        private void ConnectionFailedEventHandler(object sender, ConnectionFailedEventArgs e)
        {
            OnConnectionFailed(e.Exception);
        }

        private void DisconnectedEventHandler(object sender, DisconnectedEventArgs e)
        {   
            OnDisconnected();
        }

        private void MessageReceivedEventHandler(object sender, MessageReceivedEventArgs e)
        {
            OnMessageReceived(e.Message);
        }
        #endregion

        #region Events invokers

        private void OnMessageReceived(string message)
        {
            // The sender is this wrapper rather than the reader-writer, and ClientId lets the
            // owner map the message back to this connection.
            MessageReceivedEvent?.Invoke(this, new ClientMessageReceivedEventArgs
            {
                Message = message, 
                ClientId = Id
            });
        }

        private void OnDisconnected()
        {
            ClientDisconnectedEvent?.Invoke(this, new ClientDisconnectedEventArgs
            {
                ClientId = Id
            });
        }

        /// <summary>
        /// TimeStamp is taken in local time from DateTime.Now.
        /// </summary>
        private void OnConnectionFailed(Exception exception)
        {
            ClientConnectionFailedEvent?.Invoke(this, new ClientConnectionFailedEventArgs
            {
                Exception = exception,
                TimeStamp = DateTime.Now
            });
        }
        #endregion
    }
}
