/*
 * Collectible assembly load context, as the second base argument is true. Load returns null, so
 * the runtime resolves each requested assembly through the default context instead.
 */
using System.Reflection;
using System.Runtime.Loader;
using System.Runtime.Versioning;

namespace ApplicationLogic.Scripting
{
    public class AppLoadContext : AssemblyLoadContext
    {
        public AppLoadContext(string name) : base(name, true) { }


        protected override Assembly Load(AssemblyName assemblyName)
        {
            return null;
        }
    }
}
