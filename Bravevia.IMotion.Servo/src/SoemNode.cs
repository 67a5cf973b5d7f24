/*
 * Base of a node tree in which Init, Pull and Push recurse into Nodes and succeed only if every
 * child does. All stops at the first child returning false, so later children are not called, and
 * an empty Nodes yields true. The async forms run the same synchronous walk on the thread pool.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bravevia.IMotion.Servo
{
    public abstract class SoemNode
    {
        public bool Simu { get; protected set; }

        /// <summary>
        /// Flattens the children's SdoInfos and drops duplicates by their equality.
        /// </summary>
        public virtual SdoInfo[] SdoInfos => Nodes.SelectMany(p => p.SdoInfos).Distinct().ToArray();

        public List<SoemNode> Nodes { get; protected set; } = new List<SoemNode>();

        public virtual bool Init()
        {
            return Nodes.All(p => p.Init());
        }

        public virtual async Task<bool> InitAsync()
        {
            return await Task.Run(() => Init());
        }

        public virtual bool Pull()
        {
            return Nodes.All(p => p.Pull());
        }

        public virtual async Task<bool> PullAsync()
        {
            return await Task.Run(() => Pull());
        }

        public virtual bool Push()
        {
            return Nodes.All(p => p.Push());
        }

        public virtual async Task<bool> PushAsync()
        {
            return await Task.Run(() => Push());
        }
    }
}
