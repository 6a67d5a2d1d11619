using System.Collections.Generic;
using System.Reflection;

namespace ElvoTra.Base
{
    public static class AssemblyHelper
    {
        /// <summary>
        /// Adds aAssembly and every assembly it references, directly or indirectly, whose name
        /// starts with aNamePrefix; referenced assemblies are loaded on the way.
        /// </summary>
        public static void LoadAllReferencedAssembliesRecursive(HashSet<Assembly> aLoadedAssemblies, Assembly aAssembly, string aNamePrefix)
        {
            if (!aAssembly.GetName().Name.StartsWith(aNamePrefix) || !aLoadedAssemblies.Add(aAssembly))
            {
                return;
            }
            foreach (var reference in aAssembly.GetReferencedAssemblies())
            {
                if (reference.Name.StartsWith(aNamePrefix))
                {
                    LoadAllReferencedAssembliesRecursive(aLoadedAssemblies, Assembly.Load(reference), aNamePrefix);
                }
            }
        }
    }
}
