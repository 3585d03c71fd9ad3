/*
 * Hosts the runtime windows of a loaded project as tabs: one canvas tab per window and one alarm
 * tab per communication that has alarms. Loading is a round trip through the view model: Activate
 * sends the "RuntimeTabLoadActivate" command, and the result comes back through the
 * LoadFinishedParams binding, whose change callback calls LoadFinished. LoadFinished drops the
 * placeholder tab made by Initialise or QuickOpen and reads each "windows" XML node twice, first
 * into Screens and then into canvas tabs. It then adds alarm tabs, binds trend variables and
 * notifies listeners. Screens and CanvasTabs are shared state: each canvas is paired with an
 * ISScreen by ID, whose name is bound two-way to the tab header. Canvas selection changes are
 * forwarded to ShapeSelectionChanged.
 */
using AspenTech.AspenOperatorTraining.Infrastructure;
using IS.Communication;
using IS.Controls;
using IS.Core;
using Action = System.Action;
using IS.Helper;
using Microsoft.Practices.Composite.Events;
using Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using System.Collections.ObjectModel;
using IS.OpcServer;
using System.IO;
using SelectionChangedEventArgs = IS.Controls.SelectionChangedEventArgs;
using SelectionChangedEventHandler = IS.Controls.SelectionChangedEventHandler;

namespace IS.Runtime
{
    /// <summary>
    /// Tab control whose items are ISRuntimeTabItemCanvas windows and ISRuntimeTabItemAlarms tabs,
    /// built from runtime XML and communication objects.
    /// </summary>
    public class ISRuntimeTab : ISTabControl
    {
        /// <summary>
        /// When true, OnLoadFinishedParamsChange ignores every load result that arrives through the
        /// binding.
        /// </summary>
        public bool IsFromCustomFacePlate { get; set; }

        #region EVENTS

