// Stand-in for the EtherCAT master binding, written from the project's calls: one slave, its object
// dictionary ((index, sub-index) -> bytes, starting with the version strings at 0x1009/0x100A), the
// entries it refuses to write, and the drive behind its mailbox (a request frame in, the reply frame out).
using System;
using System.Collections.Generic;
using System.Text;

namespace Bravevia.IMotion.Data
{
    public class EC_Slave
    {
        public string Name { get; set; }

        public int Address { get; internal set; }

        public Dictionary<(int Index, int SubIndex), byte[]> Objects { get; } = new Dictionary<(int Index, int SubIndex), byte[]>
        {
            [(0x1009, 0)] = Encoding.ASCII.GetBytes("2.01.00"),
            [(0x100A, 0)] = Encoding.ASCII.GetBytes("1.23.04"),
        };

        public HashSet<(int Index, int SubIndex)> ReadOnly { get; } = new HashSet<(int Index, int SubIndex)>();

        public Func<byte[], byte[]> Drive { get; set; }

        internal byte[] Mailbox;
    }
}
