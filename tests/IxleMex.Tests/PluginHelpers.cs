/*
 * Shared test setup: one local web server serving the Data folder, started lazily once per run; a
 * Config factory that reads the shipped plugin settings and redirects the web address, database
 * file and ports for each test; and ScreenClient, which acts as the screen's end of the TCP
 * channel and waits for a typed view. Config touches the lazy server before returning, so any
 * config it hands out points at a running server.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Brarovo.Common.Helpers;
using Brarovo.Front.Api.IxleMex.Domain.Models;
using Brarovo.Front.Api.Lightning.Domain.Helpers;
using Brarovo.MessageChannel.Tcp.Common;
using IikoWeb;

namespace IxleMex.Tests
{
    /// <summary>The iikoWeb stand-in with its shipped data, once for all tests, and the shipped plugin settings pointed at it.</summary>
    public static class PluginHelpers
    {
        public const int IikoWebPort = 18085;
        /// <summary>
        /// Lazy gives a single, thread-safe start on first use, however many tests ask for a config
        /// at once.
        /// </summary>
        private static readonly Lazy<IikoWebServer> iikoWeb = new Lazy<IikoWebServer>(() =>
        {
            var server = new IikoWebServer(IikoWebPort, Path.Combine(AppContext.BaseDirectory, "Data"));
            server.Start();
            return server;
        });

        public static FriesPluginConfig Config(int tcpPort)
        {
            _ = iikoWeb.Value;
            var config = new FriesPluginConfig();
            SettingsReader.Read(FriesPluginConfig.PluginConfigFilePath, config);
            config.PluginSettings.IikoWebAddress = $"http://127.0.0.1:{IikoWebPort}";
            // A new database file in the temp folder on each call, so tests never share stored
            // plans.
            config.PluginSettings.StorageDbName = Path.Combine(Path.GetTempPath(), $"fries-{Guid.NewGuid():N}.db");
            config.PluginInteraction.TcpPortNumber = tcpPort;
            // The UDP port is always the TCP port plus one; PluginTests reaches a processor's sync
            // side at tcpPort + 1.
            config.PluginInteraction.UdpPortNumber = tcpPort + 1;
            config.SwitchMenu.AutomaticTime = 0;
            return config;
        }
    }

    /// <summary>A screen's end of the TCP channel.</summary>
    public sealed class ScreenClient : IDisposable
    {
        private readonly TcpClient client = new TcpClient();
        /// <summary>
        /// Every incoming message in arrival order, including ones Next passes over; tests may also
        /// take from it directly.
        /// </summary>
        public readonly BlockingCollection<string> Received = new BlockingCollection<string>();
        public readonly TcpStreamReaderWriter Channel;

        public ScreenClient(int port)
        {
            client.Connect(IPAddress.Loopback, port);
            Channel = new TcpStreamReaderWriter(client.GetStream());
            Channel.MessageReceivedEvent += (s, e) => Received.Add(e.Message);
            Channel.StartReading();
        }

        /// <summary>
        /// Consumes messages until one whose text mentions &lt;TypeName deserializes to T and
        /// passes condition, dropping all others; the 15-second deadline covers the whole call,
        /// each wait uses the time left, clamped at zero so it is never negative, and a
        /// TimeoutException follows once the deadline passes.
        /// </summary>
        public T Next<T>(Func<T, bool> condition = null) where T : class
        {
            var deadline = DateTime.Now.AddSeconds(15);
            while (Received.TryTake(out var message, deadline - DateTime.Now > TimeSpan.Zero ? deadline - DateTime.Now : TimeSpan.Zero))
            {
                if (!message.Contains("<" + typeof(T).Name)) continue;
                var view = XmlSerializerHelper.Deserialize<T>(message);
                if (condition == null || condition(view)) return view;
            }
            throw new TimeoutException("No " + typeof(T).Name + " arrived.");
        }

        public void Send(string message) => Channel.SendMessage(message);

        public void Dispose() => client.Dispose();
    }
}
