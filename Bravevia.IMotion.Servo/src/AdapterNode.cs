/*
 * Models a network adapter as the root of a node tree. It is either simulated with no children, or
 * built from an EC_Adapter whose slaves become SlaveNode children. Clone makes a simulated copy
 * holding cloned slaves.
 */
using System.Linq;
using Bravevia.IMotion.Data;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Servo
{
    public class AdapterNode : SoemNode
    {
        public string Description { get; set; }

        public int Index { get; } = -1;

        public AdapterNode(string description = null)
        {
            Simu = true;
            Description = description ?? $"{Lang.GetText("network adapter")}({Lang.GetText("simulated")})";
        }

        public AdapterNode(EC_Adapter adapter, int index = -1)
        {
            Simu = false;
            Index = index;
            Description = $"{Lang.GetText("network adapter")}({adapter.Name})";
            // Each slave's zero-based position in adapter.EC_Slaves is passed to its SlaveNode.
            Nodes.AddRange(adapter.EC_Slaves.Select((p, i) => new SlaveNode(p, i)));
        }

        public override string ToString()
        {
            return Description;
        }

        public AdapterNode Clone(string description = null)
        {
            // The copy goes through the simulated constructor, so it is always Simu with Index -1,
            // even when cloned from a real adapter; only SlaveNode children are copied.
            var node = new AdapterNode(description ?? Description);
            node.Nodes.AddRange(Nodes.OfType<SlaveNode>().Select(p => p.Clone()));
            return node;
        }
    }
}
