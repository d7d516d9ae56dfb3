using System;
using System.Net;
using System.Net.Sockets;

namespace LanmeRia
{
    ///<summary>
    /// One RDT record that the NetFT sends: 36 bytes in network byte order.
    ///</summary>
    public class NetFTRDTData
    {
        private const int RDT_RECORD_LENGTH = 36;

        private uint m_uiRDTSequence;
        private uint m_uiFTSequence;
        private uint m_uiStatus;
        private int[] m_aiFTData = new int[NetFT.NUM_FT_AXES];

        private NetFTRDTData(byte[] abDatagram, int iOffset)
        {
            m_uiRDTSequence = (uint)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(abDatagram, iOffset));
            m_uiFTSequence = (uint)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(abDatagram, iOffset + 4));
            m_uiStatus = (uint)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(abDatagram, iOffset + 8));
            for (int i = 0; i < NetFT.NUM_FT_AXES; i++)
            {
                m_aiFTData[i] = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(abDatagram, iOffset + 12 + (4 * i)));
            }
        }

        ///<summary>
        /// Receives one datagram and returns its first record.
        ///</summary>
        public static NetFTRDTData receive(UdpClient client)
        {
            IPEndPoint ipeSender = null;
            return new NetFTRDTData(client.Receive(ref ipeSender), 0);
        }

        ///<summary>
        /// Receives one datagram and returns every record in it.
        ///</summary>
        public static NetFTRDTData[] receiveBuffered(UdpClient client)
        {
            IPEndPoint ipeSender = null;
            byte[] abDatagram = client.Receive(ref ipeSender);
            NetFTRDTData[] results = new NetFTRDTData[abDatagram.Length / RDT_RECORD_LENGTH];
            for (int i = 0; i < results.Length; i++)
            {
                results[i] = new NetFTRDTData(abDatagram, i * RDT_RECORD_LENGTH);
            }
            return results;
        }

        ///<summary>
        /// The RDT sequence number of the record.
        ///</summary>
        public uint RDTSequence
        {
            get
            {
                return m_uiRDTSequence;
            }
        }

        ///<summary>
        /// The force/torque sample number of the record.
        ///</summary>
        public uint FTSequence
        {
            get
            {
                return m_uiFTSequence;
            }
        }

        ///<summary>
        /// The status word of the record.
        ///</summary>
        public uint Status
        {
            get
            {
                return m_uiStatus;
            }
        }

        ///<summary>
        /// The six force/torque counts: Fx, Fy, Fz, Tx, Ty, Tz.
        ///</summary>
        public int[] FTData
        {
            get
            {
                return m_aiFTData;
            }
        }
    }
}
