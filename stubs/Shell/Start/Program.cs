// Stand-in for the host shell program: creates the container and the shell services, loads each part's
// module, then shows the main window.
using System;
using System.Windows;
using AspenTech.AspenOperatorTraining.Infrastructure;
using AspenTech.Visualisation.CommonShell;
using IS.Helper;
using Microsoft.Practices.Composite.Events;
using Unity;

namespace IS.Start
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var app = new Application();
            IS.Helper.Base.Dispatcher = app.Dispatcher;
            // The session's folders, which the host makes before the parts write into them.
            foreach (var folder in new[] { ApplicationSessionInformation.StorePath, ApplicationSessionInformation.SessionInformationFolderPath, ApplicationSessionInformation.ActionLogsFolderPath })
            {
                System.IO.Directory.CreateDirectory(folder);
            }
            // The host's theme supplies these keyed styles to the parts' grids and canvas buttons.
            foreach (var key in new[] { "CellValuePresenterStyle", "XamDataGridStyle", "DataRecordCellAreaStyle", "HeaderPrefixAreaStyle" })
            {
                app.Resources[key] = new Style();
            }
            app.Resources["MyButton"] = new Style(typeof(System.Windows.Controls.Button));
            // The simulators the drivers reach: the programs found by ProgID and the Simit service.
            foreach (var simulator in new[] { "APDynamicsCom", "HysysCom", "VMGSimCom" })
            {
                System.Reflection.Assembly.Load(simulator);
            }
            Siemens.Simit.CS.CSAPI.ControlSystemServer.Start();

            IUnityContainer container = new UnityContainer();
            var catalog = new ScreenFactoryCatalog();
            ICommonShellViewRegistry registry = new CommonShellViewRegistry();
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            container.RegisterInstance<IScreenFactoryCatalog>(catalog);
            container.RegisterInstance<ICommonShellViewRegistry>(registry);
            container.RegisterInstance<IAOTViewModel>("AOTSessionManager", new AOTSessionManager());

            var window = new MainWindow(container, catalog);
            container.RegisterInstance<IShellMainWindow>(window);

            LoadModules(container, catalog, registry);

            window.LoadPlugIns();
            app.Run(window);
        }

        private static void LoadModules(IUnityContainer container, IScreenFactoryCatalog catalog, ICommonShellViewRegistry registry)
        {
            new IS.Controls.Module(container, catalog, registry).Initialize();
            new IS.Communication.Module(container, catalog).Initialize();
            new IS.OpcServer.Module(container, catalog).Initialize();
            new IS.Editor.Module(container, catalog).Initialize();
            new IS.Runtime.Module(container, catalog).Initialize();
            new IS.Tools.HistoricalData.Module(container, catalog).Initialize();
        }
    }

    internal class CommonShellViewRegistry : ICommonShellViewRegistry
    {
    }
}
