using System;
using System.Net;
using System.Xml;
using System.Xml.Serialization;
using NLog;
using Brarovo.Synchronizer.Contracts;
using Brarovo.Synchronizer.EventArguments;
using Brarovo.Synchronizer.Models;
using System.IO;
using ErrorEventArgs = Brarovo.Synchronizer.EventArguments.ErrorEventArgs;

namespace Brarovo.Synchronizer
{
    /// <summary>
    /// Exchanges XML-serialized packages over UDP. Receiver and sender share one port, and packages
    /// sent by this instance are dropped on receipt by its Guid.
    /// </summary>
    public class DataSyncManager : IDataSyncManager, IDisposable
    {
        private readonly ILogger logger;
        private readonly DataReceiver dataReceiver;
        private readonly DataSender dataSender;

        private readonly string ipAddress = "undefined";
        /// <summary>
        /// This id is new per instance, so two managers in one process still receive each other's
        /// packages.
        /// </summary>
        private readonly Guid senderId = Guid.NewGuid();

        public DataSyncManager(int port, ILogger logger = null, IPAddress sendAddress = null)
        {
            this.logger = logger ?? LogManager.GetLogger(nameof(DataSyncManager));

            // The caller's logger is passed on as given, possibly null, in which case each
            // component creates its own named logger.
            dataReceiver = new DataReceiver(port, logger);
            dataSender = new DataSender(port, logger, sendAddress);

            // Only the first listed host address becomes the sender address. If there is none,
            // "undefined" remains.
            var host = Dns.GetHostByName(Dns.GetHostName());
            if (host != null && host.AddressList.Length > 0)
                ipAddress = host.AddressList[0].ToString();

            SubscribeToEvents();
        }

        public void StartListening()
        {
            dataReceiver.StartListening();
        }

        public void StopListening()
        {
            dataReceiver.StopListening();
        }

        public event EventHandler<PackageReceivedEventArgs> PackageReceived;

        public event EventHandler<ErrorEventArgs> ErrorOccurred;

        /// <summary>
        /// Handlers are detached first, so errors raised while closing are not forwarded to
        /// subscribers.
        /// </summary>
        public void Dispose()
        {
            UnsubscribeFromEvents();

            dataReceiver?.StopListening();
            dataReceiver?.Dispose();
            dataSender?.Dispose();
        }

        private void SubscribeToEvents()
        {
            dataReceiver.MessageReceived += MessageReceivedEventHandler;
            dataReceiver.ErrorOccurred += ErrorOccurredEventHandler;
            dataSender.ErrorOccurred += ErrorOccurredEventHandler;
        }

        private void UnsubscribeFromEvents()
        {
            if (dataReceiver != null)
            {
                dataReceiver.MessageReceived -= MessageReceivedEventHandler;
                dataReceiver.ErrorOccurred -= ErrorOccurredEventHandler;
            }

            if (dataSender != null)
            {
                dataSender.ErrorOccurred -= ErrorOccurredEventHandler;
            }
        }

        private void ErrorOccurredEventHandler(object sender, ErrorEventArgs e)
        {
            ErrorOccurred?.Invoke(sender, e);
        }
        
        /// <summary>
        /// Empty, malformed and own packages yield null and raise nothing.
        /// </summary>
        private void MessageReceivedEventHandler(object sender, MessageReceivedEventArgs e)
        {
            var package = HandleRawMessage(e.Message);
            if (package != null)
                PackageReceived?.Invoke(sender, new PackageReceivedEventArgs {Package = package});
        }

        private Package HandleRawMessage(string message)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                logger.Error($"[DataSyncManager::HandleRawMessage] Invalid message format: {message}.");

                return null;
            }

            try
            {
                var internalPackage = Deserialize<InternalPackage>(message);

                // Drops this instance's own broadcasts, which its receiver on the same port also
                // gets.
                if (internalPackage.SenderId == senderId) return null;
                return internalPackage.UserData;
            }
            catch (Exception e)
            {
                logger.Error($"[DataSyncManager::HandleRawMessage] Invalid message format. Error deserialize.", e);
                return null;
            }
        }
        
        public void SendPackage(Package package)
        {
            // SenderIp is filled only when the caller left it blank. The caller's package object
            // is modified.
            if (string.IsNullOrWhiteSpace(package.SenderIp))
                package.SenderIp = ipAddress;

            var internalPackage = new InternalPackage
            {
                SenderId = senderId,
                UserData = package
            };

            dataSender.Send(Serialize(internalPackage));
        }

        private string Serialize(object data)
        {
            var serializer = new XmlSerializer(data.GetType());
            using (var stringWriter = new StringWriter())
            {
                serializer.Serialize(stringWriter, data);
                return stringWriter.ToString();
            }
        }

        private T Deserialize<T>(string data)
        {
            // With DTD processing prohibited and no resolver, incoming datagrams cannot declare
            // entities or pull in external resources.
            using (var stringReader = new StringReader(data))
            using (var xmlReader = XmlReader.Create(stringReader, new XmlReaderSettings {DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null}))
            {
                var serializer = new XmlSerializer(typeof(T));
                return (T) serializer.Deserialize(xmlReader);
            }
        }
    }
}
