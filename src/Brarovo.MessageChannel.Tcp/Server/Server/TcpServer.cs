/*
 * Listens for TCP connections and keeps one InternalTcpServer per accepted client in a concurrent
 * map keyed by its generated id. Start arms an asynchronous accept whose callback wraps the new
 * client, registers and starts it, posts a connected event and arms the next accept, so accepting
 * repeats until the listener is stopped. Client events reach the public events through the
 * synchronization context captured at construction, and a disconnect also stops that client and
 * removes it from the map. Sends look up the client by id, while Stop or Dispose stop the
 * listener, then each client, and empty the map.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Brarovo.MessageChannel.Tcp.Common;
using Brarovo.MessageChannel.Tcp.Server.Contracts;
using Brarovo.MessageChannel.Tcp.Server.EventArguments;
using NLog;
using ClientConnectionFailedEventArgs = Brarovo.MessageChannel.Tcp.Server.EventArguments.ClientConnectionFailedEventArgs;
using ClientDisconnectedEventArgs = Brarovo.MessageChannel.Tcp.Server.EventArguments.ClientDisconnectedEventArgs;
using ClientMessageReceivedEventArgs = Brarovo.MessageChannel.Tcp.Server.EventArguments.ClientMessageReceivedEventArgs;

namespace Brarovo.MessageChannel.Tcp.Server.Server
{
    public class TcpServer: ITcpServer
    {
        #region Private fields

        private ILogger logger;

        /// <summary>
        /// Captured in Init from AsyncOperationManager, so public events run on the constructing
        /// thread's context (such as a UI thread) or, when there is none, through the default
        /// context on the thread pool.
        /// </summary>
        private SynchronizationContext synchronizationContext;

        /// <summary>
        /// A concurrent map, because the accept callback adds entries on a pool thread while sends,
        /// disconnects and Stop read or remove them from other threads.
        /// </summary>
        private IDictionary<string, InternalTcpServer> servers;

        private TcpListener listener;

        private int localPort;

        #endregion

        #region Constructors

        /// <summary>
        /// TcpServer constructor
        /// </summary>
        /// <param name="ipAddress">IP address</param>
        /// <param name="port">TCP port</param>
        /// <param name="logger">Logger (optional)</param>
        public TcpServer(IPAddress ipAddress, int port, ILogger logger = null)
        {
            Init(ipAddress, port, logger);
        }

        /// <summary>
        /// TcpServer constructor
        /// </summary>
        /// <param name="firstOctet">First IP octet</param>
        /// <param name="port">TCP port</param>
        /// <param name="logger">Logger (optional)</param>
        public TcpServer(string firstOctet, int port, ILogger logger = null)
        {
            // The address is chosen by IpAddressHelper from the first-octet text; Init runs only
            // after it returns.
            var ipAddress = IpAddressHelper.GetServerIpAddressByFirstOctet(firstOctet);

            Init(ipAddress, port, logger);
        }

        /// <summary>
        /// TcpServer constructor
        /// </summary>
        /// <param name="port">TCP port</param>
        /// <param name="logger">Logger (optional)</param>
        public TcpServer(int port, ILogger logger = null)
        {
            // IPAddress.Any accepts connections on every local interface.
            Init(IPAddress.Any, port, logger);
        }

        public Task<TaskResult> SendMessageAsync(string clientId, string message)
        {
            // clientId must be one received in a connected or message event and not yet removed by
            // a disconnect; a null, empty or unknown id throws ArgumentException rather than
            // returning a failed result.
            if (string.IsNullOrEmpty(clientId))
            {
                throw new ArgumentException("clientId is not set.");
            }

            if (!servers.TryGetValue(clientId, out var server))
            {
                throw new ArgumentException($"Server '{clientId}' not found.");
            }

            return server.SendMessageAsync(message);
        }

        public void SendMessage(string clientId, string message)
        {
            if (string.IsNullOrEmpty(clientId))
            {
                throw new ArgumentException("clientId is not set.");
            }

            if (!servers.TryGetValue(clientId, out var server))
            {
                throw new ArgumentException($"Server '{clientId}' not found.");
            }

            server.SendMessage(message);
        }

        #endregion

        #region Events

        public event EventHandler<ClientMessageReceivedEventArgs> MessageReceivedEvent;

        public event EventHandler<ClientConnectedEventArgs> ClientConnectedEvent;

        public event EventHandler<ClientDisconnectedEventArgs> ClientDisconnectedEvent;

        public event EventHandler<ClientConnectionFailedEventArgs> ClientConnectionFailedEvent;

        #endregion

        #region Initialization

        public void Start()
        {
            StartTcpServer();
        }
        
        public void Stop()
        {
            // Stopping the listener first ends the pending accept: its callback lands in the
            // ObjectDisposedException or aborted-socket branch and does not arm another accept.
            listener.Stop();

            foreach(var server in servers.Values)
            {
                try
                {
                    // Detaching first means nothing this client raises while stopping reaches the
                    // relay handlers here.
                    UnregisterFromServerEvents(server);
                    server.Stop();
                }
                catch (Exception e)
                {
                    logger?.Error(e, $"Error while stopping server '{server.ServerId}'.");
                    // The exception is logged and then passed on to the caller, which leaves the
                    // loop before Clear runs.
                    throw;
                }
            }

            servers.Clear();
        }

       #endregion

        #region Private methods

        /// <summary>
        /// Only creates the listener; nothing binds or listens until Start.
        /// </summary>
        private void Init(IPAddress ipAddress, int port, ILogger logger)
        {
            // local port
            localPort = port;

            // logger
            this.logger = logger;

            // listener
            listener = new TcpListener(ipAddress, localPort);

            // sicnronization context
            synchronizationContext = AsyncOperationManager.SynchronizationContext;

            // servers hash table
            servers = new ConcurrentDictionary<string, InternalTcpServer>();
        }

        /// <summary>
        /// Called again by the accept callback after each accepted or failed connection, so one
        /// accept is pending at a time while the listener runs.
        /// </summary>
        private void StartTcpServer()
        {
            // start listener
            listener.Start();

            // wait for client
            listener.BeginAcceptTcpClient(WaitForConnectionCallBack, null);
        }

        /// <summary>
        /// Registration comes before Start and before the connected event, so by the time
        /// subscribers learn the id, SendMessage can already find it in the map.
        /// </summary>
        private void WaitForConnectionCallBack(IAsyncResult ar)
        {
            try
            {        
                // create InternalServerTcp            
                var server = new InternalTcpServer(listener.EndAcceptTcpClient(ar), logger);

                // register server            
                servers[server.Id] = server;

                // subscribe to InternalServerTcp events
                server.ClientDisconnectedEvent += ClientDisconnectedHandler;
                server.MessageReceivedEvent += MessageReceivedHandler;
                server.ClientConnectionFailedEvent += ClientConnectionFailedEventHandler;

                // start internal server's message processing
                server.Start();

                // raise client connected event
                OnClientConnected(new ClientConnectedEventArgs {ClientId = server.Id});

                // start listener again
                StartTcpServer(); 
            }
            catch (Exception e) when (e is ObjectDisposedException || e is SocketException { SocketErrorCode: SocketError.OperationAborted })
            {
                // listener closed
                // nothing to do
            }
            catch (Exception e)
            {
                // The failure is posted and accepting then resumes, so one bad connection does not
                // end the listen loop.
                OnClientConnectionFailed(new ClientConnectionFailedEventArgs {Exception = e});

                // wait for the next client
                StartTcpServer();
            }
       }

        private void StopTcpServer(string id)
        {
            // The id must still be in the map; the indexer throws KeyNotFoundException otherwise.
            UnregisterFromServerEvents(servers[id]);

            servers[id].Stop();

            servers.Remove(id);

            logger?.Info($"Server '{id}' stopped.");
        }

        private void UnregisterFromServerEvents(InternalTcpServer server)
        {
            server.ClientDisconnectedEvent -= ClientDisconnectedHandler;
            server.MessageReceivedEvent -= MessageReceivedHandler;
            server.ClientConnectionFailedEvent -= ClientConnectionFailedEventHandler;
        }

        #endregion

        #region Invoking .NET-style events via synchronization context

        private void OnMessageReceived(ClientMessageReceivedEventArgs eventArgs)
        {
            // Post queues the call without waiting, with the event args passed as the state
            // object, so subscribers run later on the captured context instead of the socket
            // thread.
            synchronizationContext.Post(e =>
            {
                MessageReceivedEvent?.Invoke(this, (ClientMessageReceivedEventArgs)e);
            },
            eventArgs);
        }

        private void OnClientConnected(ClientConnectedEventArgs eventArgs)
        {
            synchronizationContext.Post(e =>
            {
                ClientConnectedEvent?.Invoke(this, (ClientConnectedEventArgs)e);
            },
                eventArgs);
        }

        private void OnClientDisconnected(ClientDisconnectedEventArgs eventArgs)
        {
            synchronizationContext.Post(e =>
            {
                ClientDisconnectedEvent?.Invoke(this, (ClientDisconnectedEventArgs)e);
            },
                eventArgs);
        }

        private void OnClientConnectionFailed(ClientConnectionFailedEventArgs eventArgs)
        {
            synchronizationContext.Post(e =>
            {
                ClientConnectionFailedEvent?.Invoke(this, (ClientConnectionFailedEventArgs)e);
            },
                eventArgs);
        }

        #endregion

        #region NET Event handlers

        private void ClientDisconnectedHandler(object sender, ClientDisconnectedEventArgs eventArgs)
        {
            OnClientDisconnected(eventArgs);

            // Post does not wait, so subscribers may run after this call has removed the entry;
            // sending to that id from the handler then throws ArgumentException.
            StopTcpServer(eventArgs.ClientId);
        }

        private void ClientConnectionFailedEventHandler(object sender, ClientConnectionFailedEventArgs eventArgs)
        {
            OnClientConnectionFailed(eventArgs);
        }

        private void MessageReceivedHandler(object sender, ClientMessageReceivedEventArgs eventArgs)
        {
            OnMessageReceived(eventArgs);
        }

        #endregion

        #region IDisposable region

        /// <summary>
        /// Delegates to Stop, so disposing also stops the listener and every registered client.
        /// </summary>
        public void Dispose()
        {
            Stop();
        }

        #endregion
    }
}
