/*
 * Event data with no fields; raising the event is the signal.
 */
using System;

namespace Brarovo.Synchronizer.EventArguments
{
    public class ServerConnectedEventArgs : EventArgs
    {
        
    }
}
