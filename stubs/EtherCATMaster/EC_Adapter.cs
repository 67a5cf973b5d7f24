// Stand-in for the EtherCAT master binding, written from the project's calls: a network adapter and the
// slaves found on it, held in memory. The master gives each slave its station address by position.
using System.Collections.Generic;

namespace Bravevia.IMotion.Data
{
    public class EC_Adapter
    {
        public string Name { get; }

        public List<EC_Slave> EC_Slaves { get; } = new List<EC_Slave>();

        public EC_Adapter(string name, params EC_Slave[] slaves)
        {
            Name = name;
            for (int i = 0; i < slaves.Length; i++)
            {
                slaves[i].Address = 0x1001 + i;
                EC_Slaves.Add(slaves[i]);
            }
        }
    }
}
