/*
 * Event data naming the endpoint that a message was sent to.
 */
using System;
using System.Net;

namespace Brarovo.Synchronizer.EventArguments
{
    public class MessageSentEventArgs : EventArgs
    {
        public EndPoint EndPoint { get; set; }
    }
}
