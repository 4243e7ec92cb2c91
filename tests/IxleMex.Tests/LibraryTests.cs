/*
 * Integration tests of two messaging libraries on the loopback: a TCP server that exchanges whole
 * messages and raises connect, message and disconnect events, and a data sync manager that sends
 * packages to a broadcast address on a shared port. Every event handler adds to a
 * BlockingCollection, so the test thread waits for each event with a timeout (5 s to expect one,
 * 500 ms to expect none) instead of sleeping. Each test uses fixed ports (15101, 15201, 15202),
 * which must not clash with ports used elsewhere in the run.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Brarovo.MessageChannel.Tcp.Common;
using Brarovo.MessageChannel.Tcp.Server.Server;
using Brarovo.Synchronizer;
using Brarovo.Synchronizer.Enums;
using Brarovo.Synchronizer.Models;
using Xunit;

namespace IxleMex.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void TcpServer_ExchangesWholeMessagesBothWays_AndReportsConnectAndDisconnect()
        {
            var connected = new BlockingCollection<string>();
            var disconnected = new BlockingCollection<string>();
            var toServer = new BlockingCollection<string>();
            var toClient = new BlockingCollection<string>();
            // using var disposes the server at the end of the test even when an assertion fails,
            // releasing port 15101.
            using var server = new TcpServer(IPAddress.Loopback, 15101);
            server.ClientConnectedEvent += (s, e) => connected.Add(e.ClientId);
            server.ClientDisconnectedEvent += (s, e) => disconnected.Add(e.ClientId);
            server.MessageReceivedEvent += (s, e) => toServer.Add(e.Message);
            server.Start();

            var client = new TcpClient();
            client.Connect(IPAddress.Loopback, 15101);
            var channel = new TcpStreamReaderWriter(client.GetStream());
            channel.MessageReceivedEvent += (s, e) => toClient.Add(e.Message);
            channel.StartReading();
            // The id from the connect event is later used to address this client and to match the
            // disconnect event.
            Assert.True(connected.TryTake(out var clientId, 5000));

            // Mixing \r\n, \n and Cyrillic text shows that line breaks do not split a message and
            // that multibyte characters arrive intact.
            var text = "<FriesMonitorView>\r\n  <Name>Картофель фри</Name>\n</FriesMonitorView>";
            // .Result blocks until the send has finished.
            Assert.True(channel.SendMessageAsync(text).Result.IsSuccess);
            Assert.True(toServer.TryTake(out var received, 5000));
            Assert.Equal(text, received);

            server.SendMessage(clientId, "UpdateView ✓");
            Assert.True(toClient.TryTake(out var answer, 5000));
            Assert.Equal("UpdateView ✓", answer);

            // Closing the client socket is expected to raise the disconnect event with the same id
            // that came with the connect event.
            client.Close();
            Assert.True(disconnected.TryTake(out var goneId, 5000));
            Assert.Equal(clientId, goneId);
        }

        [Fact]
        public void DataSyncManager_DeliversPackagesToOthersButNotToItself()
        {
            var sendAddress = IPAddress.Parse("127.255.255.255");
            var atFirst = new BlockingCollection<Package>();
            var atSecond = new BlockingCollection<Package>();
            var errors = new BlockingCollection<string>();
            using var first = new DataSyncManager(15201, null, sendAddress);
            using var second = new DataSyncManager(15201, null, sendAddress);
            first.PackageReceived += (s, e) => atFirst.Add(e.Package);
            // The throw expression inside Add makes only the package whose Data is "fail" break
            // this handler; other packages are added normally.
            second.PackageReceived += (s, e) => atSecond.Add(e.Package.Data == "fail" ? throw new InvalidOperationException("handler failed") : e.Package);
            second.ErrorOccurred += (s, e) => errors.Add(e.Error);
            first.StartListening();
            second.StartListening();

            // a failing handler is reported and the listening goes on
            first.SendPackage(new Package { SenderName = "Fries", DataType = DataType.FaderValue, Data = "fail" });
            Assert.True(errors.TryTake(out var error, 5000));
            // The error event carries the exception's message.
            Assert.Equal("handler failed", error);
            first.SendPackage(new Package { SenderName = "Fries", DataType = DataType.FaderValue, Data = "1.2" });

            Assert.True(atSecond.TryTake(out var package, 5000));
            Assert.Equal(DataType.FaderValue, package.DataType);
            Assert.Equal("1.2", package.Data);
            // The sender does not get its own package back: nothing reaches atFirst within 500 ms,
            // although it listens on the same port.
            Assert.False(atFirst.TryTake(out _, 500));

            // a receiver disposed while it listens stops without an error
            var receiver = new DataReceiver(15202);
            receiver.ErrorOccurred += (s, e) => errors.Add(e.Error);
            receiver.StartListening();
            receiver.Dispose();
            // Disposing straight after StartListening must not raise ErrorOccurred; the 500 ms
            // wait gives such an error time to arrive.
            Assert.False(errors.TryTake(out _, 500));
        }
    }
}
