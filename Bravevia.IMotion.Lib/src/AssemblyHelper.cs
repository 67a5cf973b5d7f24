using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Bravevia.IMotion.Lib
{
    public static class AssemblyHelper
    {
        /// <summary>
        /// Public types of every assembly loaded in the current domain; assemblies that cannot
        /// list their types (dynamic or failing to load a dependency) are skipped.
        /// </summary>
        public static IEnumerable<Type> GetExportedTypes()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(p => !p.IsDynamic))
            {
                Type[] types;
                try
                {
                    types = assembly.GetExportedTypes();
                }
                catch (Exception)
                {
                    continue;
                }
                foreach (var type in types)
                {
                    yield return type;
                }
            }
        }
    }
}
