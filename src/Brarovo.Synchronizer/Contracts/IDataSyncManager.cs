/*
 * Contract for a component that listens for and sends Package objects, reporting arrivals and
 * failures through events, and is disposable.
 */
using System;
using Brarovo.Synchronizer.EventArguments;
using Brarovo.Synchronizer.Models;

namespace Brarovo.Synchronizer.Contracts
{
    public interface IDataSyncManager : IDisposable
    {
        void StartListening();
        
        void StopListening();
        
        void SendPackage(Package package);
        
        event EventHandler<PackageReceivedEventArgs> PackageReceived;

        event EventHandler<ErrorEventArgs> ErrorOccurred;
    }
}
