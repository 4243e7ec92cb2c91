/*
 * Frames text messages over a stream and reads them back on a background loop. Both send methods
 * turn a string into a 4-byte length prefix in BitConverter byte order plus the UTF-8 body, then
 * write it under a one-slot semaphore, so frames from concurrent callers never interleave.
 * StartReading launches ReadLoop, which uses ReadExactly to read a header and then a body for each
 * message and raises MessageReceivedEvent on that background thread. The loop ends with
 * DisconnectedEvent on end of stream or an I/O, socket or disposed-object error, and with
 * ConnectionFailedEvent on any other error; neither event fires once Dispose has set isDisposed.
 * IpAddressHelper separately picks a local IPv4 address by its first octet.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Brarovo.MessageChannel.Tcp.Common.EventArguments;
using NLog;

namespace Brarovo.MessageChannel.Tcp.Common
{
    /// <summary>
    /// Outcome of an async send: IsSuccess, and on failure the caught exception.
    /// </summary>
    public class TaskResult
    {
        public bool IsSuccess { get; set; }
        public Exception Exception { get; set; }
    }

    /// <summary>
    /// Reads and writes messages on a stream: each message is a frame of its UTF-8 length (4 bytes, little endian) and its bytes.
    /// </summary>
    public class TcpStreamReaderWriter : IDisposable
    {
        private readonly Stream stream;
        private readonly ILogger logger;
        /// <summary>
        /// SendMessage and SendMessageAsync share this lock, so each frame's write and flush finish
        /// before another frame starts; the read loop does not take it.
        /// </summary>
        private readonly SemaphoreSlim writeLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Written by Dispose and read by the background loop, hence volatile.
        /// </summary>
        private volatile bool isDisposed;

        public event EventHandler<MessageReceivedEventArgs> MessageReceivedEvent;
        public event EventHandler<DisconnectedEventArgs> DisconnectedEvent;
        public event EventHandler<ConnectionFailedEventArgs> ConnectionFailedEvent;

        /// <summary>
        /// The stream is required; the logger may be null, and every log call is then skipped.
        /// </summary>
        public TcpStreamReaderWriter(Stream stream, ILogger logger = null)
        {
            this.stream = stream ?? throw new ArgumentNullException(nameof(stream));
            this.logger = logger;
        }

        public void StartReading()
        {
            // LongRunning hints that the blocking loop should get its own thread rather than a
            // pool thread; the task is not kept, so callers learn how reading ended only from the
            // events.
            Task.Factory.StartNew(ReadLoop, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Blocking send; unlike SendMessageAsync, write and flush errors propagate to the caller.
        /// </summary>
        public void SendMessage(string message)
        {
            var frame = ToFrame(message);
            writeLock.Wait();
            try
            {
                stream.Write(frame, 0, frame.Length);
                stream.Flush();
            }
            finally
            {
                writeLock.Release();
            }
        }

        /// <summary>
        /// A failed write or flush does not throw: the exception is logged and returned in the
        /// TaskResult.
        /// </summary>
        public async Task<TaskResult> SendMessageAsync(string message)
        {
            var frame = ToFrame(message);
            try
            {
                await writeLock.WaitAsync().ConfigureAwait(false);
                try
                {
                    await stream.WriteAsync(frame, 0, frame.Length).ConfigureAwait(false);
                    await stream.FlushAsync().ConfigureAwait(false);
                }
                finally
                {
                    writeLock.Release();
                }
                return new TaskResult { IsSuccess = true };
            }
            catch (Exception e)
            {
                logger?.Error(e, $"[{nameof(TcpStreamReaderWriter)}::{nameof(SendMessageAsync)}] failed: {e.Message}.");
                return new TaskResult { IsSuccess = false, Exception = e };
            }
        }

        /// <summary>
        /// Example: "hi" gives a 2-byte body and a 6-byte frame, with the Int32 2 first; the length
        /// counts bytes, so "é" gives 2. Null is sent as an empty body, a 4-byte frame holding 0.
        /// </summary>
        private static byte[] ToFrame(string message)
        {
            var body = Encoding.UTF8.GetBytes(message ?? string.Empty);
            var frame = new byte[body.Length + 4];
            BitConverter.GetBytes(body.Length).CopyTo(frame, 0);
            body.CopyTo(frame, 4);
            return frame;
        }

        private void ReadLoop()
        {
            try
            {
                var header = new byte[4];
                while (!isDisposed)
                {
                    // A stream that ends before a full header counts as a disconnect, not an
                    // error.
                    if (!ReadExactly(header))
                        break;
                    var length = BitConverter.ToInt32(header, 0);
                    // Throwing here reaches the general catch, so a negative length raises
                    // ConnectionFailedEvent.
                    if (length < 0)
                        throw new InvalidDataException($"Invalid frame length {length}.");
                    // Length 0 gives an empty message, because ReadExactly returns true without
                    // reading.
                    var body = new byte[length];
                    if (!ReadExactly(body))
                        break;
                    // Handlers run on the reader thread, and the next frame is read only after
                    // they return; an exception thrown by a handler reaches the general catch.
                    MessageReceivedEvent?.Invoke(this, new MessageReceivedEventArgs { Message = Encoding.UTF8.GetString(body) });
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
            {
                // Treated as the connection closing, for example when Dispose closes the stream
                // under a blocking Read; execution falls through to the disconnect check.
                logger?.Info($"[{nameof(TcpStreamReaderWriter)}] connection closed: {e.Message}.");
            }
            catch (Exception e)
            {
                logger?.Error(e, $"[{nameof(TcpStreamReaderWriter)}] reading failed: {e.Message}.");
                if (!isDisposed)
                    ConnectionFailedEvent?.Invoke(this, new ConnectionFailedEventArgs { Exception = e });
                // Returning keeps a failure from also raising DisconnectedEvent.
                return;
            }
            // After Dispose neither event fires, so a deliberate shutdown is not reported as a
            // disconnect.
            if (!isDisposed)
                DisconnectedEvent?.Invoke(this, new DisconnectedEventArgs());
        }

        /// <summary>
        /// Loops because Read may return fewer bytes than asked, so a 10-byte body arriving as 6
        /// and then 4 takes two reads; it returns false only when Read returns 0 at end of stream,
        /// leaving the buffer partly filled.
        /// </summary>
        private bool ReadExactly(byte[] buffer)
        {
            var offset = 0;
            while (offset < buffer.Length)
            {
                var read = stream.Read(buffer, offset, buffer.Length - offset);
                if (read == 0)
                    return false;
                offset += read;
            }
            return true;
        }

        public void Dispose()
        {
            // The flag is set before the stream closes, so the read loop, woken by the close,
            // already sees it and stays silent.
            isDisposed = true;
            stream.Dispose();
        }
    }

    public static class IpAddressHelper
    {
        /// <summary>This machine's IPv4 address whose first octet is the given one (loopback included).</summary>
        public static IPAddress GetServerIpAddressByFirstOctet(string firstOctet)
        {
            var address = NetworkInterface.GetAllNetworkInterfaces()
                .Where(i => i.OperationalStatus == OperationalStatus.Up || i.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                .SelectMany(i => i.GetIPProperties().UnicastAddresses)
                .Select(a => a.Address)
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && a.ToString().Split('.')[0] == firstOctet?.Trim());
            // A null or unmatched firstOctet makes the lookup find nothing and throws
            // ArgumentException.
            return address ?? throw new ArgumentException($"No address of this machine starts with {firstOctet}.");
        }
    }
}
