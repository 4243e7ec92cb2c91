/*
 * Carries the text that DataReceiver decoded from one datagram.
 */
using System;

namespace Brarovo.Synchronizer.EventArguments
{
    public class MessageReceivedEventArgs : EventArgs
    {
        public string Message { get; set; }
    }
}
