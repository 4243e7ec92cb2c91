/*
 * Event data carrying one Package to PackageReceived subscribers.
 */
using System;
using Brarovo.Synchronizer.Models;

namespace Brarovo.Synchronizer.EventArguments
{
    public class PackageReceivedEventArgs : EventArgs
    {
        public Package Package { get; set; }
    }
}
