// Stand-in for the host shell's services (AspenTech.Visualisation.CommonShell): the screen factory catalog,
// the ribbon add-in contract, the main window and view registry contracts.
using System;
using System.Collections.Generic;
using Infragistics.Windows.Ribbon;

namespace AspenTech.Visualisation.CommonShell
{
    public interface IShellMainWindow
    {
    }

    public interface ICommonShellViewRegistry
    {
    }

    public interface IShellRibbonAddIn
    {
        void AddContentToRibbon(IShellMainWindow window, XamRibbon ribbon);
    }

    public interface IScreenFactoryCatalog
    {
        void RegisterScreenFactory(string key, Type screenType);
    }

    /// <summary>
    /// Keeps the screen type registered under each factory key and makes a new screen from it.
    /// </summary>
    public class ScreenFactoryCatalog : IScreenFactoryCatalog
    {
        private readonly Dictionary<string, Type> _Factories = new Dictionary<string, Type>();

        public void RegisterScreenFactory(string key, Type screenType)
        {
            _Factories[key] = screenType;
        }

        /// <summary>
        /// A new screen of the type registered under key, or null when none is.
        /// </summary>
        public ScreenContentControl CreateScreen(string key)
        {
            Type screenType;
            if (key == null || !_Factories.TryGetValue(key, out screenType))
            {
                return null;
            }
            return (ScreenContentControl)Activator.CreateInstance(screenType);
        }
    }
}

namespace AspenTech.Visualisation.CommonShell.Infrastructure.Wpf
{
    internal static class NamespaceMarker
    {
    }
}
