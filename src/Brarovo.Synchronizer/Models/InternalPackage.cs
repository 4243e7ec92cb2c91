/*
 * Pairs a user Package with a Guid that identifies its sender.
 */
using System;

namespace Brarovo.Synchronizer.Models
{
    public class InternalPackage
    {
        public Guid SenderId { get; set; }
        
        public Package UserData { get; set; }
    }
}
