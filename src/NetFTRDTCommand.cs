using System;
using System.Net;
using System.Net.Sockets;

namespace LanmeRia
{
    ///<summary>
    /// A request to the NetFT's UDP RDT server (port 49152).
    ///</summary>
    public class NetFTRDTCommand
    {
        private const ushort RDT_HEADER = 0x1234;
        private const int RDT_PORT = 49152;

        ///<summary>
        /// The command codes of the RDT server.
        ///</summary>
        public enum CommandMode
        {
            STOP = 0,
            SLOW = 1,
            FAST = 2,
            BUFFERED = 3
        }

        private CommandMode m_cmMode;
        private uint m_uiCount;

        ///<summary>
        /// A command for the given mode; count is the number of records asked for, 0 for output until a STOP.
        ///</summary>
        public NetFTRDTCommand(CommandMode mode, uint count)
        {
            m_cmMode = mode;
            m_uiCount = count;
        }

        ///<summary>
        /// Sends the 8-byte request (header, command, count; network byte order) through client to ip.
        ///</summary>
        public void sendCommandToNetFT(UdpClient client, IPAddress ip)
        {
            byte[] abRequest = new byte[NetFT.RDT_COMMAND_LENGTH];
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)RDT_HEADER)).CopyTo(abRequest, 0);
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)m_cmMode)).CopyTo(abRequest, 2);
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)m_uiCount)).CopyTo(abRequest, 4);
            client.Send(abRequest, abRequest.Length, new IPEndPoint(ip, RDT_PORT));
        }
    }
}
