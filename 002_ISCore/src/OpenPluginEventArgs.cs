/*
 * Delegate and argument type for the IPlugin.OpenPlugin event; the argument carries the plugin
 * concerned in a settable Plugin property.
 */
using System;

namespace IS.Core
{
    public delegate void OpenPluginEventHandler(Object sender, OpenPluginEventsArgs e);

    public class OpenPluginEventsArgs: EventArgs
    {
        public OpenPluginEventsArgs(IPlugin plugin)
        {
            Plugin = plugin;
        }

        public IPlugin Plugin { get; set; }
    }
}
