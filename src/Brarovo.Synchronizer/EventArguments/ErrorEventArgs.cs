/*
 * Failure details: the error text, with SocketError left null unless it is set.
 */
using System;
using System.Net.Sockets;

namespace Brarovo.Synchronizer.EventArguments
{
    public class ErrorEventArgs : EventArgs
    {
        public string Error { get; set; }
        
        public SocketError? SocketError { get; set; }
    }
}
