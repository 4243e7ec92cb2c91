/*
 * Empty event data that TcpStreamReaderWriter raises when its stream ends or closes while it is
 * not disposed.
 */
using System;

namespace Brarovo.MessageChannel.Tcp.Common.EventArguments
{
    public class DisconnectedEventArgs : EventArgs
    {
    }
}
