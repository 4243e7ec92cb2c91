/*
 * Sends strings as UTF-8 UDP datagrams to one endpoint fixed at construction, by default the
 * broadcast address on the given port. Send failures are logged and raised through ErrorOccurred
 * instead of thrown.
 */
using NLog;
using Brarovo.Synchronizer.EventArguments;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Brarovo.Synchronizer
{
    public class DataSender : IDisposable
    {
        private readonly ILogger logger;
        private readonly UdpClient udpClient;
        private IPEndPoint endPoint;

        public DataSender(int port, ILogger logger = null, IPAddress sendAddress = null)
        {
            this.logger = logger ?? LogManager.GetLogger(nameof(DataSender));

            endPoint = new IPEndPoint(sendAddress ?? IPAddress.Broadcast, port);
            // EnableBroadcast is required to send to a broadcast address; without it the socket
            // refuses such sends.
            udpClient = new UdpClient { EnableBroadcast = true };
        }

        public event EventHandler<ErrorEventArgs> ErrorOccurred;

        public void Send(string message)
        {
            try
            {
                var bytes = Encoding.UTF8.GetBytes(message);
                // This send is synchronous, and the unbound client gets a local port from the
                // system on its first send.
                udpClient.Send(bytes, bytes.Length, endPoint);
                logger.Info($"[DataSender::Send] message was sent: {message}");
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"[DataSender::Send] failed to send a message: {message}.");
                ErrorOccurred?.Invoke(this, new ErrorEventArgs {Error = ex.Message});
            }
        }

        public void Dispose()
        {
            udpClient?.Close();
            udpClient?.Dispose();
        }
    }
}
