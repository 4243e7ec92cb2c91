using System.Net;
using Brarovo.MessageChannel.Tcp.Common;

namespace Brarovo.MessageChannel.Tcp.Client
{
    /// <summary>
    /// A server to connect to: this machine's network (by the first octet of its address) with the given last octet.
    /// </summary>
    public class ServerInfo
    {
        public ServerInfo(string firstOctet, string lastOctet, int index)
        {
            FirstOctet = firstOctet;
            LastOctet = lastOctet;
            Index = index;
        }

        public string FirstOctet { get; }
        public string LastOctet { get; }
        public int Index { get; }

        public IPAddress GetAddress()
        {
            // Takes this machine's address on the matching network and replaces only the last
            // byte, so local a.b.c.5 with LastOctet "7" gives a.b.c.7.
            var bytes = IpAddressHelper.GetServerIpAddressByFirstOctet(FirstOctet).GetAddressBytes();
            // byte.Parse throws for text outside 0 to 255.
            bytes[3] = byte.Parse(LastOctet);
            return new IPAddress(bytes);
        }
    }
}
