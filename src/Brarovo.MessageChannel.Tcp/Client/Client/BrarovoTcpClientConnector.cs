/*
 * Keeps one TCP connection to one of several servers, tried in order of their Index. Start runs
 * the connection loop on the thread pool. Each failed attempt moves on to the next server in round
 * robin, waits a second and tries again until the attempt limit is used up. Once connected, a
 * stream reader-writer carries messages both ways. When it reports a disconnect or a failure, the
 * connector disposes it and starts the loop again from the current server. Stop cancels the loop
 * and closes the connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Brarovo.MessageChannel.Tcp.Client.Contracts;
using Brarovo.MessageChannel.Tcp.Client.EventArguments;
using Brarovo.MessageChannel.Tcp.Common;
using Brarovo.MessageChannel.Tcp.Common.EventArguments;
using NLog;

namespace Brarovo.MessageChannel.Tcp.Client.Client
{
    /// <summary>
    /// Connects to the first server, on failure to the next one, each failure an attempt, up to the given attempts;
    /// after the server goes away it connects again.
    /// </summary>
    public class BrarovoTcpClientConnector : ITcpClient, IDisposable
    {
        private readonly List<ServerInfo> servers;
        private readonly int port;
        private readonly int timeoutSeconds;
        private readonly int attempts;
        private readonly ILogger logger;
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        private TcpClient client;
        private TcpStreamReaderWriter channel;
        private int serverNumber;

        public event EventHandler<ServerMessageReceivedEventArgs> MessageReceivedEvent;
        public event EventHandler<ServerConnectedEventArgs> ServerConnectedEvent;
        public event EventHandler<ServerDisconnectedEventArgs> ServerDisconnectedEvent;
        public event EventHandler<ServerConnectionFailedEventArgs> ServerConnectionFailedEvent;

        /// <param name="attempts">attempts after the first one; less than 0: no limit</param>
        public BrarovoTcpClientConnector(List<ServerInfo> servers, int port, int timeoutSeconds, int attempts, ILogger logger = null)
        {
            if (servers == null || servers.Count == 0)
                throw new ArgumentException("No servers to connect to.", nameof(servers));
            // Sorts a copy, so the caller's list is left as it was. The empty-list check above
            // keeps the modulo in Connect from dividing by zero.
            this.servers = servers.OrderBy(s => s.Index).ToList();
            this.port = port;
            // A zero or negative timeout falls back to 5 seconds.
            this.timeoutSeconds = timeoutSeconds > 0 ? timeoutSeconds : 5;
            this.attempts = attempts;
            this.logger = logger;
        }

        public void Start() => Task.Run(Connect);

        private async Task Connect()
        {
            // attempt counts from 1 on each run of the loop, while serverNumber is a field and
            // keeps advancing across reconnects.
            for (var attempt = 1; !cancellation.IsCancellationRequested; attempt++)
            {
                // For example, with three servers, serverNumber 4 picks the second one in Index
                // order.
                var server = servers[serverNumber % servers.Count];
                var tcpClient = new TcpClient();
                try
                {
                    var connecting = tcpClient.ConnectAsync(server.GetAddress(), port);
                    // The delay is tied to the cancellation token, so Stop ends the wait early;
                    // the throw then lands in the last catch, which gives up. A timeout counts as
                    // a failed attempt.
                    if (await Task.WhenAny(connecting, Task.Delay(TimeSpan.FromSeconds(timeoutSeconds), cancellation.Token)) != connecting)
                        throw new TimeoutException($"Server {server.Index} did not answer in {timeoutSeconds} s.");
                    // Awaiting the task again brings a connect exception, such as a refused
                    // connection, into the catch.
                    await connecting;
                    client = tcpClient;
                    channel = new TcpStreamReaderWriter(tcpClient.GetStream(), logger);
                    channel.MessageReceivedEvent += (s, e) => MessageReceivedEvent?.Invoke(this, new ServerMessageReceivedEventArgs { Message = e.Message });
                    channel.DisconnectedEvent += Disconnected;
                    channel.ConnectionFailedEvent += (s, e) => Disconnected(s, new DisconnectedEventArgs());
                    logger?.Info($"[{nameof(BrarovoTcpClientConnector)}] connected to server {server.Index}.");
                    // "connected" goes before the first message: reading starts after the handlers have run
                    ServerConnectedEvent?.Invoke(this, new ServerConnectedEventArgs());
                    channel.StartReading();
                    return;
                }
                catch (Exception e) when (!cancellation.IsCancellationRequested)
                {
                    tcpClient.Dispose();
                    serverNumber++;
                    logger?.Warn($"[{nameof(BrarovoTcpClientConnector)}] attempt {attempt} to connect to server {server.Index} failed: {e.Message}");
                    ServerConnectionFailedEvent?.Invoke(this, new ServerConnectionFailedEventArgs { AttemptNumber = attempt, Exception = e });
                    // With attempts 2, the loop gives up once attempt 3 fails, that is the first
                    // try plus two more. A negative value never stops it.
                    if (attempts >= 0 && attempt > attempts)
                        return;
                    await Task.Delay(TimeSpan.FromSeconds(1)).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // A failure after cancellation has been requested ends the loop with no event
                    // and no retry.
                    tcpClient.Dispose();
                    return;
                }
            }
        }

        private void Disconnected(object sender, DisconnectedEventArgs e)
        {
            // After Stop, disconnect reports from the disposed channel are ignored, and no
            // reconnect starts.
            if (cancellation.IsCancellationRequested) return;
            channel?.Dispose();
            client?.Dispose();
            channel = null;
            ServerDisconnectedEvent?.Invoke(this, new ServerDisconnectedEventArgs());
            // Start runs a fresh loop, and its attempt count starts again at 1.
            Start();
        }

        public Task<TaskResult> SendMessageAsync(string message)
        {
            // The field is read once into a local, so a concurrent disconnect cannot null it
            // between the check and the call. With no channel, the result is a failed TaskResult
            // rather than an exception.
            var current = channel;
            return current == null
                ? Task.FromResult(new TaskResult { IsSuccess = false, Exception = new InvalidOperationException("Not connected.") })
                : current.SendMessageAsync(message);
        }

        public void Stop()
        {
            cancellation.Cancel();
            channel?.Dispose();
            client?.Dispose();
        }

        public void Dispose() => Stop();
    }
}