        /// <summary>
        /// Raised with the canvas as sender when a canvas reports a selection, with a null shape
        /// whenever the selected tab changes, and by GoToScreenControl after it highlights a
        /// control.
        /// </summary>
        public event SelectionChangedEventHandler ShapeSelectionChanged;
        private void NotifySelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ShapeSelectionChanged != null)
                ShapeSelectionChanged(sender, e);
        }

        /// <summary>
        /// Raised only when LoadFinished gets through windows, alarms and curves without an
        /// exception.
        /// </summary>
        public event EventHandler CommunicationHasFinishedLoading;
        private void NotifyCommunicationHasFinishedLoading()
        {
            if (CommunicationHasFinishedLoading != null)
                CommunicationHasFinishedLoading(this, new EventArgs());
        }

        /// <summary>
        /// Raised from LoadFinished's finally block, so listeners recheck the Run and Stop buttons
        /// even after a failed load.
        /// </summary>
        public event EventHandler RunAndStopButtonEnabledChecking;
        private void NotifyRunAndStopButtonEnabledChecking()
        {
            if (RunAndStopButtonEnabledChecking != null)
                RunAndStopButtonEnabledChecking(this, new EventArgs());
        }

        public string TabTitle { get; set; }

        #endregion EVENTS

        #region DEPENDENCY PROPERTIES

        /// <summary>
        /// Its ProjectType decides whether per-index lookups in the view model's "Projects" list
        /// are used instead of this project.
        /// </summary>
        public static readonly DependencyProperty ProjectProperty =
                DependencyProperty.Register("Project", typeof(ProjectRuntime), typeof(ISRuntimeTab), new UIPropertyMetadata(null));

        public ProjectRuntime Project
        {
            get { return (ProjectRuntime)GetValue(ProjectProperty); }
            set { SetValue(ProjectProperty, value); }
        }

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(IAOTViewModel), typeof(ISRuntimeTab));

        public IAOTViewModel ViewModel
        {
            get { return (IAOTViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// Bound two-way to ViewModel.LoadFinishedParams by the parameterless constructor; each new
        /// value runs the load callback. Expected shapes are three items (bool,
        /// List&lt;XmlNode&gt;, List&lt;CommunicationBase&gt;) or an empty list.
        /// </summary>
        public static readonly DependencyProperty LoadFinishedParamsProperty =
            DependencyProperty.Register("LoadFinishedParams", typeof(List<object>), typeof(ISRuntimeTab), new UIPropertyMetadata(null, new PropertyChangedCallback(OnLoadFinishedParamsChanged)));

        public List<object> LoadFinishedParams
        {
            get { return (List<object>)GetValue(LoadFinishedParamsProperty); }
            set { SetValue(LoadFinishedParamsProperty, value); }
        }

        public static readonly DependencyProperty AlarmTabProperty =
            DependencyProperty.Register("AlarmTab", typeof(ISRuntimeTabItemAlarms), typeof(ISRuntimeTab), new UIPropertyMetadata(null));

        public ISRuntimeTabItemAlarms AlarmTab
        {
            get { return (ISRuntimeTabItemAlarms)GetValue(AlarmTabProperty); }
            set { SetValue(AlarmTabProperty, value); }
        }

        /// <summary>
        /// Canvas windows in creation order; Items holds the same canvases plus any alarm tabs, so
        /// indexes in the two lists need not match.
        /// </summary>
        public static readonly DependencyProperty CanvasTabsProperty =
            DependencyProperty.Register("CanvasTabs", typeof(List<ISRuntimeTabItemCanvas>), typeof(ISRuntimeTab), new UIPropertyMetadata(null));

        public List<ISRuntimeTabItemCanvas> CanvasTabs
        {
            get { return (List<ISRuntimeTabItemCanvas>)GetValue(CanvasTabsProperty); }
            set { SetValue(CanvasTabsProperty, value); }
        }

        /// <summary>
        /// One ISScreen per window ID; the same collection is handed to every canvas through
        /// cnv.Screens.
        /// </summary>
        public static readonly DependencyProperty ScreensProperty =
        DependencyProperty.Register("Screens", typeof(ObservableCollection<ISScreen>), typeof(ISRuntimeTab), new UIPropertyMetadata(null));

        public ObservableCollection<ISScreen> Screens
        {
            get { return (ObservableCollection<ISScreen>)GetValue(ScreensProperty); }
            set { SetValue(ScreensProperty, value); }
        }

        private static void OnLoadFinishedParamsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ISRuntimeTab).OnLoadFinishedParamsChange(e);
        }

        /// <summary>
        /// Does nothing when the new value is null, the view model is missing, or
        /// IsFromCustomFacePlate is set; lists of any length other than 3 or 0 are ignored too.
        /// </summary>
        internal void OnLoadFinishedParamsChange(DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null && ViewModel != null && !IsFromCustomFacePlate)
            {
                List<object> args = e.NewValue as List<object>;
                if (args != null && args.Count == 3)
                {
                    // The first item is unboxed directly, so a non-bool value throws here, while
                    // wrong types in the other two slots become null and fail later inside
                    // LoadFinished's catch.
                    bool isSynchro = (bool)args[0];
                    List<XmlNode> nodes = args[1] as List<XmlNode>;
                    List<CommunicationBase> coms = args[2] as List<CommunicationBase>;

                    LoadFinished(isSynchro, nodes, coms);
                }
                else if (args != null && args.Count == 0)
                {
                    // A failed load sends an empty list: only the wait cursor is cleared.
                    Mouse.OverrideCursor = null;
                }
            }
        }

        #endregion DEPENDENCY PROPERTIES

        /// <summary>
        /// Prefix written by Traza before every message.
        /// </summary>
        private readonly string module_name = "<Runtime>";
        /// <summary>
        /// Index in Items where the first hidden window was added by the one-argument AddCanvasTab;
        /// -1 until such a window exists.
        /// </summary>
        private int FirstWindowHidden = -1;

        #region DEPENDENCY INJECTIONS

        /// <summary>
        /// Filled by Unity property injection when this tab is built or built up through the
        /// container.
        /// </summary>
        [Dependency]
        public IEventAggregator EventAggregator { get; set; }

        [Dependency]
        public IUnityContainer UnityContainer { get; set; }

        #endregion DEPENDENCY INJECTIONS

        #region CTORS

        /// <summary>
        /// Initialise replaces Project, so Simulate must be set on the new project afterwards.
        /// </summary>
        public ISRuntimeTab(bool simulate)
        {
            Initialise();
            Project.Globals.Simulate = simulate;
        }

        /// <summary>
        /// Binds ViewModel to the nearest RuntimeControl ancestor, then chains LoadFinishedParams
        /// to ViewModel.LoadFinishedParams on this same object; the binding resolves once the tab
        /// sits in the visual tree.
        /// </summary>
        public ISRuntimeTab()
        {
            SetBinding(ViewModelProperty, new Binding("ViewModel") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(RuntimeControl), 1), Mode = BindingMode.TwoWay });
            SetBinding(LoadFinishedParamsProperty, new Binding("ViewModel.LoadFinishedParams") { Source = this, Mode = BindingMode.TwoWay });
        }

        #endregion CTORS

        /// <summary>
        /// Starts with a fresh project, empty Screens and CanvasTabs, and one placeholder window
        /// named "Window 1"; LoadFinished later expects that placeholder at CanvasTabs[0].
        /// </summary>
        public void Initialise()
        {
            Project = new ProjectRuntime();
            Background = Brushes.Transparent;

            Screens = new ObservableCollection<ISScreen>();
            CanvasTabs = new List<ISRuntimeTabItemCanvas>();
            AddCanvasTab(null);
        }

        /// <summary>
        /// Same as the parameterless Initialise, but keeps the caller's project.
        /// </summary>
        public void Initialise(ProjectRuntime project)
        {
            Project = project;
            Background = Brushes.Transparent;

            Screens = new ObservableCollection<ISScreen>();
            CanvasTabs = new List<ISRuntimeTabItemCanvas>();
            AddCanvasTab(null);
        }

        /// <summary>
        /// Logs at Info level without the module prefix that Traza adds.
        /// </summary>
        public void Trace(string message)
        {
            IS.Helper.Logs.CurrentLog.AddNew(message, IS.Helper.LogType.Info);
        }

        public void AddNewWindow()
        {
            AddCanvasTab(null);
        }

        /// <summary>
        /// Only tabs tracked in CanvasTabs are removed; the matching ISScreen stays in Screens.
        /// </summary>
        public void DeleteCanvas(ISRuntimeTabItemCanvas cnv)
        {
            if (CanvasTabs.Contains(cnv))
            {
                Items.Remove(cnv);
                CanvasTabs.Remove(cnv);
            }
        }

        /// <summary>
        /// For a Synchro project, the position of the first master entry in Project.Synchros
        /// selects the project at the same position in the view model's "Projects" list. For
        /// example, Synchros [slave, master] gives i = 1 and returns projects[1], but null if the
        /// list holds only one project.
        /// </summary>
        public ProjectRuntime GetMaster()
        {
            int i = 0;
            // Any project that is not of type Synchro is its own master.
            if (Project.ProjectType != IS.Core.ProjectTypes.Synchro)
            {
                return Project;
            }
            else
            {
                foreach (Synchro synchro in Project.Synchros)
                {
                    if (synchro.IsMaster)
                    {
                        if (ViewModel == null)
                            return null;

                        // Assumes "Projects" is ordered like Project.Synchros.
                        List<Project> projects = ViewModel.GetDataObject("Projects") as List<Project>;

                        // T'hem posat la comporbació del mínim de projectes perquè aquest mètode es crida en el moment de inicialitzar el Prj, però els altres comunciation no tenen temps de carregarse i donava errors
                        if (projects == null || projects.Count - 1 < i)
                        {
                            return null;
                        }
                        else
                        {
                            return (ProjectRuntime)projects[i];
                        }
                    }
                    // Counts only the synchros passed before the master, because the master branch
                    // always returns.
                    i++;
                }
            }
            // Reached when no synchro is marked master.
            return null;
        }

        /// <summary>
        /// Swaps in the given project and stores the communication under the "Communication" key,
        /// so the AddCanvasTab(null) call below picks it up. It then rebuilds a single canvas from
        /// the XML string; any exception, including malformed XML, is logged as an error.
        /// </summary>
        public void QuickOpen(ProjectRuntime project, CommunicationBase communication, string data)
        {
            try
            {
                Project = project;

                if (ViewModel == null)
                    return;

                ViewModel.SetDataObject("Communication", communication);

                if (CanvasTabs != null && CanvasTabs.Count > 0)
                {
                    // Only the first canvas is taken out of Items; Clear forgets any others in
                    // CanvasTabs without touching Items.
                    Items.Remove(CanvasTabs[0]);
                    CanvasTabs.Clear();
                }
                else
                    CanvasTabs = new List<ISRuntimeTabItemCanvas>();

                if (Screens == null)
                    Screens = new ObservableCollection<ISScreen>();

                ISRuntimeTabItemCanvas can = AddCanvasTab(null);

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(data);
                can.Screens = Screens;
                // The document's first child is taken as the window node to deserialize.
                can.Deserialize(xmlDoc.FirstChild, true);
                // A hidden window stays in Items but is collapsed, so its tab header is not shown.
                if (!can.VisibleWindow)
                    can.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                IS.Helper.Logs.CurrentLog.AddNew(ex.Message, IS.Helper.LogType.Error);
            }
        }

        #region TRACE

        public void Traza(Exception e)
        {
            Logs.CurrentLog.AddNewError(e, module_name);
        }

        /// <summary>
        /// With "{0,-6} {1,-8}", short values are padded into columns; "&lt;Runtime&gt;" is already
        /// 9 characters, so it prints unpadded, followed by a space and the text.
        /// </summary>
        public void Traza(string txt, LogType tipo = LogType.Debug)
        {
            Logs.CurrentLog.AddNew(string.Format("{0,-6} {1,-8}", module_name, txt), tipo);
        }

        #endregion TRACE

        #region OPEN RUNTIME FILE

        /// <summary>
        /// Logs the request, sets the wait cursor and checks that the file exists; when it does
        /// not, it logs the miss at Debug level and clears the cursor.
        /// </summary>
        public void Open(string file)
        {
            try
            {
                Traza(string.Format("Opening file {0} ...", file), IS.Helper.LogType.Info);

                Mouse.OverrideCursor = Cursors.Wait;

                //We check if the runtime to be open exists
                if (!File.Exists(file))
                {
                    Traza(string.Format(string.Format("{0} File not found.", file), IS.Helper.LogType.Error), LogType.Debug);

                    Mouse.OverrideCursor = null;
                    return;
                }
            }
            catch (Exception ex)
            {
                IS.Helper.Injection.WriteLine(ex);
                Mouse.OverrideCursor = null;
            }
        }

        #endregion OPEN RUNTIME FILE

        #region ACTIVATE RUNTIME FILE WITH THE LOADED COM

        /// <summary>
        /// On success the wait cursor stays set: the load result returns through
        /// LoadFinishedParams, where LoadFinished or the empty-list branch clears it.
        /// </summary>
        public void Activate(string file)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                //We check if the runtime to be open exists
                if (!File.Exists(file))
                {
                    //We show the error message
                    IS.Helper.Logs.CurrentLog.AddNew(string.Format("{0} not found.", file), IS.Helper.LogType.Error);
                    Mouse.OverrideCursor = null;
                    return;
                }

                if (ViewModel == null)
                {
                    IS.Helper.Logs.CurrentLog.AddNew("ViewModel is empty.", IS.Helper.LogType.Error);
                    Mouse.OverrideCursor = null;
                    return;
                }

                CommandComplexParameter cmd = new CommandComplexParameter();
                // The file path is the command's only parameter.
                cmd.Parameters.Add(file);

                ViewModel.RunCommand("RuntimeTabLoadActivate", cmd);
            }
            catch (Exception ex)
            {
                IS.Helper.Injection.WriteLine(ex);
                Mouse.OverrideCursor = null;
            }
        }

        #endregion ACTIVATE RUNTIME FILE WITH THE LOADED COM

        #region LOAD AND SETUP RUNTIME FILE

        /// <summary>
        /// Open and setup all the windows tabs for the current runtime project and enables/disables the Start & Stop buttons
        /// </summary>
        public void LoadFinished(bool isSynchro, List<XmlNode> Nodes, List<CommunicationBase> Coms)
        {
            // In synchro mode, Nodes[i] and Coms[i] belong to project i, so Coms needs at least as
            // many entries as Nodes. Removing CanvasTabs[0] drops the placeholder; with an empty
            // CanvasTabs this throws, and the catch and finally blocks still run.
            try
            {
                Items.Remove(CanvasTabs[0]);
                CanvasTabs.Clear();

                if (isSynchro)
                {
                    // Windows, alarms and curves run in that order for each index, so each
                    // project's alarm tab lands in Items after its canvas tabs.
                    for (int i = 0; i < Nodes.Count; i++)
                    {
                        /* 1. Windows: Screens, CanvasTab */
                        LoadWindowsNode(Nodes[i], Coms[i], i);
                        /* 2. Alarms */
                        LoadAlarms(Coms[i], i);
                        /* 3. Curves */
                        LoadCurves(Coms[i], i);
                    }
                }
                else
                {
                    // Non-synchro loads use only the first node and communication; extra entries
                    // are ignored.
                    LoadWindowsNode(Nodes[0], Coms[0], 0);
                    LoadAlarms(Coms[0], 0);
                    LoadCurves(Coms[0], 0);
                }

                //Communication loaded, send notification
                NotifyCommunicationHasFinishedLoading();
            }
            catch (Exception ex)
            {
                IS.Helper.Injection.WriteLine(ex);
            }
            finally
            {
                // Runs whether or not loading failed: selects the first tab, lets the buttons be
                // rechecked and clears the wait cursor.
                SelectedIndex = 0;
                NotifyRunAndStopButtonEnabledChecking();

                //Remove loading cursor
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Takes two passes over the children: the first registers every screen from all "windows"
        /// nodes, and the second builds the canvases. This way AddCanvasTab can find each screen by
        /// ID and bind its name. Node names are compared in lower case, so "Windows" also matches.
        /// </summary>
        private void LoadWindowsNode(XmlNode node, CommunicationBase com, int i)
        {
            string sNodeName;
            foreach (XmlNode child in node.ChildNodes)
            {
                sNodeName = child.Name.ToLower();
                switch (sNodeName)
                {
                    case "windows":
                        LoadScreens(child);
                        break;

                    default:
                        break;
                }
            }

            foreach (XmlNode child in node.ChildNodes)
            {
                sNodeName = child.Name.ToLower();
                switch (sNodeName)
                {
                    case "windows":
                        LoadCanvas(child, com, i);
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Binds every DynamicVariable of project i's trend curves to the communication's
        /// variables; a CommunicationManager supplies its MasterCommunication's variables instead.
        /// It returns quietly when the project list is still too short.
        /// </summary>
        private void LoadCurves(ICommunication com, int i)
        {
            if (ViewModel == null)
                return;

            IS.Core.Project currentProject;
            if (Project.ProjectType == IS.Core.ProjectTypes.Synchro)
            {
                List<IS.Core.Project> projects = ViewModel.GetDataObject("Projects") as List<IS.Core.Project>;

                // T'hem posat la comporbació del mínim de projectes perquè aquest mètode es crida en el moment de inicialitzar el Prj, però els altres comunciation no tenen temps de carregarse i donava errors
                if (projects == null || projects.Count - 1 < i)
                {
                    return;
                }
                else
                {
                    currentProject = projects[i];
                }
            }
            else
            {
                currentProject = Project;
            }

            foreach (Curve c in currentProject.Trends)
            {
                foreach (IS.Core.Variable v in (c as TrendCurve).Variables)
                {
                    if (v is DynamicVariable)
                    {
                        if (com is CommunicationManager)
                            ISCanvasShapeSetter.SetVariables(v, (com as CommunicationManager).MasterCommunication.Variables);
                        else
                            ISCanvasShapeSetter.SetVariables(v, com.Variables);
                    }
                }
            }
        }

        /// <summary>
        /// Adds an alarm tab only when the communication has at least one alarm. In synchro mode
        /// each such communication adds its own tab, and AlarmTab is left pointing at the last one
        /// created.
        /// </summary>
        private void LoadAlarms(CommunicationBase com, int i)
        {
            if (com.Alarms != null && com.Alarms.Count() > 0)
            {
                if (ViewModel == null)
                    return;

                Project currentProject;
                if (Project.ProjectType == IS.Core.ProjectTypes.Synchro)
                {
                    List<Project> projects = ViewModel.GetDataObject("Projects") as List<Project>;

                    // T'hem posat la comporbació del mínim de projectes perquè aquest mètode es crida en el moment de inicialitzar el Prj, però els altres comunciation no tenen temps de carregarse i donava errors
                    if (projects == null || projects.Count - 1 < i)
                    {
                        return;
                    }
                    else
                    {
                        currentProject = projects[i];
                    }
                }
                else
                {
                    currentProject = Project;
                }

                AlarmTab = new ISRuntimeTabItemAlarms(this, currentProject, com);

                Items.Add(AlarmTab);
            }
        }

        /// <summary>
        /// Adds one ISScreen for each child that has an ID attribute; children without one are
        /// skipped. An ID that is not a valid Guid throws a FormatException, which is logged before
        /// moving on to the next child.
        /// </summary>
        private void LoadScreens(XmlNode node)
        {
            foreach (XmlNode smallWindow in node.ChildNodes)
            {
                try
                {
                    XmlNode screen = smallWindow.Attributes.GetNamedItem("ID");

                    if (screen != null)
                        Screens.Add(new ISScreen(new Guid(screen.Value)));
                }
                catch (Exception ex)
                {
                    IS.Helper.Injection.WriteLine(ex);
                }
            }
        }

        /// <summary>
        /// Builds one canvas per child window; the j index selects the matching synchro project
        /// inside AddCanvasTab.
        /// </summary>
        private void LoadCanvas(XmlNode node, CommunicationBase com, int j)
        {
            //Start counter
            try
            {
                System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                sw.Start();
                int NumWinds = 0;

                foreach (XmlNode child in node.ChildNodes)
                {
                    try
                    {
                        ISRuntimeTabItemCanvas cnv = AddCanvasTab(com, j, child);

                        // A null tab means there is no view model or too few projects; the whole
                        // loop stops and the timing log is skipped.
                        if (cnv == null)
                            return;

                        cnv.Screens = Screens;
                        // Canvases share this tab's Screens, so navigation inside a window can
                        // reach every screen.
                        cnv.Deserialize(child, true);

                        // WinVisible keeps the visibility read from the XML.
                        cnv.WinVisible = cnv.VisibleWindow;
                        if (!cnv.VisibleWindow)
                            cnv.Visibility = Visibility.Collapsed;

                        NumWinds++;
                    }
                    catch (Exception ex)
                    {
                        IS.Helper.Injection.WriteLine(ex);
                    }
                }
                sw.Stop();
                // Integer division truncates the time: 2500 ms is logged as 2s.
                IS.Helper.Logs.CurrentLog.AddNew(string.Format("{0,-6} {1} Canvas loaded ({2}s).", com.module_name, NumWinds, sw.ElapsedMilliseconds / 1000), IS.Helper.LogType.Debug);
            }
            catch (Exception ex)
            {
                IS.Helper.Logs.CurrentLog.AddNew(ex.Message, IS.Helper.LogType.Error);
            }
        }

        /// <summary>
        /// Builds a canvas from a window node: the header comes from the "Header" attribute and the
        /// ID from the optional "ID" attribute. A node without "Header" throws before the canvas is
        /// recorded, and LoadCanvas logs and skips it. Unlike the one-argument overload, it always
        /// appends to Items and ignores FirstWindowHidden.
        /// </summary>
        private ISRuntimeTabItemCanvas AddCanvasTab(CommunicationBase com, int i, XmlNode child)
        {
            if (ViewModel == null)
                return null;

            CommunicationBase currentCommunication;
            // A null communication falls back to the one stored under "Communication" in the view
            // model.
            if (com == null)
                currentCommunication = ViewModel.GetDataObject("Communication") as CommunicationBase;
            else
                currentCommunication = com;

            XmlNode id = child.Attributes.GetNamedItem("ID");
            XmlNode header = child.Attributes.GetNamedItem("Header");

            Project currentProject;
            if (Project.ProjectType == IS.Core.ProjectTypes.Synchro)
            {
                List<Project> projects = ViewModel.GetDataObject("Projects") as List<Project>;

                // T'hem posat la comporbació del mínim de projectes perquè aquest mètode es crida en el moment de inicialitzar el Prj, però els altres comunciation no tenen temps de carregarse i donava errors
                if (projects == null || projects.Count - 1 < i)
                {
                    return null;
                }
                else
                {
                    currentProject = projects[i];
                }
            }
            else
            {
                currentProject = Project;
            }

            ISRuntimeTabItemCanvas cnv = new ISRuntimeTabItemCanvas(currentProject, currentCommunication);
            cnv.Header = header.Value;
            cnv.SelectionChanged += Canvas_SelectionChanged;
            CanvasTabs.Add(cnv);

            if (id != null)
            {
                cnv.ID = new Guid(id.Value);
            }

            // Looks up the screen that LoadScreens registered for this ID and binds its name
            // two-way to the tab header, so renaming either updates the other.
            ISScreen screen = Screens.FirstOrDefault(ss => ss.ID == cnv.ID);
            if (screen != null)
            {
                screen.ID = cnv.ID;
                screen.SetBinding(ISScreen.ScreenNameProperty, new Binding { Path = new PropertyPath("Header"), Source = cnv, Mode = BindingMode.TwoWay });
            }

            Items.Add(cnv);

            return cnv;
        }

        /// <summary>
        /// Creates a new blank window on the current Project, paired with a new ISScreen, and keeps
        /// visible windows ahead of hidden ones in Items.
        /// </summary>
        private ISRuntimeTabItemCanvas AddCanvasTab(CommunicationBase com)
        {
            CommunicationBase currentCommunication;
            if (com == null)
                currentCommunication = ViewModel.GetDataObject("Communication") as CommunicationBase;
            else
                currentCommunication = com;

            ISRuntimeTabItemCanvas cnv = new ISRuntimeTabItemCanvas(Project, currentCommunication)
            {
                Header = string.Format("Window {0}", CanvasTabs.Count + 1)
            };
            cnv.SelectionChanged += Canvas_SelectionChanged;
            CanvasTabs.Add(cnv);

            ISScreen screen = new ISScreen(cnv.ID);

            screen.SetBinding(ISScreen.ScreenNameProperty, new Binding { Path = new PropertyPath("Header"), Source = cnv, Mode = BindingMode.TwoWay });
            Screens.Add(screen);

            if (!cnv.VisibleWindow)
            {
                // Records the position the first hidden tab takes; for example, with 2 items it is
                // stored as 2 and the tab is added at index 2.
                if (FirstWindowHidden == -1)
                    FirstWindowHidden = Items.Count;
                this.Items.Add(cnv);
            }
            else
            {
                if (FirstWindowHidden == -1)
                    Items.Add(cnv);
                else
                    Items.Insert(FirstWindowHidden - 1, cnv);
            }

            return cnv;
        }

        /// <summary>
        /// Parses "width;height", for example "800;600" into 800 by 600. Any other number of parts,
        /// such as "800", gives 0 by 0, and non-numeric parts throw from double.Parse, which uses
        /// the current culture.
        /// </summary>
        private Size GetSize(string str)
        {
            Size size = new Size(0, 0);
            string[] value = str.Split(new char[] { ';' });
            if (value.Length == 2)
                size = new Size(double.Parse(value[0]), double.Parse(value[1]));
            return size;
        }

        #endregion LOAD AND SETUP RUNTIME FILE

        /// <summary>
        /// Moves to a Runtime Tab
        /// </summary>
        /// <param name="screen">The screen to which we chande</param>
        public void GoToScreen(Guid? screen)
        {
            // A null screen does nothing; otherwise the first canvas with that ID is selected, and
            // no match leaves the selection unchanged.
            if (screen != null)
            {
                foreach (ISRuntimeTabItemCanvas cnv in CanvasTabs)
                {
                    if (cnv.ID == screen.Value)
                    {
                        SelectedItem = cnv;
                        break;
                    }
                }
            }
        }

        #region ON CLOSE

        /// <summary>
        /// Frees up some resources needed for the class ISCanvas
        /// </summary>
        public override void Dispose()
        {
            // Logs with Project.OriginalZipPath, so Project must still be set at this point. After
            // the base class has been disposed, every canvas is disposed and Screens is emptied.
            Traza(string.Format("Closing file {0} ...", Project.OriginalZipPath), IS.Helper.LogType.Info);
            base.Dispose();
            foreach (ISRuntimeTabItemCanvas can in CanvasTabs)
            {
                can.Dispose();
            }

            Screens.Clear();

            GC.SuppressFinalize(this);
        }

        #endregion ON CLOSE

        #region OnSelectionChanged

        /// <summary>
        /// Resets every canvas on each tab change and sends a null shape, so listeners drop the
        /// previous shape.
        /// </summary>
        protected override void OnSelectionChanged(System.Windows.Controls.SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            foreach (ISRuntimeTabItemCanvas can in CanvasTabs)
            {
                can.Reset();
            }

            NotifySelectionChanged(this, new SelectionChangedEventArgs(null));
        }

        #endregion OnSelectionChanged

        #region NAVIGATION

        /// <summary>
        /// Travels to a screen
        /// </summary>
        /// <param name="screen">The screen to which we chande</param>
        /// <param name="dock">True if you want to open the tab in a window</param>
        public void NavigateTo(ISScreen screen, bool dock = false)
        {
            // Finds the canvas in Items with the screen's ID. With dock set, that canvas is
            // deserialized on first use and opened in its own window. Otherwise it is selected and
            // focused; if it is no longer in Items, an already open external window showing it is
            // brought forward instead.
            if (screen == null)
                return;

            ISRuntimeTabItemBase tab = null;

            foreach (var i in Items)
            {
                if (i is ISRuntimeTabItemCanvas && (i as ISRuntimeTabItemCanvas).ID == screen.ID)
                {
                    if (dock)
                    {
                        var item = i as ISRuntimeTabItemCanvas;
                        if (item != null)
                        {
                            if (!item.IsDeserialized)
                                item.Deserialize();

                            item.OnNewWindow();
                        }
                        return;
                    }
                    else
                        tab = i as ISRuntimeTabItemBase;
                }
            }
            if (tab != null)
            {
                SelectedItem = tab;
                Focus();
            }
            else
            {
                Window win = null;
                // Each external window is assumed to hold a canvas tab.
                foreach (ISTabExternalWindow w in _windows)
                {
                    if ((w.TabItem as ISRuntimeTabItemCanvas).ID == screen.ID)
                        win = w;
                }

                if (win != null)
                {
                    win.BringIntoView();
                    win.Focus();
                }
            }
        }

        /// <summary>
        /// Forwards the command with no parameter; without a view model nothing happens.
        /// </summary>
        public void ChangeIntegratorState()
        {
            if (ViewModel != null)
            {
                ViewModel.RunCommand("ChangeIntegratorState", null);
            }
        }

        /// <summary>
        /// Goes to the specified screen and control
        /// </summary>
        /// <param name="screen">The screen to which we chande</param>
        /// <param name="canvasID">Control identifier</param>
        public override void GoToScreenControl(Guid? screen, string canvasID)
        {
            // Selects the canvas tab for the given screen, then highlights the control whose
            // DataItem.ID matches canvasID. Guid.ToString gives the hyphenated form, so canvasID
            // must use that form, in any letter case.
            if (screen == null || screen == Guid.Empty || string.IsNullOrEmpty(canvasID))
                return;

            foreach (ISTabItem item in Items)
            {
                var canvasTab = item as ISRuntimeTabItemCanvas;
                if (canvasTab != null)
                {
                    var guid = canvasTab.ID;
                    if (guid == screen)
                    {
                        // A collapsed (hidden) window is never selected.
                        if (canvasTab.Visibility == Visibility.Collapsed)
                        {
                            return;
                        }
                        SelectedItem = item;
                        SelectedIndex = Items.IndexOf(item);

                        if (canvasTab._Canvas == null || canvasTab._Canvas.Children == null)
                            return;

                        foreach (object canvas in canvasTab._Canvas.Children)
                        {
                            var control = canvas as IISCanvasDataItem;
                            if (control != null)
                                if (control.DataItem != null)
                                {
                                    var controlGuid = control.DataItem.ID;
                                    if (controlGuid.ToString().Equals(canvasID, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        // Setting SelectedItem runs OnSelectionChanged straight
                                        // away, which resets every canvas; queuing the highlight
                                        // at Input priority lets it run after that reset instead
                                        // of being cleared by it.
                                        Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            canvasTab._Canvas.CurrentSelectedShape = canvas as UIElement;
                                            canvasTab._Canvas.HighlightToCurrentSelectedShape();
                                            NotifySelectionChanged(canvasTab, new SelectionChangedEventArgs(canvas as IISCanvasControl));
                                        }), DispatcherPriority.Input);
                                        return;
                                    }
                                }
                        }
                        return;
                    }
                }
            }
        }

        #endregion NAVIGATION

        /// <summary>
        /// Forwards each canvas's selection event with the canvas itself as the sender.
        /// </summary>
        private void Canvas_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            NotifySelectionChanged(sender, e);
        }
    }
}
