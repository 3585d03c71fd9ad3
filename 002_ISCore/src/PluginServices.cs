/*
 * Finds, loads and releases plugins and acts as their IPluginHost. FindPlugins picks candidate
 * files in a folder, and AddPlugin instantiates each matching type, prefers an instance resolved
 * from the Unity container, sets Host to this object, calls Initialize and records the plugin with
 * its assembly path in AvailablePlugins; ClosePlugins disposes them all.
 */
using IS.Helper;
using Microsoft.Practices.Composite.Events;
using Unity;
using System;
using System.IO;
using System.Reflection;

namespace IS.Core
{
    public class PluginServices: Base, IPluginHost
    {

        #region Dependency Injection

        [Dependency]
        public IUnityContainer UnityContainer { get; set; }

        [Dependency]
        public IEventAggregator EventAggregator { get; set; }

        #endregion

        private AvailablePlugins _AvailablePlugins = new AvailablePlugins();

        /// <summary>
        /// Each construction overwrites the static PluginsList, so it refers to the most recently
        /// created instance.
        /// </summary>
        public PluginServices()
        {
            PluginsList = this;
        }

        public static PluginServices PluginsList { get; set; }

        public AvailablePlugins AvailablePlugins
        {
            get { return this._AvailablePlugins; }
            set
            {
                if (this._AvailablePlugins == value)
                {
                    return;
                }

                this._AvailablePlugins = value;
                this.OnChange("AvailablePlugins");
            }
        }

    #region IPluginHost Members

        /// <summary>
        /// AddPlugin matches this name case-insensitively through Type.GetInterface; a subclass can
        /// override it to look for a different interface.
        /// </summary>
        public virtual string GetInterfaceName()
        {
            return "IS.Core.IPlugin";
        }

    #endregion

        public void FindPlugins()
        {
            FindPlugins(ApplicationSessionInformation.MainAppPath);
        }

        /// <summary>
        /// Clears the list first without disposing earlier instances, then scans only the top level
        /// of path; extension and prefix checks are case-sensitive, so ISCore.dll is loaded but
        /// ISCore.DLL or isCore.dll is skipped.
        /// </summary>
        public void FindPlugins(string path)
        {
            this.AvailablePlugins.Clear();

            // go through all the files.

            foreach (string filePath in Directory.GetFiles(path))
            {
                FileInfo file = new FileInfo(filePath);

                if (file.Extension.Equals(".dll") || file.Extension.Equals(".exe"))
                {
                    if (file.Name.StartsWith("IS"))
                        AddPlugin(filePath);
                }
            }
        }


        /// <summary>
        /// Every entry must still hold an instance, because Dispose is called on it before it is
        /// set to null and the list is cleared.
        /// </summary>
        public void ClosePlugins()
        {
            foreach (var plugin in this.AvailablePlugins)
            {
                plugin.Instance.Dispose();

                plugin.Instance = null;
            }

            this.AvailablePlugins.Clear();
        }

        /// <summary>
        /// One file can add several plugins, one per public concrete type implementing the
        /// interface; any exception, from loading the assembly to a plugin's Initialize, silently
        /// ends work on that file while plugins already added stay.
        /// </summary>
        private void AddPlugin(string fileName)
        {
            try
            {
                Assembly assembly = Assembly.LoadFrom(fileName);
                // Walk through each type in the assembly looking for our plugin interface

                foreach (Type type in assembly.GetTypes())
                {
                    if (type.IsPublic)
                    {
                        if (!type.IsAbstract)
                        {
                            Type typeInterface = type.GetInterface(this.GetInterfaceName(), true);

                            if (typeInterface != null)
                            {
                                AvailablePlugin newPlugin = new AvailablePlugin();

                                newPlugin.AssemblyPath = fileName;

                                // A direct instance is always created first, which needs a
                                // parameterless constructor, and serves as the fallback when the
                                // container cannot resolve the type.
                                var plugin = Activator.CreateInstance(assembly.GetType(type.FullName));

                                IPlugin nPlugin = null;

                                try
                                {
                                    // The type's short name is the registration name, so a
                                    // registration under that name takes the place of the direct
                                    // instance.
                                    nPlugin = UnityContainer.Resolve<IPlugin>(type.Name);
                                }
                                catch (Exception)
                                {
                                    nPlugin = (IPlugin)plugin;
                                }

                                newPlugin.Instance = nPlugin;
                                newPlugin.Instance.Host = this;
                                newPlugin.Instance.Initialize();

                                this.AvailablePlugins.Add(newPlugin);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public void Feedback(string Feedback, IPlugin Plugin)
        {
        }

    }
}
