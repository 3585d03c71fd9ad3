/*
 * Defines what each plugin offers its host: a settable host reference, identity, grouping and
 * ordering values, display metadata, a command, lifecycle calls, file opening, menu entries, an
 * OpenPlugin event and a configuration object. PluginServices assigns Host right after creating a
 * plugin and only then calls Initialize, and its ClosePlugins calls Dispose before dropping the
 * instance.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;

namespace IS.Core
{
    public interface IPlugin
    {
        #region Host

        IPluginHost Host { get; set; }

        #endregion

        #region Identifiers

        Guid ID { get; }

        string Name { get; }

        string GroupID { get; }

        int GroupOrder { get; }

        string SubGroupID { get; }

        int SubGroupOrder { get; }

        int Order { get; }

        #endregion

        #region Plugin Information

        string NameID { get; }

        string DescriptionID { get; }

        string Author { get; }

        string Version { get; }

        bool AllowMultiple { get; }

        ImageSource Icon { get; }

        bool ForceLoad { get; }

        string TabTitle { get; set; }

        Brush TabBrush { get; }

        #endregion

        #region ICommand

        ICommand Command { get; set; }

        #endregion

        #region Public Methods

        void Initialize();

        void ApplySecurity();

        void Dispose();

        #endregion

        #region IPluginTools

        void Open(string file);

        /// <summary>
        /// start defaults to false, so callers may pass only the file.
        /// </summary>
        void Open2(string file, bool start = false);

        #endregion

        #region IPluginServices

        MenusContainer MenuItems { get; }

        event OpenPluginEventHandler OpenPlugin;

        #endregion

        IConfiguration Configuration { get; }
    }
}
