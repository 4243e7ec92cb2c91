/*
 * Receives UDP datagrams on a fixed port and raises each one as a UTF-8 string through
 * MessageReceived. StartListening binds the socket and posts the first asynchronous receive. Each
 * completed receive, whether it succeeded or failed, posts the next one, so listening continues
 * until StopListening or Dispose sets isCanceled. Errors are logged and reported through
 * ErrorOccurred rather than thrown.
 */
using NLog;
using Brarovo.Synchronizer.EventArguments;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Brarovo.Synchronizer
{
    public class DataReceiver : IDisposable
    {
        private readonly int port;
        private readonly ILogger logger;
        private UdpClient udpClient;
        private IPEndPoint endPoint;
        /// <summary>
        /// Both receive methods check this flag, so the callback that fires when the socket is
        /// closed ends the loop instead of posting another receive.
        /// </summary>
        private bool isCanceled;

        public DataReceiver(int port, ILogger logger = null)
        {
            this.port = port;
            this.logger = logger ?? LogManager.GetLogger(nameof(DataReceiver));
        }

        public event EventHandler<MessageReceivedEventArgs> MessageReceived;

        public event EventHandler<ErrorEventArgs> ErrorOccurred;

        public void StartListening()
        {
            udpClient = new UdpClient();
            // This is set before Bind so that it takes effect, which lets other sockets on this
            // machine bind the same port.
            udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            endPoint = new IPEndPoint(IPAddress.Any, port);
            udpClient.Client.Bind(endPoint);
            udpClient.BeginReceive(EndReceiveCallback, endPoint);
        }

        /// <summary>
        /// Call this only after StartListening, because udpClient is created there.
        /// </summary>
        public void StopListening()
        {
            isCanceled = true;
            udpClient.Close();
        }

        private void BeginReceive()
        {
            if (isCanceled)
            {
                logger.Warn("[DataReceiver::BeginReceive] DataReceiver is stopped.");

                return;
            }

            try
            {
                udpClient.BeginReceive(EndReceiveCallback, endPoint);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "[DataReceiver::BeginReceive] Unexpected error in BeginReceive occurred.");
                ErrorOccurred?.Invoke(this, new ErrorEventArgs {Error = ex.Message});
            }
        }

        private void EndReceiveCallback(IAsyncResult result)
        {
            try
            {
                if (isCanceled)
                {
                    logger.Warn("[DataReceiver::EndReceiveCallback] DataReceiver is stopped.");

                    return;
                }

                // EndReceive overwrites endPoint with the sender's address for this datagram.
                var bytes = udpClient.EndReceive(result, ref endPoint);
                var message = Encoding.UTF8.GetString(bytes);
                logger.Info($"[DataReceiver::EndReceiveCallback] received: {message}.");
                MessageReceived?.Invoke(this, new MessageReceivedEventArgs {Message = message});

                // The next receive is posted only after the handlers have returned, so one
                // datagram is fully handled before the next is read.
                BeginReceive();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "[DataReceiver::EndReceiveCallback] Unexpected error in EndReceiveCallback occurred.");
                ErrorOccurred?.Invoke(this, new ErrorEventArgs {Error = ex.Message});

                // the callback runs on the thread pool: go on listening instead of rethrowing
                BeginReceive();
            }
        }

        public void Dispose()
        {
            isCanceled = true;
            udpClient?.Close();
            udpClient?.Dispose();
        }
    }
}
