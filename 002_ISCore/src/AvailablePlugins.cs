using IS.Helper;

namespace IS.Core
{
    public class AvailablePlugins : ThreadSafeCollection<AvailablePlugin>
    {
        /// <summary>Find the plugin by name.</summary>
        /// <param name="pluginNameOrPath">The plugin display name or the assembly path.</param>
        /// <returns>The plugin with the same name or the same assembly path.</returns>
        public AvailablePlugin Find(string pluginNameOrPath)
        {
            foreach (var plugin in this)
            {
                // Matches on either the display name or the assembly path, using case-sensitive
                // ordinal string equality; the first match in enumeration order wins.
                if (plugin.Instance.Name.Equals(pluginNameOrPath) || plugin.AssemblyPath.Equals(pluginNameOrPath))
                    return plugin;
            }
            // Returns null rather than throwing when nothing matches.
            return null;
        }
    }
}
