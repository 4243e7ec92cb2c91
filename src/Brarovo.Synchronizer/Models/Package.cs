/*
 * Unit of synchronized data: sender name and IP as strings, a DataType tag, and the payload as
 * text.
 */
using Brarovo.Synchronizer.Enums;

namespace Brarovo.Synchronizer.Models
{
    public class Package
    {
        public string SenderName { get; set; }
        
        public string SenderIp { get; set; }
        
        public DataType DataType { get; set; }
        
        public string Data { get; set; }
    }
}
